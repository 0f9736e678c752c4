// Stand-in for the programmer host's SDK (AlgoFoundation): error codes, versioning and performance settings.
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoFoundation
{
   public enum ErrorCodes
   {
      BadValue = 1,
      InvalidPortPinSpecified,
      InvalidMinMaxValues,
      I2C_READ_FAIL,
      ALGO_VERIFY_FAILURE,
      ALGO_WRITE_FAILURE,
      DEVICE_LOGGED_ERROR,
      kDriverRunFail,
      kDriverReadFail,
      kDriverVerifyFail,
      kDriverErase,
      DriverOperationError,
      VendorAlgoError,
      DataReadError,
      DataCompareError,
      ErasePageError,
      OpenFlexFrameworkNextAvailable,
      DriverVerifyFailure,
      I2CGenericError,
      DriverParameterSet
   }

   public class AlgoVersioning : IDriverVersioning
   {
      public AlgoVersioning(string version)
      {
         Version = version;
      }

      public string Version { get; }
   }

   public class AlgoPerformance : IDriverPerformance { }
}
