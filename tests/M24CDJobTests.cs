/*
 * Runs the M24CD algorithm against a simulated chip, with region 0 as EEPROM and region 1 as a
 * 32-byte OTP area. Most tests start from a chip that was programmed and locked once. They then
 * check that the locked OTP refuses a program, that the lock step refuses a second lock, that
 * VerifyOnly passes only on matching images and that reading needs a region. The last test builds
 * operation queues directly on one instance.
 */
using System.Collections.Generic;
using System.Linq;
using Algo24C.M24CD;
using AlgoHost;
using AlgoI2CPhy;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

namespace Algo24C.Tests
{
   public class M24CDJobTests
   {
      private static readonly byte[] Eeprom = Enumerable.Range(0, 100).Select(i => (byte)(i * 11 + 5)).ToArray();
      /// <summary>
      /// Holds bytes 0x40 through 0x5F, one value for each of the 32 OTP bytes.
      /// </summary>
      private static readonly byte[] Otp = Enumerable.Range(0x40, 32).Select(i => (byte)i).ToArray();

      private static SocketRunResult Run(SocketChip chip, ExecutionFlowType flow, Dictionary<int, byte[]> regions, string jobProcess = null)
      {
         // A null jobProcess passes no settings at all, so the algorithm keeps its default job
         // process.
         var settings = jobProcess == null ? null : new Dictionary<string, string> { { "JobProcessEnum", jobProcess } };
         return SocketHost.Run(new M24CDAlgo(), chip, flow, regions, settings);
      }

      /// <summary>
      /// The setup run's result is asserted here, so a failure shows up as a setup error and not in
      /// the calling test's own checks.
      /// </summary>
      private static SocketChip ProgrammedChip()
      {
         var chip = new SocketChip();
         SocketRunResult result = Run(chip, ExecutionFlowType.Program, new Dictionary<int, byte[]> { { 0, Eeprom }, { 1, Otp } });
         Assert.True(result.Pass, result.Message);
         return chip;
      }

      [Fact]
      public void Program_WritesEepromAndOtp_ThenLocksTheOtp()
      {
         SocketChip chip = ProgrammedChip();

         Assert.Equal(Eeprom, chip.Main.Take(Eeprom.Length));
         Assert.Equal(Otp, chip.Secondary.Take(Otp.Length));
         Assert.True(chip.IdentPageLocked);
      }

      [Fact]
      public void LockedOtp_RefusesAProgram_AndASecondLock()
      {
         SocketChip chip = ProgrammedChip();

         SocketRunResult otpProgram = Run(chip, ExecutionFlowType.Program, new Dictionary<int, byte[]> { { 1, Eeprom.Take(32).ToArray() } });
         // Only the EEPROM region is given, yet the run must fail at the lock step because the OTP
         // is already locked.
         SocketRunResult secondLock = Run(chip, ExecutionFlowType.Program, new Dictionary<int, byte[]> { { 0, Eeprom } });

         Assert.False(otpProgram.Pass);
         Assert.Contains("locked", otpProgram.Message);
         Assert.False(secondLock.Pass);
         Assert.Contains("Device Already Locked", secondLock.Message);
      }

      [Fact]
      public void VerifyOnly_PassesOnTheProgrammedImages_FailsOnOthers()
      {
         SocketChip chip = ProgrammedChip();
         // The values are distinct, so reversing all 32 changes every byte: position i now holds
         // 0x5F - i instead of 0x40 + i.
         byte[] otherOtp = Otp.Reverse().ToArray();

         Assert.True(Run(chip, ExecutionFlowType.Program, new Dictionary<int, byte[]> { { 0, Eeprom }, { 1, Otp } }, "VerifyOnly").Pass);
         SocketRunResult failed = Run(chip, ExecutionFlowType.Program, new Dictionary<int, byte[]> { { 1, otherOtp } }, "VerifyOnly");
         Assert.False(failed.Pass);
         Assert.Contains("Compare error", failed.Message);
      }

      [Fact]
      public void Reading_ReturnsBothSpaces_AndNeedsARegion()
      {
         SocketChip chip = ProgrammedChip();

         SocketRunResult result = Run(chip, ExecutionFlowType.Reading, new Dictionary<int, byte[]> { { 0, null }, { 1, null } });
         SocketRunResult noRegion = Run(chip, ExecutionFlowType.Reading, new Dictionary<int, byte[]>());

         Assert.True(result.Pass, result.Message);
         Assert.Equal(chip.Main, result.RegionData[0]);
         // Only the first 32 bytes of the secondary memory make up the OTP region.
         Assert.Equal(chip.Secondary.Take(32), result.RegionData[1]);
         Assert.False(noRegion.Pass);
         Assert.Contains("without a region enabled", noRegion.Message);
      }

      [Fact]
      public void Programming_AfterReading_OnTheSameInstance_StillProgramsAndVerifies()
      {
         var algo = new M24CDAlgo { I2CApi = new SocketChip() };
         algo.Init();

         // The reading queue is built and thrown away. The programming queue built next on the
         // same instance must still hold program, verify and a final Other step.
         algo.ConstructOperationQueue(ExecutionFlowType.Reading, new[] { 0 });
         var types = algo.ConstructOperationQueue(ExecutionFlowType.Programming, new[] { 0 }).Select(operation => operation.OperationType);

         Assert.Equal(new[] { DriverOperationType.MemoryProgram, DriverOperationType.MemoryVerify, DriverOperationType.Other }, types);
      }
   }
}
