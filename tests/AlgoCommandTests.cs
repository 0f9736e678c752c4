/*
 * Checks what the four I2C algorithms share and how configuration flags are read. Each Put must
 * acknowledge the read and lfm commands and reject any other, and ConfAccess must report flags for
 * PageSize but kInvalid for BlankState.
 */
using Algo24C;
using Algo24C.M24CD;
using Algo24C.M24xxxEF;
using AlgoI2C;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

namespace Algo24C.Tests
{
   public class AlgoCommandTests
   {
      /// <summary>
      /// Each read builds a new list of new instances, so theory cases here and in the empty-socket
      /// test never share algorithm state.
      /// </summary>
      public static TheoryData<BasicI2CAlgo> Algos => new TheoryData<BasicI2CAlgo>
      {
         new I2C24CAlgo(), new AT24CSAlgo(), new M24CDAlgo(), new AlgoM24xxxEF()
      };

      [Theory]
      [MemberData(nameof(Algos))]
      public void Put_AnswersOkToReadAndLfmOnly(BasicI2CAlgo algo)
      {
         Assert.Equal("ok", algo.Put("algo_read"));
         Assert.Equal("ok", algo.Put("algo_lfm"));
         Assert.Equal("unknown command", algo.Put("algo_erase"));
      }

      [Fact]
      public void GetConfigurationAccess_ReadsTheConfigurableAttribute()
      {
         var algo = new M24CDAlgo();

         Assert.Equal(ConfigurationAccess.ReadWrite | ConfigurationAccess.Design, ConfAccess.GetConfigurationAccess(nameof(M24CDAlgo.PageSize), algo));
         Assert.Equal(ConfigurationAccess.kInvalid, ConfAccess.GetConfigurationAccess(nameof(M24CDAlgo.BlankState), algo));
      }
   }
}
