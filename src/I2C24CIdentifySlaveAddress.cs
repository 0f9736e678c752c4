/*
 * Finds the slave address a device answers on by probing addresses above the base SlaveAddress.
 * The step between probes depends on the number of chip-select bits. The first offset that answers
 * is recorded in the shared parameters for later operations.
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
   public class I2C24CIdentifySlaveAddress : IRun
   {
      protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

      private IAlgoI2CApi _api;
      private I2CParameters _parms;
      private byte _numOfCbits;

      public bool Optional { get { return true; } }
      public string Name { get { return "Configuration Register Setup"; } }
      public bool ModifiesDevice { get { return true; } }
      public bool RunSerial { get { return false; } }
      public bool Enabled { get; set; }

      public I2C24CIdentifySlaveAddress(IAlgoI2CApi api, I2CParameters parameters, byte numOfCbits)
      {
         _api = api;
         _parms = parameters;
         Enabled = true;
         _numOfCbits = numOfCbits;
      }

      public void Run()
      {  //Need to find the slave address for the devive    
         // With 1 bit the step is 0x08, probing offsets 0 and 8; with 2 bits it is 0x04, probing
         // 0, 4, 8 and 0x0C; any other count uses 0x02, probing the eight even offsets 0 to 0x0E.
         byte increment = 0x02;
         if (_numOfCbits == 1)
         {
            increment = 0x08;
         }
         else if (_numOfCbits == 2)
         {
            increment = 0x04;
         }
         byte i = 0;
         I2CApiResponseFifo state = new I2CApiResponseFifo { Fail = true };
         while (i <= 0x0E)
         {
            _api.DeviceSelectAddress = (byte)(_parms.SlaveAddress + i);
            // A 1-byte read at address 0 serves as the probe; on success the loop exits with
            // DeviceSelectAddress left on the answering address.
            state = _api.ReadFifoData(0, 1, 0, 0, 10);
            if (!state.Fail)
            {
               _parms.SlaveAddressOffset = i;
               break;
            }
            i += increment;
         }

         // If no offset answered, state.Fail is still true and i has passed 0x0E, so the run ends
         // with an exception.
         if (state.Fail || (i > 0x0E))
         {
            throw new ViperException(ErrorCodes.InvalidPortPinSpecified, string.Format("I2C address can not be identified"));
         }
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
