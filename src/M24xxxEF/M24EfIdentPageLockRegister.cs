/*
 * Manages the lock state of the identification page over I2C, as an optional operation that can
 * modify the device and is driven by the job process held in the M24EfParameters passed in. Run
 * selects the secondary slave address and then takes one of three paths. It locks the page and
 * verifies, or only verifies, or reads the lock state back into Ref.LockIdentPageEnabled, and then
 * selects the primary slave address again. Every lock check goes through DoReadRegister: a
 * write-back that the device refuses counts as locked, and one it accepts counts as unlocked.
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
	/// <summary>   Identification Page Lock Register Setup.   </summary>
	[Serializable]
	public class M24EfIdentPageLockReg : IRun, IOperation
	{
		private IAlgoI2CApi _api;
		private M24EfParameters _parms;

		/// <summary>   Reference cached logger object.  </summary>
		protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

		/// <summary>
		/// Address the lock byte is written to in the program path; DoReadRegister reads and writes
		/// back at address 0 instead.
		/// </summary>
		private uint _registerAddress = 0x6000;

		/// <summary>   The M24EfIdentPageLockReg operation constructor.   </summary>
		public M24EfIdentPageLockReg(IAlgoI2CApi api, M24EfParameters parameter)
		{
			_api = api;
			_parms = parameter;

			Enabled = true;
		}

		#region IOperation implementation

		/// <summary> The optional flag. </summary>
		public bool Optional { get { return true; } }

		/// <summary> The name. </summary>
		public string Name { get { return "Device Register Setup"; } }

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
			byte[] data = new byte[1];

			// The secondary slave address plus the per-device offset stays selected for the whole
			// switch; the last line of Run selects the primary address again.
			_api.DeviceSelectAddress = (byte)(_parms.SecondarySlaveAddress + _parms.SlaveAddressOffset);
			// Config registers can only be accessed in HH:
			_api.SetPin("EX17", false);


			I2CApiResponseFifo res;
			switch (_parms.JobProcess)
			{
				case (int)JobProgVerifyProcess.ProgramAndVerify:
					res = DoReadRegister();
					// The lock is written only when the first probe's write-back was accepted
					// (page not yet locked) and the job asks for a lock; otherwise this branch
					// writes and verifies nothing.
					if (!res.Fail)
					{
						if (_parms.Ref.LockIdentPageEnabled)
						{
							Logger.Info("   DUT{0} - Programming and Verify - Device Register ", _parms.DutId);

							// A single byte with only bit 1 set (0x02) is the value written to the
							// lock register.
							data[0] = 0b0000_0010;

							res = _api.WriteFifoData(_registerAddress, data, (uint)data.Length, _parms.PageProgDelay, 0);
							if (res.Fail)
							{
								throw new ViperException(ErrorCodes.OpenFlexFrameworkNextAvailable, string.Format(" Failed to write CDA Register - Status:0x{0:X8} - {1}  ", res.ResponseValue, res.ResponseString));
							}
							// Probing again after the write makes a lock that did not take effect
							// show up as a verify failure.
							VerifyStatusRegister();
						}
					}

					break;

				case (int)JobProgVerifyProcess.VerifyOnly:
					Logger.Info("   DUT{0} - Verify Only - Device Register ", _parms.DutId);
					VerifyStatusRegister();
					break;

				case (int)JobProgVerifyProcess.ReadLoadBin:
					_api.SetWriteControl(false);
					Logger.Info("   DUT{0} - Read Device Register ", _parms.DutId);
					// IDP is read only in EF
					res = DoReadRegister();
					// A refused write-back is stored as a locked page and an accepted one as
					// unlocked.
					if (res.Fail)
					{
						_parms.Ref.LockIdentPageEnabled = true;
						Logger.Info("IPL is set - Identification Page is Locked");
					}
					else
					{
						_parms.Ref.LockIdentPageEnabled = false;
						Logger.Info("IPL is not set - IP Unlocked");
					}
					break;

				default:
					break;
			}
			_api.DeviceSelectAddress = (byte)(_parms.SlaveAddress + _parms.SlaveAddressOffset);
		}
		#endregion IRun implementation

		#region Private helper methods

		/// <summary>
		/// Expecting a lock, an accepted write-back throws "not locked"; expecting none, a refused
		/// write-back throws "locked". A failed read throws earlier, inside DoReadRegister.
		/// </summary>
		private void VerifyStatusRegister()
		{
			I2CApiResponseFifo res = DoReadRegister();

			if (_parms.Ref.LockIdentPageEnabled)
			{
				if (!res.Fail)
				{
					throw new ViperException(ErrorCodes.DriverVerifyFailure, string.Format("IPL - Verify Error - IP is not locked "));
				}
			}
			else if (res.Fail)
			{
				throw new ViperException(ErrorCodes.DriverVerifyFailure, string.Format("IPL - Verify Error - IP is locked "));
			}
		}

		/// <summary>
		/// Reads one byte from address 0 and throws if that read fails, then writes the same byte
		/// back and issues a start/stop. The response returned is the write's, so res.Fail tells
		/// whether the device accepted the write.
		/// </summary>
		private I2CApiResponseFifo DoReadRegister()
		{
			byte[] data = new byte[1];
			I2CApiResponseFifo res = _api.ReadFifoData(0, 1, 0, 0, 1000);

			if (res.Fail)
			{
				throw new ViperException(ErrorCodes.DriverVerifyFailure, string.Format(" Failed to read IPL Register - Status:0x{0:X8} - {1}  ", res.ResponseValue, res.ResponseString));
			}

			data[0] = res.ResponseData[0];

			res = _api.WriteFifoData(0, data, (uint)data.Length, _parms.PageProgDelay, 0);
			_api.I2CStartStop();

			return res;
		}
		#endregion Private helper methods

		#region IValidate implementation

		public bool Validate(Collection<DriverValidationError> errors)
		{
			bool result = false;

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
