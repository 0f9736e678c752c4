/*
 * Programs a simulated AT24CS with a 100-byte image of zeros and checks that the device info
 * carries part of the chip's secondary memory as hex text.
 */
using System;
using System.Collections.Generic;
using AlgoHost;
using AlgoI2CPhy;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

namespace Algo24C.Tests
{
   public class AT24CSJobTests
   {
      [Fact]
      public void Program_DeviceInfoShowsTheChipsUniqueId()
      {
         var chip = new SocketChip();

         SocketRunResult result = SocketHost.Run(new AT24CSAlgo(), chip, ExecutionFlowType.Program, new Dictionary<int, byte[]> { { 0, new byte[100] } });

         Assert.True(result.Pass, result.Message);
         // This is bytes 0x80 to 0x8F of the secondary memory, written as space-separated hex.
         Assert.Contains(BitConverter.ToString(chip.Secondary, 0x80, 16).Replace("-", " "), result.DeviceInfo);
      }
   }
}
