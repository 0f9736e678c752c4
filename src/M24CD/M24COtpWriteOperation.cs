/*
 * Programs OTP data through the I2C API while the device computes a CRC over what is written.
 * BeginRange calls SetWriteControl(false) and arms the CRC in write mode. Each BeginWrite selects
 * chip 0xB0 and starts a page write, and EndWrite completes it and restores chip select ChipId[0].
 * EndRange sets write control back to true, reads and clears the CRC, and compares it with the
 * expected value if one is given. Begin and end write failures raise kDriverErase; a CRC mismatch
 * raises kDriverVerifyFail.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoFoundation;
using AlgoI2C;
using AlgoI2CPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace Algo24C.M24CD
{
    [Serializable()]
    public partial class M24COtpWriteOperation : IConsumeDataV3
    {
        #region Members
        private IAlgoI2CApi _api;
        private AlgoI2C.I2CParameters _parms;

        #endregion

        #region Constructor

        public M24COtpWriteOperation(IAlgoI2CApi api, AlgoI2C.I2CParameters parameters)
        {
            _parms = parameters;
            _api = api;
            enabled = true;
        }

        #endregion
        #region IOperation Members

        public bool Optional
        {
            get { return true; }
        }

        bool enabled = true;
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        #endregion

        #region IConsumeData Members

        public string Name
        {
            get { return "Program"; }
        }

        public bool ModifiesDevice
        {
            get { return true; }
        }

        /// <summary>
        /// Page size from the parameters, also passed as the slice size in BeginWrite.
        /// </summary>
        public long SliceSize
        {
            get { return _parms.PageSize; }
        }

        public void BeginWrite(IMultiSlice slice)
        {
            _api.DeviceSelectAddress = 0xB0; // OTP area is accessible through 0xB0 chip select

            // Writes slice.NumberOfSlices pages at slice.SliceOffset, paced by PageProgDelay.
            I2CApiResponse response = _api.BeginWriteData(slice.NumberOfSlices, _parms.PageSize, SliceSize,
                slice.SliceOffset, _parms.PageProgDelay, 0);

            if (response.Fail)
            {
                _api.SetCrcLoadValue(0x00000000, DutCrcMode.kModeNone);
                // Both failure paths clear the CRC mode and restore ChipId[0] before throwing, so
                // the device is back on its normal address.
                _api.DeviceSelectAddress = _parms.ChipId[0];
                throw new ViperExceptions.ViperException(AlgoFoundation.ErrorCodes.kDriverErase, string.Format("Page: {0} - {1}", slice.SliceOffset, response.ResponseString));
            }

        }

        public void EndWrite(IMultiSlice slice)
        {
            I2CApiResponse response = _api.EndData(_parms.BusyTimeoutMs, "Write", true);
            if (response.Fail)
            {
                _api.SetCrcLoadValue(0x00000000, DutCrcMode.kModeNone);
                _api.DeviceSelectAddress = _parms.ChipId[0];
                throw new ViperExceptions.ViperException(AlgoFoundation.ErrorCodes.kDriverErase, string.Format("Page: {0} - {1}", slice.SliceOffset, response.ResponseString));
            }
            // Reached only on success; the failure branch above restores chip select itself.
            _api.DeviceSelectAddress = _parms.ChipId[0];
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // EndRange is the only place that sets write control back to true, so a range that
            // throws before EndRange leaves it false.
            _api.SetWriteControl(false);
            _api.SetCrcLoadValue(0x00000000, DutCrcMode.kModeWrite);
        }

        public void EndRange(int[] rangeCrc)
        {
            // Write control is restored before the CRC check, so a mismatch still leaves it true.
            _api.SetWriteControl(true);
            long crc = _api.GetCrcResultRegisterValue();
            _api.SetCrcLoadValue(0x00000000, DutCrcMode.kModeNone);
            if (rangeCrc.Length > 0)
            {
                long expCrc = rangeCrc[0];
                // Same masking as in verify: int -2 becomes 0xFFFFFFFE, so it compares with the
                // unsigned register value; an empty array skips the check.
                expCrc &= 0xffffffff;
                if (expCrc != crc)
                {
                    throw new ViperException(ErrorCodes.kDriverVerifyFail, string.Format("CRC32 ERROR: Expected CRC32 value = 0x{0:X8}, CRC32 value from chip: 0x{1:X8}", expCrc, crc));
                }

            }
        }

        #endregion

        #region IValidate Members

        public bool Validate(Collection<DriverValidationError> errors)
        {
            // doesn't need validation
            return false;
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
