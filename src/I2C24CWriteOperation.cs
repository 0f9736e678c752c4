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
    /// <summary>
    /// Programs the device page by page inside a range. Write control and CRC are set in BeginRange
    /// and put back in EndRange.
    /// </summary>
    [Serializable]
    public class I2C24CWriteOperation : IConsumeDataV3
    {
        private IAlgoI2CApi _api;
        private I2CParameters _parms;
        private bool enabled = true;

        protected static readonly Logger Logger = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();

        public I2C24CWriteOperation(IAlgoI2CApi api, I2CParameters parameters)
        {
            _parms = parameters;
            _api = api;
            enabled = true;
        }
        public bool Optional { get { return true; } }
        public bool Enabled { get { return enabled; } set { enabled = value; } }
        public string Name { get { return "Program"; } }
        public bool ModifiesDevice { get { return true; } }
        public long SliceSize { get { return _parms.PageSize; } }

        public void BeginWrite(IMultiSlice slice)
        {
            // The program delay is used here, where verify uses the read delay.
            I2CApiResponse result = _api.BeginWriteData(slice.NumberOfSlices, _parms.PageSize, SliceSize,
                                    slice.SliceOffset, _parms.PageProgDelay, 0);
            if (result.Fail)
            {
                // Reset DUT CRC mode to OFF
                _api.SetCrcLoadValue(0, DutCrcMode.Off);
                throw new ViperException(ErrorCodes.ALGO_WRITE_FAILURE, string.Format("Page: {0} - {1}", slice.SliceOffset, result.ResponseString));
            }
        }

        public void EndWrite(IMultiSlice slice)
        {
            I2CApiResponse result = _api.EndData(_parms.BusyTimeoutMs, "Write", true);
            if (result.Fail)
            {
                // Reset DUT CRC mode to OFF
                _api.SetCrcLoadValue(0, DutCrcMode.Off);
                throw new ViperException(ErrorCodes.ALGO_WRITE_FAILURE, string.Format("Page: {0} - {1}", slice.SliceOffset, result.ResponseString));
            }
        }
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // 1. DUT Write Control to start a write operation on the DUT.
            _api.SetWriteControl(false);
            // set DUT CRC mode for Write
            _api.SetCrcLoadValue(0, DutCrcMode.ParallelAutoIncrement);
        }
        /// <summary>
        /// Write control and CRC mode are put back before the comparison, so both are reset even
        /// when a CRC mismatch throws.
        /// </summary>
        public void EndRange(int[] rangeCrc)
        {
            // DUT Write Control to end a write operation on the DUT.
            _api.SetWriteControl(true);

            // get the CRC result
            long Crc32 = _api.GetCrcResultRegisterValue();

            // set DUT CRC mode to OFF
            _api.SetCrcLoadValue(0, DutCrcMode.Off);
            
            // An empty array skips the CRC check. A mismatch is raised as a verify failure even
            // though this is the write operation.
            if (rangeCrc.Length != 0)
            {
                long dataCrc32 = rangeCrc[0];
                // Sign extension from int is undone by masking to 32 bits; for example, -1 becomes
                // 0xFFFFFFFF.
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
