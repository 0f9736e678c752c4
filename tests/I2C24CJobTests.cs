/*
 * Runs the I2C24C algorithm through SocketHost against a simulated SocketChip in the program,
 * verify and read flows. One chip is passed to several runs, so later runs see what earlier ones
 * wrote. A second program therefore fails its blank check, and verify and read work on the
 * programmed contents.
 */
using System.Collections.Generic;
using System.Linq;
using AlgoHost;
using AlgoI2C;
using AlgoI2CPhy;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

namespace Algo24C.Tests
{
   public class I2C24CJobTests
   {
      /// <summary>
      /// Each value is i*7+3 truncated to a byte, for example index 40 gives 283, stored as 0x1B.
      /// Because 7 is odd, all 100 values differ.
      /// </summary>
      private static readonly byte[] Image = Enumerable.Range(0, 100).Select(i => (byte)(i * 7 + 3)).ToArray();

      private static SocketRunResult Run(SocketChip chip, ExecutionFlowType flow, byte[] image = null, bool regionEnabled = true)
      {
         // With regionEnabled false the map is empty, so no region is enabled. Otherwise region 0
         // carries the image, which is null for reads.
         var regions = regionEnabled ? new Dictionary<int, byte[]> { { 0, image } } : new Dictionary<int, byte[]>();
         return SocketHost.Run(new I2C24CAlgo(), chip, flow, regions);
      }

      [Fact]
      public void Program_WritesTheImage_ThenTheBlankCheckRefusesASecondProgram()
      {
         var chip = new SocketChip();

         SocketRunResult first = Run(chip, ExecutionFlowType.Program, Image);
         SocketRunResult second = Run(chip, ExecutionFlowType.Program, Image);

         Assert.True(first.Pass, first.Message);
         Assert.Equal("{\"InterfaceData\":1,\"LotId\":\" I2C Device Date - Test String. \"}", first.DeviceInfo);
         Assert.Equal(Image, chip.Main.Take(100));
         // Only the 100 image bytes may change; the rest of the chip is expected to stay 0xFF.
         Assert.All(chip.Main.Skip(100), value => Assert.Equal(0xFF, value));
         Assert.False(second.Pass);
         Assert.Contains("Blank check", second.Message);
      }

      [Fact]
      public void Verify_PassesOnTheProgrammedImage_FailsOnAnother()
      {
         var chip = new SocketChip();
         Run(chip, ExecutionFlowType.Program, Image);
         // Complementing every byte makes each position differ from the programmed image.
         byte[] other = Image.Select(value => (byte)~value).ToArray();

         Assert.True(Run(chip, ExecutionFlowType.Verify, Image).Pass);
         SocketRunResult failed = Run(chip, ExecutionFlowType.Verify, other);
         Assert.False(failed.Pass);
         Assert.Contains("Compare error", failed.Message);
      }

      [Fact]
      public void Verify_WithoutRegion_Fails()
      {
         SocketRunResult result = Run(new SocketChip(), ExecutionFlowType.Verify, regionEnabled: false);

         Assert.False(result.Pass);
         Assert.Contains("without a region enabled", result.Message);
      }

      [Fact]
      public void Reading_ReturnsTheChipContents()
      {
         var chip = new SocketChip();
         Run(chip, ExecutionFlowType.Program, Image);

         SocketRunResult result = Run(chip, ExecutionFlowType.Reading);

         Assert.True(result.Pass, result.Message);
         Assert.Equal(chip.Main, result.RegionData[0]);
      }

      [Theory]
      [MemberData(nameof(AlgoCommandTests.Algos), MemberType = typeof(AlgoCommandTests))]
      public void EmptySocket_Fails(BasicI2CAlgo algo)
      {
         // Runs for each of the four algorithms and expects exactly the same message from all of
         // them.
         SocketRunResult result = SocketHost.Run(algo, new SocketChip { Empty = true }, ExecutionFlowType.Program, new Dictionary<int, byte[]> { { 0, Image } });

         Assert.False(result.Pass);
         Assert.Equal("socket empty", result.Message);
      }
   }
}
