/*
 * Runs the OTP lock sequence over the secondary slave address, but only when Enabled is set. It
 * writes a three-byte sequence, reads one byte back, then writes that byte after two zero bytes
 * and expects the device to refuse that last write. Each unexpected outcome throws a
 * ViperException with its own error code. The data, range and communication members return null,
 * false or throw, and do not take part in Run.
 */
using System;
using AlgoFoundation;
using Newtonsoft.Json;

using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

using AlgoI2C;
using AlgoI2CPhy;
using Logger = DataIO.Logger.DAIOLogger;

namespace Algo24C
{
    [Serializable]
    public class M24CDLockOtp : IRun
    {
        public bool Optional { get { return true; } }
        public string Name { get { return "Lock OTP"; } }
        public bool ModifiesDevice { get { return true; } }
        public bool RunSerial { get { return false; } }
        /// <summary>
        /// First byte of the opening lock write. It is 0xff unless the constructor is given another
        /// value.
        /// </summary>
        byte _LockBitAddressHigh;
        private IAlgoI2CApi _api;
        private I2CParameters _parms;

        protected static readonly Logger Logger = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();

        [Configurable(" Lock Otp - Enable:", ConfigurationAccess.Normal, "Selection to Permanently Lock the Otp Region")]
        public bool Enabled { get; set; }

        public M24CDLockOtp(IAlgoI2CApi api, I2CParameters parms,byte lockBitAddressHigh = 0xff)
        {
            _api = api;
            _parms = parms;
            _LockBitAddressHigh = lockBitAddressHigh;
            // Enabled starts false, so Run does nothing until configuration turns it on.
            Enabled = false;
        }

        public void Run()
        {
            if (!Enabled)
                return;
            // If the first write is refused, this is reported as the device already being locked,
            // and nothing more is sent.
            I2CApiResponse result = _api.WriteFifoData((uint)_parms.SecondarySlaveAddress, new byte[3] { _LockBitAddressHigh, 0xff, 0xff }, 3, _parms.PageProgDelay, 0);
            if (result.Fail)
                throw new ViperException(ErrorCodes.DEVICE_LOGGED_ERROR, "Device Already Locked! NOT ACTUALLY LOCKED");

            // Reads one byte back from the secondary address. Its value becomes the third byte of
            // the next write.
            I2CApiResponseFifo data = _api.ReadFifoData((uint)_parms.SecondarySlaveAddress, 1, _parms.PageReadDelay, 0, 1000);
            if (data.Fail)
                throw new ViperException(ErrorCodes.I2C_READ_FAIL, "Device Read Error When Verifying OTP!");

            // This write is expected to fail. If it succeeds, the lock did not take effect, and
            // that is reported as a verify failure.
            result = _api.WriteFifoData((uint)_parms.SecondarySlaveAddress, new byte[3] { 0x00, 0x00, data.ResponseData[0] }, 3, _parms.PageProgDelay, 0);
            if (!result.Fail)
                throw new ViperException(ErrorCodes.ALGO_VERIFY_FAILURE, "Device OTP Locking Unsuccessful!");
        }

        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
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
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            throw new NotImplementedException();
        }
        public void EndRange()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// The property has only a getter and no initializer, so it always returns 0.
        /// </summary>
        public long SliceSize { get; }
    }
}
