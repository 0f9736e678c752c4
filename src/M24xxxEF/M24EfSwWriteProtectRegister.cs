/*
 * Keeps the software write-protect register in line with the job parameters through a masked
 * compare, as an optional operation run on the secondary slave address. Run selects that address
 * and then takes one of three paths. It writes Ref.SoftwareWp only when its masked bits differ
 * from the device and then verifies, or only verifies, or reads the register back into
 * Ref.SoftwareWp, before selecting the primary address again. The mask given to the constructor
 * limits which bits are compared and, through Validate, which bits Ref.SoftwareWp may set.
 */
using System;
using System.Collections.ObjectModel;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using AlgoI2C;
using AlgoI2CPhy;
using ViperExceptions;

namespace Algo24C.M24xxxEF
{
	/// <summary>   Software Write Protect Register Setup.   </summary>
	[Serializable]
	public class M24EfSwWriteProtectReg : IRun, IOperation
	{
		private IAlgoI2CApi _api;
		private M24EfParameters _parms;
		/// <summary>
		/// Bits of the register that are compared and allowed. With mask 0x0F, a device value of
		/// 0xF3 and a wanted value of 0x03 both mask to 0x03, so no write happens.
		/// </summary>
		private byte _registerMask;

		/// <summary>   Reference cached logger object.  </summary>
		protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

		private uint _registerAddress = 0xA000;

		/// <summary>   The M24EfSwWriteProtectReg operation constructor.   </summary>
		public M24EfSwWriteProtectReg(IAlgoI2CApi api, M24EfParameters parameter, byte maskValue)
		{
			_api = api;
			_parms = parameter;

			Enabled = true;

			_registerMask = maskValue;
		}

		#region IOperation implementation

		/// <summary> The optional flag. </summary>
		public bool Optional { get { return true; } }

		/// <summary> The name. </summary>
		public string Name { get { return "Configuration Register Setup"; } }

		/// <summary> The modifies device. </summary>
		public bool ModifiesDevice { get { return true; } }

		/// <summary> The run serial. </summary>
		public bool RunSerial { get { return false; } }
		#endregion IOperation implementation

		#region IRun implementation

		/// <summary> Gets and sets the enabled. </summary>
		public bool Enabled { get; set; }

		/// <summary> This operation programs the device control register. </summary>
		public void Run()
		{
			_api.DeviceSelectAddress = (byte)(_parms.SecondarySlaveAddress + _parms.SlaveAddressOffset);
			switch (_parms.JobProcess)
			{
				case (int)JobProgVerifyProcess.ProgramAndVerify:
					I2CApiResponseFifo res = DoReadRegister();
					if ((res.ResponseData[0] & _registerMask) != (_parms.Ref.SoftwareWp & _registerMask))
					{
						// EX17 is driven low only when a write is needed; the read and verify
						// paths leave it as it is.
						_api.SetPin("EX17", false);

						byte[] data = new byte[1];
						// The whole SoftwareWp byte is written, not just the masked bits; Validate
						// is what rejects bits set outside the mask.
						data[0] = _parms.Ref.SoftwareWp;

						res = _api.WriteFifoData(_registerAddress, data, (uint)data.Length, _parms.PageProgDelay, 0);
						if (res.Fail)
						{
							throw new ViperException(ErrorCodes.OpenFlexFrameworkNextAvailable, string.Format(" Failed to write SWP Register - Status:0x{0:X8} - {1}  ", res.ResponseValue, res.ResponseString));
						}
					}
					// Verification runs whether or not a write happened, so the register is read
					// back once more even when it already matched.
					VerifyRegister();
					break;

				case (int)JobProgVerifyProcess.VerifyOnly:
					VerifyRegister();
					break;

				case (int)JobProgVerifyProcess.ReadLoadBin:
					ReadRegister();
					break;

				default:
					break;
			}
			_api.DeviceSelectAddress = (byte)(_parms.SlaveAddress + _parms.SlaveAddressOffset);
		}
		#endregion IRun implementation

		#region Private helper methods

		private void VerifyRegister()
		{
			I2CApiResponseFifo res = DoReadRegister();

			if ((res.ResponseData[0] & _registerMask) != (_parms.Ref.SoftwareWp & _registerMask))
			{
				throw new ViperException(ErrorCodes.DriverVerifyFailure, $"SWP - Verify Error - Expected:0x{_parms.Ref.SoftwareWp:X2} - Actual:0x{res.ResponseData[0]:X2} ");
			}
		}

		private void ReadRegister()
		{
			I2CApiResponseFifo res = DoReadRegister();

			Logger.Info("Read - SWP: 0x{0:X2}", res.ResponseData[0]);

			// The full byte read is stored without applying the mask.
			_parms.Ref.SoftwareWp = res.ResponseData[0];
		}

		private I2CApiResponseFifo DoReadRegister()
		{
			I2CApiResponseFifo res = _api.ReadFifoData(_registerAddress, 1, 0, 0, 1000);

			if (res.Fail)
			{
				throw new ViperException(ErrorCodes.I2CGenericError, string.Format(" Failed to read SWP Register - Status:0x{0:X8} - {1}  ", res.ResponseValue, res.ResponseString));
			}

			return res;
		}

		#endregion Private helper methods

		#region IValidate implementation

		public bool Validate(Collection<DriverValidationError> errors)
		{
			bool result = false;
			// Any bit set outside the mask makes the OR differ from the mask. With mask 0x0F,
			// value 0x12 gives 0x1F and an error, while value 0x05 gives 0x0F and passes. True is
			// returned only when an error was added.
			if ((_parms.Ref.SoftwareWp | _registerMask) != _registerMask)
			{
				errors.Add(new DriverValidationError((int)ErrorCodes.DriverParameterSet, string.Format("Invalid value in Software Write Protection Register - Value:0x{0:X2} - Usable bit Mask:0x{1:X2} ", _parms.Ref.SoftwareWp, _registerMask)));
				result = true;
			}

			return result;
		}
		#endregion IValidate implementation

		#region IDriverTest implementation
		public virtual bool Test(Collection<DriverValidationError> errors)
		{
			return false;
		}
		#endregion IDriverTest implementation

		#region IDeviceRemoteAccess Members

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

		#endregion IDeviceRemoteAccess Members
	}
}
