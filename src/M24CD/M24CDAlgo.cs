using System;
using System.Collections.Generic;

using AlgoFoundation;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using AlgoI2C;
using AlgoI2CPhy;

namespace Algo24C.M24CD
{
	/// <summary>   Specific EEPROM device implementation   </summary>
	[Serializable]
	public class M24CDAlgo : BasicI2CAlgo, IDriverOperationQueue
	{
		public override bool DoContinuityTest()
		{
			return false;
		}

		/// <summary>
		/// Same probe as the base driver: a failed 2-byte read after power-up counts as an empty
		/// socket.
		/// </summary>
		public override bool DoEmptySocketTest()
		{
			bool result = false;
			// This must be set before PowerUp.Run, because power-up copies it into
			// AddressIncrementSize.
			Parameters.PageSize = 2;

			//I2C init
			PowerUp.Run();

			//read data unsuccessful -> empty socket
			I2CApiResponseFifo response = I2CApi.ReadFifoData(0, 2, 0, 0, 1000);
			if (response.Fail)
			{
				result = true;
				I2CFpgaDesign.Logger.Info("   DUT{0}  ****   Socket Detected as Empty", DutId);
			}

			//Close i2c interface
			PowerDown.Run();

			// Restores the configured page size in the Parameters instance shared with the region
			// and OTP operations.
			Parameters.PageSize = PageSize;
			return result;
		}

		public M24CDAlgo()
		{
			//DO need USE PartNamesString PROPERTY DAIO RECOGNIZE TO FILLOUT PARTNAMES
			FamilyFlag = DriverFamilyFlag.i2c_eeprom;
			ReleaseStatus = DriverReleaseStatus.Sqa;
			Name = "Standard I2C support"; 
			Keywords = "I2C Algo";

			AlgoTypeVersion = 1; //important
			Version = 0; //if different algoFlavor is used this need to be incremented
			AlgoFlavor = 0; //only applicable if using technology specific functions, e.g. for a Spi Flash
			DeviceId = 0x5219;
			MemorySize = "32kbit";
			Manufacturer = ManufacturerList.Stm;

			DeviceMenuName = "M24C32-DFDW";
			PartNamesString = "M24C32-DFDW";
			DevicePackage = "SO8"; //=> smaller version of the viper socket-package: "SO08"
			AdapterListString = "130105";
			NumUserPages = 128; // 32kbit = 4096 bytes = 128 pages of 32 bytes
			PageSize = 32;
			AddressCount = 2; //EEPROM with more than 256 pages (64kbit) need to use 2 address bytes instead of one
			DevAddressBitsInSlaveAddress = 0;  // field in i2c protocol to address specific device in a bus
			PageProgDelay = 5000;
			PageReadDelay = 0; // 1000 probably slower than needed.
			IoVoltage = I2CVoltage.I2C_VOLTAGE_1; // setting for the device
			ClockSpeed = I2CClock.M24CD_I2C_CLOCK; //value required by device
			InitTimeoutMs = 2000; // TimeoutInMs to wait until device stops sending ACK (pull down the SDA line); set to 2s as this is the maximum time to write one page
			BusyTimeoutMs = 8000; // just in case page program ends up to write many pages
			ChipId = new byte[] { 0xa0 };

			// Calculation and assignment of the driver DriverId (justification in the property definition)
			DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);

			// Driver feature = Memory type + other driver capability
			DriverFeature = "Memory and OTP";
			// The footnote is an optional property: note that this field can be empty
			FootNotes = String.Format("Read and Write access is done by pages. Page size = {0} Bytes.", PageSize);

			PinResourceFilter = new string[6] { "EX3&SKIP", "EX4&SKIP", "EX9&SKIP", "EX10&SKIP", "EX11&SKIP", "EX17&SKIP" };

			BlankState = 0xff;

			// Only ProgramAndVerify and VerifyOnly are handled by ConstructOperationQueue.
			JobProcessEnum = JobProgVerifyProcess.ProgramAndVerify;
			JobBceProcessEnum = JobBceProcess.EnableExcitement;

			// Create version configurable in DriverStudio
			// Default for major and minor version is 1. They are editable, revision is auto-generated
			AlgoVersioning = new AlgoVersioning("i2c_V02");

			// Create Performance configurable
			// Default for time in in seconds and speed in bytes per second are 0.1(s) and 1 (bytes per second). These are editable.
			AlgoPerformance = new AlgoPerformance();
		}

		#region Properties

		/// <summary>   The I2C parameters used by the operations of this Driver  </summary>
		public I2CParameters Parameters { get; set; }
		public byte BlankState { get; set; }

		/// <summary>
		/// Unlike the base driver, the page size here can be edited.
		/// </summary>
		[Configurable("Programming Page Size", ConfigurationAccess.ReadWrite | ConfigurationAccess.Design, "Number of Bytes that can be programmed in a page programming operation.")]
		public long PageSize { get; set; }
		#endregion Properties

		#region Memory Regions

		/// <summary>   Eeprom memory region   </summary>
		[MemoryRegion("EEPROM")]

		public MemoryRegionV4 Eeprom { get; set; }

		[MemoryRegion("OTP")]
		public M24COtpMemoryRegion Otp { get; set; }

		#endregion Memory Regions

		#region IDriverInfo implementation

		/// <summary>   Initialize this instance for the scripting interface   </summary>
		public override void Init()
		{
			AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);

			PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

			Parameters = new I2CParameters()
			{
				SizeInPages = NumUserPages,
				PageSize = PageSize,
				PageProgDelay = PageProgDelay,
				PageReadDelay = PageReadDelay,
				ClockSpeed = ClockSpeed,
				InitTimeoutMs = InitTimeoutMs,
				BusyTimeoutMs = BusyTimeoutMs,
				IoVoltage = IoVoltage,
				ChipId = ChipId,
				NumUserPages = NumUserPages,
				DutId = DutId,
				AddressCount = AddressCount,
				SlaveAddress = ChipId[0],
				SecondarySlaveAddress = 0xb0,
				DevAddressBitsInSlaveAddress = DevAddressBitsInSlaveAddress,
				JobProcess = Convert.ToInt32(JobProcessEnum)
			};

			// Create the MemoryRegions available in this Driver
			IDictionary<String, String> DictEeprom = new Dictionary<String, String>();
			DictEeprom.Add("MaxSubRangeSize", "32768");

			Eeprom = new MemoryRegionV4("User Data Area", NumUserPages, PageSize, 0, BlankState, PageSize, false, 0, DictEeprom);
 			MemoryRegions.Add(Eeprom);

			IDictionary<String, String> DictOtp = new Dictionary<String, String>();

			// The OTP region is a single page of PageSize bytes and shares Parameters with the
			// EEPROM operations.
			Otp = new M24COtpMemoryRegion("OTP", 1, PageSize, 0, BlankState, PageSize, false, 0, DictOtp);
			MemoryRegions.Add(Otp);

			PowerUp = new I2C24CPowerUpOperation(I2CApi, Parameters);
			PowerDown = new I2C24CPowerDownOperation(I2CApi, Parameters);

			Eeprom.Operations.Add(new I2C24CWriteOperation(I2CApi, Parameters));
			Eeprom.Operations.Add(new I2C24CReadOperation(I2CApi, Parameters));
			Eeprom.Operations.Add(new I2C24CVerifyOperation(I2CApi, Parameters));

			Otp.Operations.Add(new M24COtpWriteOperation(I2CApi, Parameters));
			Otp.Operations.Add(new M24COtpReadOperation(I2CApi, Parameters));
			Otp.Operations.Add(new M24COtpVerifyOperation(I2CApi, Parameters));

			// ConstructOperationQueue reads PostRegionOperations[0] by index, so the lock must
			// stay the first post-region operation.
			PostRegionOperations.Add(new M24CDLockOtp(I2CApi, Parameters));
		}
		#endregion

		#region IValidate implementation

		/// <summary>   Validates this instance   </summary>
		/// <param name="errors">   <c>Collection</c> where all validation errors are stored   </param>
		public override bool Validate(ref System.Collections.ObjectModel.Collection<DriverValidationError> errors)
		{
			return false;
		}
		#endregion IValidate implementation

		#region IDeviceRemoteAccess Members

		/// <summary>   Put data to this algo.   </summary>
		/// <param name="cmd">   The parameter used by the command.   </param>
		public override string Put(string cmd)
		{
			I2CFpgaDesign.Logger.Info("Dut {0}: AlgoEmmc --> Put(string cmd) is called with: '{1}'", DutId, cmd);
			string result = "unknown command";

			if (cmd == "algo_read" || cmd == "algo_lfm")
			{
				result = "ok";
			}
			return result;
		}
		#endregion IDeviceRemoteAccess Members

		#region IDriverCommand Members

		/// <summary>   Parse a driver specific command and return the String result.   </summary>
		/// <returns>   The device information.   </returns>
		public override string CollectDeviceInfo()
		{
			string msg = " I2C Device Date - Test String. ";
			I2CFpgaDesign.Logger.Info(msg);
			return Newtonsoft.Json.JsonConvert.SerializeObject(new  {alData = 1 , msg =  msg });
		}

		#endregion IDriverCommand Members

		#region IDriverOperationQueue implementation

		/// <summary>   Construct a queue of DriverOperations.   </summary>
		/// <param name="type">           Flow type (Programming or Reading)   </param>
		/// <param name="enabledRegions">   Array containing indexes of memory regions to process   </param>
		/// <returns>   The driver operation queue   </returns>
		public Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
		{
			Queue<DriverOperation> queue = new Queue<DriverOperation>();
			if (type == ExecutionFlowType.Programming)
			{
				// The current job process is written into the shared Parameters before the queue
				// is built, so operations see the flow that is running.
				Parameters.JobProcess = Convert.ToInt32(JobProcessEnum);
				// Programming with no enabled regions returns an empty queue, whereas Reading
				// throws.
				if (enabledRegions != null && enabledRegions.Length > 0)
				{
					switch (Parameters.JobProcess)
					{
						case (int)JobProgVerifyProcess.ProgramAndVerify:
							queue.Enqueue(new DriverOperation(DriverOperationType.MemoryProgram, null, enabledRegions));
							queue.Enqueue(new DriverOperation(DriverOperationType.MemoryVerify, null, enabledRegions));
							// The lock is queued only after program and verify, and only while it
							// is enabled. VerifyOnly never locks.
							if (PostRegionOperations[0].Enabled == true)
							{
								queue.Enqueue(new DriverOperation(DriverOperationType.Other, PostRegionOperations[0], null));
							}
							break;

						case (int)JobProgVerifyProcess.VerifyOnly:
							queue.Enqueue(new DriverOperation(DriverOperationType.MemoryVerify, null, enabledRegions));
							break;
					}
				}
			}
			else if (type == ExecutionFlowType.Reading)
			{
				// Reading always uses ReadLoadBin, whatever JobProcessEnum holds.
				Parameters.JobProcess = Convert.ToInt32(JobProgVerifyProcess.ReadLoadBin);
				if (enabledRegions != null && enabledRegions.Length > 0)
				{
					//for loading data
					queue.Enqueue(new DriverOperation(DriverOperationType.MemoryRead, null, enabledRegions));
				}
				else
				{
					throw new ViperExceptions.ViperException(ErrorCodes.DriverOperationError, "ConstructOperationQueue has been called without a region enabled.");
				}
			}
			return queue;
		}
		#endregion IDriverOperationQueue implementation
	}
} // of namespace
