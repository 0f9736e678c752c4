/*
 * Reads a 16-byte unique ID from the device into the shared parameters. It addresses the part at a
 * second device select address, then switches back to the memory array's slave address.
 */
using System;
using System.Collections.ObjectModel;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using ViperExceptions;
using AlgoI2CPhy;
using AlgoI2C;
using AlgoFoundation;

namespace Algo24C
{
   [Serializable]
   public class AT24CSReadUniqueId : IRun
   {
      protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

      private IAlgoI2CApi _api;
      private I2CParameters _parms;

      public bool Optional { get { return true; } }
      public string Name { get { return "Read Unique ID"; } }
      public bool ModifiesDevice { get { return true; } }
      public bool RunSerial { get { return false; } }
      public bool Enabled { get; set; }

      public AT24CSReadUniqueId(IAlgoI2CApi api, I2CParameters parms)
      {
         _api = api;
         _parms = parms;
         Enabled = true;
      }

      public void Run()
      {
         // Using 0xB0 as DSA for unique ID using AT24CS08
         _api.DeviceSelectAddress = 0xB0;
         // Reads 16 bytes starting at UniqueIdAddress and passes PageReadDelay as the region reads
         // do.
         I2CApiResponseFifo resp = _api.ReadFifoData(_parms.UniqueIdAddress, 16, _parms.PageReadDelay);
                
         if (resp.Fail)
         {
            throw new ViperException(ErrorCodes.InvalidMinMaxValues, $"Read Unique ID Error !!! ");
         }

         // A read that reports success but returns any length other than 16 is rejected before the
         // copy.
         if (resp.ResponseData.Length != 16)
         {
            throw new ViperException(ErrorCodes.InvalidMinMaxValues, $"Read Unique ID Error - unexpected ID length from device - {resp.ResponseData.Length} !!! ");
         }

         // Stored as a fresh array in the shared parameters, where CollectDeviceInfo reads it.
         _parms.UniqueId = new byte[16];
         Array.Copy(resp.ResponseData, 0, _parms.UniqueId, 0, 16);
         
         // Restores the array address so that the region operations later in the queue reach
         // memory, not the ID area.
         _api.DeviceSelectAddress = _parms.SlaveAddress;
      }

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
   }
}
