/*
 * Reads the OTP area slice by slice across a range, keeping a running byte address and a
 * device-side CRC. BeginRange must come first: it stores the region, sets the start address and
 * arms the CRC in read mode. Each Read then reads through chip select 0xB0, restores the normal
 * chip id and advances the address, so consecutive calls continue where the last one stopped.
 * EndRange() logs and clears the CRC, while the overload taking CRCs only logs.
 */
using AlgoFoundation;
using AlgoI2C;
using AlgoI2CPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using ViperExceptions;

namespace Algo24C.M24CD
{
    [Serializable]
    public class M24COtpReadOperation : IProduceDataV3
    {
        #region Private Variables
        private IAlgoI2CApi _api;

        private I2CParameters _parms;

        /// <summary>
        /// Set by BeginRange; Read uses its SliceSizeBytes, so calling Read first throws
        /// NullReferenceException.
        /// </summary>
        private IMemoryRegion _currentRegion;
        /// <summary>
        /// Byte address of the next read, not a slice index.
        /// </summary>
        private uint _address;

        #endregion
        #region Constructor/Destructor
        public M24COtpReadOperation(IAlgoI2CApi api, I2CParameters parameters)
        {
            _api = api;
            _parms = parameters;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Reports the page size from the parameters, while addresses are computed from the
        /// region's SliceSizeBytes.
        /// </summary>
        public long SliceSize
        {
            get { return _parms.PageSize; }
        }

        #endregion Properties
        #region IProduceData Members


        public void Read(IMultiSlice dataSlice)
        {
            _api.DeviceSelectAddress = 0xB0; // OTP area is accessible through 0xB0 chip select

            Logger.Info("   DUT{0}  ****   I2C Read **** - Read @ 0x{1:X} ", _parms.DutId, _address);

            Logger.Info("   DUT{0}  ****   I2C Read **** - Length:0x{1:X}, NumOfSlice:0x{2:X}, SliceOffset:{3:X} ", _parms.DutId, dataSlice.Length, dataSlice.NumberOfSlices, dataSlice.SliceOffset);

            I2CApiResponse response = _api.ReadData(_address, dataSlice.NumberOfSlices, _currentRegion.SliceSizeBytes, dataSlice.Data, _parms.BusyTimeoutMs, _parms.PageReadDelay);
            // Restored before the failure check, so chip select returns to ChipId[0] on both
            // outcomes.
            _api.DeviceSelectAddress = _parms.ChipId[0];

            if (response.Fail)
            {
                // Clears the CRC mode before throwing, so a failed read leaves no CRC accumulation
                // armed.
                _api.SetCrcLoadValue(0x00000000, DutCrcMode.kModeNone);
                throw new ViperExceptions.ViperException(AlgoFoundation.ErrorCodes.kDriverReadFail, string.Format("Page: {0} - {1}", _address, response.ResponseString));
            }

            uint crc = _api.GetCrcResultRegisterValue();
            Logger.Info("   DUT{0}   Read: CRC32: 0x{1:X8} ", _parms.DutId, crc);

            // Example: reading 4 slices of 16 bytes from 0x30 moves the address to 0x70.
            _address += (uint)(dataSlice.NumberOfSlices * _currentRegion.SliceSizeBytes);

        }
        #endregion
        #region ISliceOperation Members

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _currentRegion = region;

            // Example: startSliceIndex 3 with 16-byte slices starts reading at 0x30.
            _address =  (uint)(startSliceIndex * region.SliceSizeBytes);

            _api.SetCrcLoadValue(0x00000000, DutCrcMode.kModeRead);

            Logger.Info("   DUT{0}  ****   I2C Read **** - BeginRange at {1} - address: 0x{2:X} ", _parms.DutId, region.Name, _address);
        }

        /// <summary>
        /// Does not read or clear the CRC, unlike the parameterless overload.
        /// </summary>
        public void EndRange(int[] rangeCrcs)
        {
            Logger.Info("   DUT{0}  ****   I2C Read **** - EndRange ", _parms.DutId);
        }

        public void EndRange()
        {
            Logger.Info("   DUT{0}  ****   I2C Read **** - EndRange ", _parms.DutId);

            // The CRC is only logged here; no expected value is compared.
            long crc = _api.GetCrcResultRegisterValue();
            _api.SetCrcLoadValue(0x00000000, DutCrcMode.kModeNone);
            Logger.Info("   DUT{0}   Read - CRC32: 0x{1:X8} - EndRange ", _parms.DutId, crc);
        }


        #endregion

        #region IOperation Members

        public bool Validate(Collection<DriverValidationError> errors)
        {
            // doesn't need validation
            return false;
        }

        public bool Optional
        { get { return true; } }

        private bool _enabled = true;

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        public string Name
        {
            get { return "Read"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }
    #endregion

        #region ITest Members

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            // doesn't need validation
            return false;
        }
        #endregion

        #region IPortableData Members

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }

        #endregion

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
