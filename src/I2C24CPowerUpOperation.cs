/*
 * Powers the device and configures the I2C API from the shared parameters before any memory
 * access: supply voltages, clock, address width, slave address, page step and address lines.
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
   public class I2C24CPowerUpOperation : IRun
   {     
      private IAlgoI2CApi _api;
      private I2CParameters _parms;

      private bool _enabled = true;

      public I2C24CPowerUpOperation(IAlgoI2CApi api, I2CParameters parameters)
      {
         _api = api;
         _parms = parameters;

         // Both rails use 1.8 V only for I2C_1_8V, and any other IoVoltage gives 3.3 V. The values
         // are fixed at construction, so a later IoVoltage change is not picked up unless these
         // properties are set again.
         VccVoltage = _parms.IoVoltage == I2CVoltage.I2C_1_8V ? 1.8f : 3.3f;
         VioVoltage = _parms.IoVoltage == I2CVoltage.I2C_1_8V ? 1.8f : 3.3f;
     }

      public float VccVoltage { get; set; }
      public float VioVoltage { get; set; }

      #region IRun interface members
      public bool Optional { get { return false; } }
      public bool Enabled
      {
         get { return _enabled; }
         set { _enabled = value; }
      }
      public string Name { get { return "Power Up"; } }
      public bool ModifiesDevice { get { return false; } }
      public bool RunSerial { get { return true; } }
      #endregion // IRun interface members

      public void Run()
      {     
         // Vcc is raised before Vio, the reverse of the order PowerDown uses.
         _api.VccPowerUp(VccVoltage);
         _api.VioPowerUp(VioVoltage);
         _api.ClockSpeed = _parms.ClockSpeed;
         _api.AddressCount = _parms.AddressCount;
         _api.DeviceSelectAddress = _parms.SlaveAddress;
         // The address step follows the shared PageSize, which is how DoEmptySocketTest's
         // temporary value of 2 reaches the API.
         _api.AddressIncrementSize = (UInt32)_parms.PageSize;
         _api.WordAddressBitsInSlaveAddress = _parms.DevAddressBitsInSlaveAddress;
         _api.ResetCommandInterface();//reset until device's SO line released
         // Takes bits 1 to 3 of the slave address: 0xA0 >> 1 = 0x50, and 0x50 & 0x07 = 0; 0xA2
         // would give 1.
         _api.SetAddressLines((byte)((_parms.SlaveAddress >> 1) & 0x07));
      }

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
