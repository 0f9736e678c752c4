/*
 * Permanently locks a device's OTP area as one run step, skipped when Enabled is false. Run
 * selects address 0xb0, writes a three-byte sequence, reads back one byte, then writes that byte
 * after two zero bytes. The result of each step decides whether a driver exception is raised. The
 * constructor turns Enabled on, and the Configurable attribute exposes it as an expert-level
 * setting. The data and validation members return null or false and do no work.
 */
using System;
using System.Collections.ObjectModel;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using AlgoI2C;
using AlgoI2CPhy;
using Newtonsoft.Json;

namespace Algo24C.M24CD
{
    [Serializable()]
    public partial class M24CDLockOtp : IRun

    {

        #region Members
        private IAlgoI2CApi _api;

        private AlgoI2C.I2CParameters _parms;
        #endregion

        #region Constructor

        /// <summary>
        /// Keeps the shared I2C API and parameters; PageProgDelay and PageReadDelay from them time
        /// every transfer in Run.
        /// </summary>
        public M24CDLockOtp(IAlgoI2CApi api, AlgoI2C.I2CParameters parms)
        {
            this._api = api;
            this._parms = parms;
            this.Enabled = true;
        }

        #endregion
        #region IOperation Members

        public bool Optional
        {
            get { return true; }
        }
        #endregion

        #region IRun Members

        public string Name
        {
            get { return "Lock OTP"; }
        }

        public bool ModifiesDevice
        {
            get { return true; }
        }

        [Configurable(" Lock Otp - Enable:", ConfigurationAccess.kExpert, "Selection to Permanently Lock the Otp Region")]
        public bool Enabled { get; set; }

        public bool RunSerial { get { return false; } }

        public string Put(string cmd)
        {
            return null;
        }

        public void Run()
        {
            if (!this.Enabled)
            {
                return;
            }


            // Every transfer in Run targets 0xb0, and the chip select is left at 0xb0 whether Run
            // returns or throws.
            _api.DeviceSelectAddress = 0xb0;

            AlgoI2CPhy.I2CApiResponseFifo response = _api.WriteFifoData(0xb0, new byte[] { 0xff, 0xff, 0xff }, 3, _parms.PageProgDelay, 0);

            // A failed first write stops Run before the read, so the final write is never issued.
            if (response.Fail)
                throw new ViperExceptions.ViperException(AlgoFoundation.ErrorCodes.kDriverRunFail, "Device Already Locked! NOT ACTUALLY LOCKED");

            AlgoI2CPhy.I2CApiResponseFifo readResponse = _api.ReadFifoData(0xb0, 1, _parms.PageReadDelay, 0);

            if (readResponse.Fail)
                throw new ViperExceptions.ViperException(AlgoFoundation.ErrorCodes.kDriverReadFail, "Device Read Error When Verifying OTP!");


            //This bit sets the OTP bit high, and disables writes to the OTP area after issuing last Write Cycle is issued.

            byte[] otpLockData = new byte[] { 0x00, 0x00, readResponse.ResponseData[0] };

            // Sends two zero bytes followed by the byte just read back, which is why the read
            // above must succeed before this write.
            AlgoI2CPhy.I2CApiResponseFifo response2 = _api.WriteFifoData(0xb0, otpLockData, 3, _parms.PageProgDelay, 0);

            if (!response2.Fail)
                throw new ViperExceptions.ViperException(AlgoFoundation.ErrorCodes.kDriverVerifyFail, "Device OTP Locking Unsuccessful!");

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

        #endregion

        #region ISliceOperation Members

        /// <summary>
        /// Get-only and not assigned in this class, so it reads as zero.
        /// </summary>
        public long SliceSize { get; }

        #endregion
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
