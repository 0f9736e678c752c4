/*
 * Runs the M24xxxEF algorithm against a simulated chip, with a 1000-byte EEPROM image in region 0
 * and a 256-byte ident page in region 1. The tests check the chip's Swp and Cda registers and its
 * ident-page lock. Settings reach the algorithm as name=value strings. Reused chips and instances
 * carry state between runs: a written Cda decides where the next run finds the chip, and
 * BceProgram loads the chip's registers into properties.
 */
using System.Collections.Generic;
using System.Linq;
using Algo24C.M24xxxEF;
using AlgoHost;
using AlgoI2CPhy;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

namespace Algo24C.Tests
{
   public class M24xxxEFJobTests
   {
      /// <summary>
      /// Each value is i*13+7 truncated to a byte, for example index 20 gives 267, stored as 0x0B.
      /// Because 13 is odd, values repeat only every 256 bytes.
      /// </summary>
      private static readonly byte[] Eeprom = Enumerable.Range(0, 1000).Select(i => (byte)(i * 13 + 7)).ToArray();
      /// <summary>
      /// Each value is i*3 truncated to a byte, and all 256 values differ. Reversing them changes
      /// every position, because 765 - 6i is odd and so never a multiple of 256.
      /// </summary>
      private static readonly byte[] IdentPage = Enumerable.Range(0, 256).Select(i => (byte)(i * 3)).ToArray();

      private static Dictionary<int, byte[]> BothRegions(byte[] identPage = null)
      {
         return new Dictionary<int, byte[]> { { 0, Eeprom }, { 1, identPage ?? IdentPage } };
      }

      private static SocketRunResult Run(SocketChip chip, ExecutionFlowType flow, Dictionary<int, byte[]> regions, params string[] settings)
      {
         return Run(new AlgoM24xxxEF(), chip, flow, regions, settings);
      }

      private static SocketRunResult Run(AlgoM24xxxEF algo, SocketChip chip, ExecutionFlowType flow, Dictionary<int, byte[]> regions, params string[] settings)
      {
         // Each setting is split at '=' and must contain one, and a repeated name makes
         // ToDictionary throw. Passing no settings gives an empty dictionary, not null.
         return SocketHost.Run(algo, chip, flow, regions, settings.Select(setting => setting.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]));
      }

      [Fact]
      public void Program_ClearsBlockProtectBits_ThenProgramsBothRegions()
      {
         // The block protect bits start set, and the run is expected to leave them cleared to
         // 0x00.
         var chip = new SocketChip { Swp = 0x06 };

         SocketRunResult result = Run(chip, ExecutionFlowType.Program, BothRegions());

         Assert.True(result.Pass, result.Message);
         Assert.Equal(0x00, chip.Swp);
         Assert.Equal(Eeprom, chip.Main.Take(Eeprom.Length));
         Assert.Equal(IdentPage, chip.Secondary);
      }

      [Fact]
      public void ConfigDevice_IsWritten_AndTheNextRunFindsTheChipAtItsOffset()
      {
         var chip = new SocketChip();
         var next = new AlgoM24xxxEF();

         SocketRunResult result = Run(chip, ExecutionFlowType.Program, BothRegions(), "ConfigRegAccessEnabled=true", "ConfigDevice=0x08");
         // A fresh instance with no settings must find the chip at the address offset that the
         // first run wrote into Cda.
         SocketRunResult nextResult = Run(next, chip, ExecutionFlowType.Program, BothRegions());

         Assert.True(result.Pass, result.Message);
         Assert.Equal(0x08, chip.Cda);
         Assert.True(nextResult.Pass, nextResult.Message);
         Assert.Equal(8, next.Parameters.SlaveAddressOffset);
      }

      [Fact]
      public void ThreeChipSelectBits_FindTheChipAtAnOffsetAboveEight()
      {
         // A Cda of 0x0A puts the chip at offset 10, and the run with NumberOfCxBits=3 must find
         // it there.
         var chip = new SocketChip { Cda = 0x0A };
         var algo = new AlgoM24xxxEF();

         SocketRunResult result = Run(algo, chip, ExecutionFlowType.Program, BothRegions(), "NumberOfCxBits=3");

         Assert.True(result.Pass, result.Message);
         Assert.Equal(0x0A, algo.Parameters.SlaveAddressOffset);
      }

      [Fact]
      public void SoftwareWp_IsWrittenAndVerified()
      {
         var chip = new SocketChip();

         SocketRunResult result = Run(chip, ExecutionFlowType.Program, BothRegions(), "SwpRegAccessEnabled=true", "SoftwareWp=0x06");

         Assert.True(result.Pass, result.Message);
         Assert.Equal(0x06, chip.Swp);
      }

      [Fact]
      public void Validation_RefusesRegisterValuesOutsideTheirMasks()
      {
         var chip = new SocketChip();

         // These are two separate runs on the same blank chip, each with one value outside its
         // mask: 0x10 for SoftwareWp and 0x02 for ConfigDevice.
         SocketRunResult swp = Run(chip, ExecutionFlowType.Program, BothRegions(), "SwpRegAccessEnabled=true", "SoftwareWp=0x10");
         SocketRunResult cda = Run(chip, ExecutionFlowType.Program, BothRegions(), "ConfigRegAccessEnabled=true", "ConfigDevice=0x02");

         Assert.False(swp.Pass);
         Assert.Contains("Software Write Protection Register - Value:0x10", swp.Message);
         Assert.False(cda.Pass);
         Assert.Contains("Configuration Register - Value:0x02", cda.Message);
         // Neither refused run wrote the EEPROM, so validation ends the job before anything is
         // programmed.
         Assert.All(chip.Main, value => Assert.Equal(0xFF, value));
      }

      [Fact]
      public void IdentPageLock_IsSetAndVerified_ThenTheIdentPageRefusesAProgram()
      {
         var chip = new SocketChip();

         SocketRunResult result = Run(chip, ExecutionFlowType.Program, BothRegions(), "LockIdentPageEnabled=true");
         SocketRunResult later = Run(chip, ExecutionFlowType.Program, new Dictionary<int, byte[]> { { 1, IdentPage } });

         Assert.True(result.Pass, result.Message);
         Assert.True(chip.IdentPageLocked);
         Assert.False(later.Pass);
         Assert.Contains("locked", later.Message);
      }

      [Fact]
      public void BceProgram_ReadsTheRegionsAndLoadsTheRegisters()
      {
         // The registers and the lock are preset on the chip so that BceProgram has values to load
         // into the algorithm's properties.
         var chip = new SocketChip { Cda = 0x08, Swp = 0x06, IdentPageLocked = true };
         var algo = new AlgoM24xxxEF();

         SocketRunResult result = Run(algo, chip, ExecutionFlowType.BceProgram, new Dictionary<int, byte[]> { { 0, null }, { 1, null } });
         SocketRunResult noRegion = Run(chip, ExecutionFlowType.BceProgram, new Dictionary<int, byte[]>());

         Assert.True(result.Pass, result.Message);
         Assert.Equal(chip.Main, result.RegionData[0]);
         Assert.Equal(chip.Secondary, result.RegionData[1]);
         Assert.Equal(0x08, algo.ConfigDevice);
         Assert.Equal(0x06, algo.SoftwareWp);
         Assert.True(algo.LockIdentPageEnabled);
         Assert.False(noRegion.Pass);
         Assert.Contains("without a region enabled", noRegion.Message);
      }

      [Fact]
      public void Program_AfterBceProgram_OnTheSameInstance_WritesTheConfigDevice()
      {
         var chip = new SocketChip();
         var algo = new AlgoM24xxxEF { I2CApi = chip, ConfigRegAccessEnabled = true, ConfigDevice = 0x08 };
         algo.Init();
         // Calls Insert with region 0's total size, NumSlices times SliceSizeBytes, and with its
         // slice size.
         chip.Insert(algo.MemoryRegions[0].NumSlices * algo.MemoryRegions[0].SliceSizeBytes, algo.MemoryRegions[0].SliceSizeBytes);

         // The BceProgram queue is built but never run. Power-up then runs, followed by each
         // operation of a Program queue with no regions, in order. The ConfigDevice value of 0x08
         // set on the instance must still reach the chip.
         algo.ConstructOperationQueue(ExecutionFlowType.BceProgram, new[] { 0 });
         algo.PowerUp.Run();
         foreach (DriverOperation operation in algo.ConstructOperationQueue(ExecutionFlowType.Program, new int[0]))
            operation.Operation.Run();

         Assert.Equal(0x08, chip.Cda);
      }

      [Fact]
      public void VerifyOnly_PassesOnTheProgrammedImages_FailsOnOthers()
      {
         var chip = new SocketChip();
         Run(chip, ExecutionFlowType.Program, BothRegions());

         // This algorithm takes the value Verify for JobProcessEnum, where the M24CD tests pass
         // VerifyOnly.
         SocketRunResult same = Run(chip, ExecutionFlowType.Program, BothRegions(), "JobProcessEnum=Verify");
         SocketRunResult other = Run(chip, ExecutionFlowType.Program, BothRegions(IdentPage.Reverse().ToArray()), "JobProcessEnum=Verify");

         Assert.True(same.Pass, same.Message);
         Assert.False(other.Pass);
         Assert.Contains("Compare error", other.Message);
      }
   }
}
