/*
 * Reads a memory region over I2C block by block, switching the device select address to the
 * secondary slave address plus offset around each transfer. BeginRange must run first: it stores
 * the region, works out the starting byte address and puts the CRC engine in Read mode. Each Read
 * selects the secondary address, reads the block into the slice buffer and then restores a select
 * address. After that it either turns CRC off and throws, or logs the running CRC and moves the
 * address forward. EndRange() logs the final CRC and turns CRC off without comparing it.
 */
using System;
using AlgoFoundation;
using Newtonsoft.Json;

using ViperExceptions;

using AlgoI2C;
using AlgoI2CPhy;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using Logger = DataIO.Logger.DAIOLogger;

namespace Algo24C
{
    [Serializable]
    public class M24COtpReadOperation: IProduceDataV3
    {
        private IAlgoI2CApi _api;
        private I2CParameters _parms;
        /// <summary>
        /// Region from the latest BeginRange. Read uses its SliceSizeBytes, so BeginRange must come
        /// first.
        /// </summary>
        private IMemoryRegion _currentRegion;

        protected static readonly Logger Logger = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();
        public long SliceSize { get { return _parms.PageSize; } }
        /// <summary>
        /// Byte address of the next read inside the selected device. BeginRange sets it and each
        /// successful Read moves it forward.
        /// </summary>
        private uint _address;

        public M24COtpReadOperation(IAlgoI2CApi api, I2CParameters parameters)
        {
            _api = api;
            _parms = parameters;
        }

        public void Read(IMultiSlice dataSlice)
        {
            // Sets device select address for Read...necessary when using OTP space
            _api.DeviceSelectAddress = (byte)(_parms.SecondarySlaveAddress + _parms.SlaveAddressOffset);
            
            Logger.Info("   DUT{0}  ****   I2C Read **** - Read @ 0x{1:X} ", _parms.DutId, _address);
            Logger.Info("   DUT{0}  ****   I2C Read **** - Length:0x{1:X}, NumOfSlice:0x{2:X}, SliceOffset:{3:X} ", 
                        _parms.DutId, dataSlice.Length, dataSlice.NumberOfSlices, dataSlice.SliceOffset);

            // Reads NumberOfSlices blocks of SliceSizeBytes each into dataSlice.Data from
            // _address, while the secondary address is selected.
            I2CApiResponse result = _api.ReadData(_address, dataSlice.NumberOfSlices, _currentRegion.SliceSizeBytes,
                                      dataSlice.Data, _parms.BusyTimeoutMs, _parms.PageReadDelay);

            // Restores device select address to original value
            _api.DeviceSelectAddress = _parms.SlaveAddress;
            if (result.Fail)
            {
                // CRC is turned off before throwing so that the failure does not leave the CRC
                // engine in Read mode.
                _api.SetCrcLoadValue(0, DutCrcMode.Off);
                throw new ViperException(ErrorCodes.I2C_READ_FAIL, string.Format("Page: {0} - {1}", _address, result.ResponseString));
            }
            else
            {
                // Print CrcResult for Debug
                uint Crc32 = _api.GetCrcResultRegisterValue();
                Logger.Info("   DUT{0}   Read: CRC32: 0x{1:X8} ", _parms.DutId, Crc32);
            }
            // Example: at 0x10 with 1 slice of 16 bytes, the next read starts at 0x20. This line
            // is skipped on failure.
            _address += (uint) (dataSlice.NumberOfSlices * _currentRegion.SliceSizeBytes);
            // On success, the select address ends at SlaveAddress plus SlaveAddressOffset,
            // replacing the plain SlaveAddress set after the transfer.
            _api.DeviceSelectAddress = (byte)(_parms.SlaveAddress + _parms.SlaveAddressOffset);
        }
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        { 
            // Calculate the start address to start reading on chip
            _currentRegion = region;
            // Example: startSliceIndex 2 with 16-byte slices gives 0x20. The cast keeps only the
            // low 32 bits.
            _address = (uint) (startSliceIndex * region.SliceSizeBytes);

            // set CRC calculation mode for Read at RangeStart + Load Crc Init Value
            _api.SetCrcLoadValue(0, DutCrcMode.Read);
            Logger.Info("   DUT{0}  ****   I2C Read **** - BeginRange at {1} - address: 0x{2:X} ", 
                _parms.DutId, region.Name, _address);
        }
        public void EndRange(int[] rangeCrcs)
        {
            Logger.Info("   DUT{0}  ****   I2C Read **** - EndRange ", _parms.DutId);
            throw new NotImplementedException();
        }
        /// <summary>
        /// Closes a range opened by BeginRange. The CRC is only logged here, then CRC mode is
        /// turned off.
        /// </summary>
        public void EndRange()
        {
            Logger.Info("   DUT{0}  ****   I2C Read **** - EndRange ", _parms.DutId);

            // get the CRC result for logging
            long Crc32 = _api.GetCrcResultRegisterValue();

            // reset the CRC mode to off
            _api.SetCrcLoadValue(0, DutCrcMode.Off);

            Logger.Info("   DUT{0}   Read - CRC32: 0x{1:X8} - EndRange ", _parms.DutId, Crc32);
        }

        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            // Nothing to validate
            return false;
        }

        public bool Optional { get { return true; } }

        private bool _enabled = true;
        public bool Enabled 
        { 
            get { return _enabled; }
            set
            {
                _enabled = value;
            }
            
        }


        #region IOperation Members

        public string Name { get { return "Read";} }

        /// <summary>
        /// False tells the framework that this operation only reads from the device.
        /// </summary>
        public bool ModifiesDevice { get { return false; } }

        #endregion

        #region Handled by BaseOperation thru Pursuit

        #region IOperation Members

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            // No test capability
            return false;
        }

        #endregion

        #region IDriverCommunication Members

        public string Get(string msg)
        {
            //not applicable
            return null;
        }

        public string Put(string cmd)
        {
            // not applicable
            return null;
        }

        #endregion

        #endregion
    }
}
