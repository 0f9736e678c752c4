/*
 * Powers the device down by releasing reset, clearing the CRC load setting and then removing Vcc
 * and Vio, in that order.
 */
using System;
using System.Collections.ObjectModel;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using ViperExceptions;
using AlgoI2CPhy;
using AlgoI2C;

namespace Algo24C
{ 
   [Serializable]
   public class I2C24CPowerDownOperation : IRun
   {     
      private readonly IAlgoI2CApi _api;
      private readonly I2CParameters _parms;
      public bool DeviceProgrammingSuccessful { get; set; }
      /// <summary>
      /// Starts enabled; only the Enabled setter changes it.
      /// </summary>
      private bool _enabled = true;

      public I2C24CPowerDownOperation(IAlgoI2CApi api, I2CParameters parameters)
      {
         _api = api;
         _parms = parameters;
      }

      /// <summary>
      /// The reset and CRC calls come before power is removed, and Vcc is dropped before Vio.
      /// </summary>
      public void Run()
      {
         _api.SetReset(false);
         _api.SetCrcLoadValue(0, DutCrcMode.None);
         _api.VccPowerDown();
         _api.VioPowerDown();
      }

      #region IRun interface members
      public bool Optional { get { return false; } }
      public bool Enabled
      {
         get { return _enabled; }
         set { _enabled = value; }
      }
      public string Name { get { return "Power Down"; } }
      public bool ModifiesDevice { get { return false; } }
      public bool RunSerial { get { return false; } }
      #endregion // IRun interface members

      #region IOperation interace members
      public bool Validate(Collection<DriverValidationError> errors)
      {
         return false;
      }

      public virtual bool Test(Collection<DriverValidationError> errors)
      {
         return false;
      }

      public byte[] GetData(byte[] dat)
      {
         return null;
      }
      public byte[] PutData(byte[] dat)
      {
         return null;
      }
      public string Get(string msg)
      {
         return null;
      }

      public string Put(string cmd)
      {
         return null;
      }
      #endregion IOperation interace members
   }
}
