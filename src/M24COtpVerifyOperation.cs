/*
 * Verifies device contents block by block over I2C with the device select address switched to the
 * secondary slave address plus offset, and checks the device CRC at the end of the range.
 * BeginWrite switches the select address and starts a verify transfer. EndWrite waits for
 * completion and then selects SlaveAddress plus offset again. BeginRange puts CRC in Read mode,
 * and EndRange(int[]) compares the CRC register with the first expected CRC when one is given.
 * Every failure turns CRC off and throws ALGO_VERIFY_FAILURE.
 */
using System;
using System.Collections.ObjectModel;

using ViperExceptions;
using AlgoFoundation;

using AlgoI2C;
using AlgoI2CPhy;
using DataIO.Viper.DriverInterface.Driver;
using Logger = DataIO.Logger.DAIOLogger;

namespace Algo24C
{
    [Serializable]
    public class M24COtpVerifyOperation : IConsumeDataV3
    {
        I2CParameters _parms;
        IAlgoI2CApi _api;
        private bool enabled = true;

        protected static readonly Logger Logger = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();

        public M24COtpVerifyOperation(IAlgoI2CApi api, I2CParameters parameters)
        {
            _parms = parameters;
            _api = api;
            enabled = true;
        }
        public bool Optional { get { return true; } }
        public bool Enabled { get { return enabled; } set { enabled = value; } }
        public string Name { get { return "Verify"; } }
        public bool ModifiesDevice { get { return false; } }
        /// <summary>
        /// The page size also serves as the slice size, so BeginVerifyData gets the same value for
        /// its page and slice arguments.
        /// </summary>
        public long SliceSize { get { return _parms.PageSize; } }

        public void BeginWrite(IMultiSlice slice)
        {
            // Sets device select address for Verify...necessary when using OTP space
            _api.DeviceSelectAddress = (byte)(_parms.SecondarySlaveAddress + _parms.SlaveAddressOffset);

            I2CApiResponse result = _api.BeginVerifyData(slice.NumberOfSlices, _parms.PageSize, SliceSize,
                                    slice.SliceOffset, _parms.PageReadDelay, 0);
            // This throw leaves the secondary address selected, because only EndWrite's success
            // path switches it back.
            if (result.Fail)
            {
                // Reset DUT CRC mode to OFF
                _api.SetCrcLoadValue(0, DutCrcMode.Off);
                throw new ViperException(ErrorCodes.ALGO_VERIFY_FAILURE, string.Format("Page: {0} - {1}", slice.SliceOffset, result.ResponseString));
            }
        }

        public void EndWrite(IMultiSlice slice)
        {
            // Waits up to BusyTimeoutMs for the transfer started in BeginWrite to finish.
            I2CApiResponse result = _api.EndData(_parms.BusyTimeoutMs, "Verify", true);
            // Throwing here skips the restore below, so the secondary address remains selected.
            if (result.Fail)
            {
                // Reset DUT CRC mode to OFF
                _api.SetCrcLoadValue(0, DutCrcMode.Off);
                throw new ViperException(ErrorCodes.ALGO_VERIFY_FAILURE, string.Format("Page: {0} - {1}", slice.SliceOffset, result.ResponseString));
            }

            // Restores device select address to original value
            _api.DeviceSelectAddress = (byte)(_parms.SlaveAddress + _parms.SlaveAddressOffset);
        }
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // set DUT CRC mode as ON
            _api.SetCrcLoadValue(0, DutCrcMode.Read);
        }
        /// <summary>
        /// CRC mode is turned off before the comparison, so it is already off if the method throws.
        /// </summary>
        public void EndRange(int[] rangeCrc)
        {
            // get the CRC result
            long Crc32 = _api.GetCrcResultRegisterValue();

            // set DUT CRC mode to OFF
            _api.SetCrcLoadValue(0, DutCrcMode.Off);

            // An empty array skips the comparison, so the range passes whenever every block
            // passed.
            if (rangeCrc.Length != 0)
            {
                long dataCrc32 = rangeCrc[0];
                // The int is sign-extended into the long, and the mask keeps the low 32 bits to
                // match the unsigned register value. Example: -2 becomes 0xFFFFFFFE.
                dataCrc32 &= 0xffffffff;
                if (dataCrc32 != Crc32)
                {
                    throw new ViperException(ErrorCodes.ALGO_VERIFY_FAILURE,
                        string.Format("CRC32 ERROR: Expected CRC32 value = 0x{0:X8}, CRC32 value from chip: 0x{1:X8}",
                        dataCrc32, Crc32));
                }
            }
        }
        public void EndRange()
        {
            throw new NotImplementedException();
        }
        public bool Validate(Collection<DriverValidationError> errors)
        {
            // Nothing to validate
            return false;
        }


        #region Handled by BaseOperation thru Pursuit

        #region IOperation Members

        /// <summary>
        /// This method does nothing.
        /// </summary>
        /// <param name="errors">Not used</param>
        /// <returns>False ALWAYS.</returns>
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        #endregion

        #region IDriverCommunication Members

        /// <summary>
        /// Not Supported
        /// </summary>
        /// <param name="msg">Not used</param>
        public string Get(string msg)
        {
            // not supported
            return null;
        }

        /// <summary>
        /// Not Supported
        /// </summary>
        /// <param name="cmd">Not used</param>
        public string Put(string cmd)
        {
            // not supported
            return null;
        }

        #endregion

        #endregion
    }
}
