using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;


using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverBase.Driver;
using Newtonsoft.Json;

namespace Algo24C.M24xxxEF
{
    using AlgoI2C;
    using AlgoI2CPhy;
    using AlgoFoundation;
    using ViperExceptions;
    /// <summary>
    /// Algorithm for the M24M02E-F parts. It covers a 1024-page EEPROM region, a one-page
    /// identification page, a pre-region register check, and optional post-region register writes.
    /// </summary>
    [Serializable]
    public class AlgoM24xxxEF : BasicI2CAlgo, IDriverOperationQueue
    {

        /// <summary>
        /// No continuity test is done; this always returns false.
        /// </summary>
        public override bool DoContinuityTest()
        {
            return false;
        }

        /// <summary>
        /// Probes each possible slave address offset and returns true only when no offset answers.
        /// The first offset that answers is stored for all later addressing.
        /// </summary>
        public override bool DoEmptySocketTest()
        {
            // First find/scan for potentially multiple 
            bool socketEmpty = false;
            // PageSize is put back only on the normal return path below.
            Parameters.PageSize = 2; // ensure that the test layer per_16HardReset flag does not kick in

            //XXXXXXXXXXXXX Fast find - start
            PowerUp.Run();
            // The step depends on how many address bits are configurable. With 1 bit the step is
            // 8, so offsets 0x00 and 0x08 are tried. With 2 bits it is 4 (0x00–0x0C). Otherwise it
            // is 2, giving eight offsets 0x00–0x0E.
            byte increment = 2;
            if (NumberOfCxBits == 1) increment = 8;
            else if (NumberOfCxBits == 2) increment = 4;
            byte slaveoffset = 0;
            var response = new I2CApiResponseFifo { Fail = true };
            // The loop ends once the offset passes 0x0E, e.g. 0, 8, then 16 stops it.
            while (slaveoffset <= 0x0E)
            {
                I2CApi.DeviceSelectAddress = (byte)(Parameters.SlaveAddress + slaveoffset);
                // A one-byte read at address 0; any acknowledged read counts as a device present
                // at this select.
                response = I2CApi.ReadFifoData(0, 1, 0, 0, 10);
                if (!response.Fail)
                {
                    // Both SlaveAddress and SecondarySlaveAddress are later combined with this
                    // offset, so it must be found before any region or register operation runs.
                    Parameters.SlaveAddressOffset = slaveoffset;
                    break;
                }
                slaveoffset = (byte)(slaveoffset + increment);

            }
            // Holds the result of the last probe; it has failed only if every offset failed.
            if (response.Fail)
            {
                socketEmpty = true;
                I2CFpgaDesign.Logger.Info("   DUT{0}  ****   Socket Detected as Empty", DutId);
            }
            // Power is dropped whether or not a device answered.
            PowerDown.Run();
            //XXXXXXXXXXXXX Fast find - end

            Parameters.PageSize = PageSize;
            return socketEmpty;
        }

        /// <summary>
        /// Values set here are copied into Parameters by Init. Changes made after Init are not seen
        /// by operations that read Parameters.
        /// </summary>
        public AlgoM24xxxEF()
        {
            // Indentification
            FamilyFlag = DriverFamilyFlag.OtpNvm; // REQUIRED - DO NOT CHANGE - Mark this algo as version TWO
            ReleaseStatus = DriverReleaseStatus.Production;  // REQUIRED - The current stage in the release process
            Name = "M24xxxE-F support";                       // REQUIRED - Name is used to create your Algo dropdown list, so keep it unique.
            Keywords = "I2C Algo";                            // REQUIRED
            AlgoTypeVersion = 1;                            // REQUIRED - The Algo identifier contains an 8 bit field for this version
            Version = 0;                                      // REQUIRED - The Algo identifier contains an 8 bit field for this version
            AlgoFlavor = 0;                                   // REQUIRED - The Algo identifier has an 8 bit field for this option. Used if there are several 'flavours' or alternate versions of an algo for the same part
            Manufacturer = ManufacturerList.Stm;  // WARNING - The Algo identifier contains an 16 bit field for this code, be careful if you assign a number you don't get a possible clash with an existing one.
            DeviceId = 0x101E5;                        // REQUIRED - Part number: Used by ATE for algo part number validation, the decimal value for this 24 bit number gets written to the device manufacturer ID register.
            MemorySize = "2 Mbit";                              // REQUIRED - Memory size

            // Installation
            DeviceMenuName = "M24M02E-FMC6P";
            PartNamesString = "M24M02E-FMC6P,M24M02E-FMC6G,M24M02E-FMC6TP,M24M02E-FMC6TG";
            DevicePackage = "UFDFPN8";
            AdapterListString = "120115" ;  // REQUIRED - string specifying socket adapters. These numbers represent adapters that may be placed on a TestSocket.


            // Size
            NumUserPages = 1024; //  REQUIRED - (i.e. Pages) - What the algorithm offers the user to use... is equal to or less than what the device capacity really is. The reason for reserve space is that we may extend an image from however many bytes the user has provided to full pages. 
            // This really relates to the size of the byte buffer we choose to hold data for programming - i.e. 64 bytes for the LT61, 2048 for some NOR devices...
            PageSize = 256;
            AddressCount = 2; // Address may send a command-word after the real user data... 0, 1, or 2 bytes
            // The following properties are used to detect the Primary slave address and to handle multiple M24xxxE-F sharing the same smart card
            DevAddressBitsInSlaveAddress = 2;
            // Number of CDA Bits: '1'
            NumberOfCxBits = 1;
            // Index 1 is compared as the CDA register and index 2 as the SWP register by the check
            // and post-region operations. The defaults below copy from RegisterBytes.
            RegisterBytes = new byte[3] { 0xB1, 0x00, 0x00 };
            RegisterMaskValues = new byte[3] { 0x00, 0x09, 0x0F };
            PageProgDelay = 4000;
            PageReadDelay = 0;

            // Electrical: Calculated values: Timeout ms = Number of Pages * Delay(us) / 1000
            IoVoltage = I2CVoltage.Twop5V;
            ClockSpeed = I2CClock.ClockPlus;

            // Initial Presence Check or Discovery
            InitTimeoutMs = 2000;
            BusyTimeoutMs = 8000 * 1;  // 8 seconds based on the sum of the erase times(6sec max for 4Kb cell size).
            // ChipId[0] becomes the primary SlaveAddress in Init. Operations restore the select to
            // it after using the secondary address.
            ChipId = new byte[1] { 0xA0 };

            // Driver Identification
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);
            DriverFeature = "Memory and OTP";

            FootNotes = string.Format("Register definition: " +
                                      "\r\nDevice Type Identifier (DTI):\r\n" +
                                      "  Bit   Name                               Settings:    \r\n" +
                                      "  7-4   DTI3-DTI0                          1011: (Default from factory)\r\n" +
                                      "  3-1   Reserved\r\n" +
                                      "   0    DTIL: Device type Identifier Lock  1: Locked(Default from factory)\r\n" +
                                      "\r\nConfiguration Device Address (CDA):\r\n" +
                                      "  Bit   Name                               Settings:    \r\n" +
                                      "  7-4   Reserved\r\n" +
                                      "   3    C2 - Configurable device address   0: Slave address A0h fixed (Default from factory)\r\n" +
                                      "  2-1   Reserved\r\n" +
                                      "   0    DAL: Device Address Lock           0: Unlocked (Default), 1: Locked(OTP)\r\n" +
                                      "\r\nSoftware Write Protection (SWP):\r\n" +
                                      "  Bit   Name                               Settings:    \r\n" +
                                      "  7-4   Reserved\r\n" +
                                      "   3    WPA                                0: No Write Protection (Default), 1: WP is active\r\n" +
                                      "  2-1   BP1-BP0: Block Protection          00: Upper Quarter is write protected\r\n" +
                                      "                                           01: Upper half is write protected\r\n" +
                                      "                                           10: Upper three quarter is write protected\r\n" +
                                      "                                           11: Whole memory is write protected\r\n" +
                                      "   0    WPL: Write Protection Lock         0: Unlocked (Default), 1: Locked(OTP)\r\n" +
                                      "\r\nIdentification Page Lock Enable            0:Unlocked (Default), 2: Locked(OTP)\r\n" +
                                      "\r\nNote: A Programming operation will remove the Block Protection if previously set.\r\n\r\n");
            // Appended separately so the text carries the page size set above, 256 bytes.
            FootNotes += string.Format("Read and Write access is done by pages. Page size = {0} Bytes.", PageSize);

            PinResourceFilter = new string[] {
			    "EX3&SKIP",
				"EX4&SKIP",
				"EX9&SKIP",
				"EX10&SKIP",
				"EX11&SKIP",
				"EX17&SKIP"
			};
            // Used as the blank value for both memory regions.
            BlankState = 0xFF;

            JobProcessEnum = JobProgVerifyProcess.Program;
            JobBceProcessEnum = JobBceProcess.None;

            AlgoVersioning = new AlgoVersioning("i2c_V03");
            AlgoPerformance = new AlgoPerformance();


            // Must follow the RegisterBytes assignment, which these read.
            DeviceType = RegisterBytes[0];
            ConfigDevice = RegisterBytes[1];
            SoftwareWp = RegisterBytes[2];
            LockIdentPageEnabled = false;
        }

        public M24EfParameters Parameters { get; set; }

        public byte BlankState { get; set; }

        // Configurable Settings: The addition of a series of attributes before a class field member is done
        // Make it become a configurable setting that automatically appears in the ATE GUI.

        [Configurable("Programming Page Size", ConfigurationAccess.DevOrSuper, "Number of Bytes that can be programmed in a page programming operation.")]
        public long PageSize { get; set; }

        // Multiple Memory Region access: Most break programming up into 2 jobs. But 
        // if we decided to make this algo into 4 jobs: 2 regions each with a program algo (and optional verify), then a TC or Bootcode, you'd get
        // a huge GUI using memory regions. 
        [MemoryRegion("EEPROM")]
        public MemoryRegionV4 Eeprom { get; set; }

        [MemoryRegion("Identification Page")]
        public MemoryRegionV4 IdentPage { get; set; }

        [Configurable("Device Type Identifier - DTI (Bit: 7-0) read-only", ConfigurationAccess.SuperOnlyReadOnly, "See Notes for more info... ", ConfigurationPresentation.Hex)]
        public byte DeviceType { get; set; }

        [Configurable("Configuration Register Access:", ConfigurationAccess.SuperOnly)]
        public bool ConfigRegAccessEnabled { get; set; }

        [Configurable("Configurable Device Address - CDA (Bit: 7-0)", ConfigurationAccess.SuperOnly, "See Notes for more info... ", ConfigurationPresentation.Hex)]
        [DependentConfigurable("Configuration Register Access:", Condition.IsTrue, true)]
        public byte ConfigDevice { get; set; }

        [Configurable("Software Write Protection Register Access:", ConfigurationAccess.SuperOnly)]
        public bool SwpRegAccessEnabled { get; set; }

        [Configurable("Software Write Protection - SWP (Bit: 7-0)", ConfigurationAccess.SuperOnly, "See Notes for more info... ", ConfigurationPresentation.Hex)]
        [DependentConfigurable("Software Write Protection Register Access:", Condition.IsTrue, true)]
        public byte SoftwareWp { get; set; }

        [Configurable("Identification Page Lock Enable:", ConfigurationAccess.SuperOnly)]
        public bool LockIdentPageEnabled { get; set; }

        public byte NumberOfCxBits { get; set; }

        /// <summary>
        /// Parameters must exist before any operation is built, since every operation keeps the
        /// same instance. The order of the Add calls sets the indices ConstructOperationQueue
        /// relies on.
        /// </summary>
        public override void Init()
        {
            //
            // Note: Two Discovery algorithms: 1a) Continuity/PowerUp + InitRead
            // and 2a) Continuity + Powerdown all rails. 
            // Then Init is called: 1) All variables are set.
            // 

            // configure as production parameters
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);


            // Create a parameter structure and fill it with useful numbers
            Parameters = new M24EfParameters(this)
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
                SecondarySlaveAddress = 0xB0,
                ConfigurableAddressOffset = 0,
                DevAddressBitsInSlaveAddress = DevAddressBitsInSlaveAddress,
                JobProcess = Convert.ToInt32(JobProcessEnum),
            };

            // Create Memory Regions and add to the device - Changes the GUI to display discrete programming jobs
            IDictionary<string, string> eepromExtraProps = new Dictionary<string, string>();
            // 131072 bytes is 512 pages of 256 bytes. The 1024-page EEPROM (262144 bytes) is
            // therefore handled as two subranges.
            eepromExtraProps.Add("MaxSubRangeSize", "131072"); // 128Kbytes
            Eeprom = new MemoryRegionV4(
                "EEPROM",
                NumUserPages,               // size in pages
                PageSize,                   // Physical Page Size
                0,                          // Number of pages written
                BlankState,                 // Blank State
                PageSize,                   // how much is programmed at a time discretely
                false,                      // is sequence capable?
                0,                          // Size of Other Page in bytes - 1 page
                eepromExtraProps);
            MemoryRegions.Add(Eeprom);

            IDictionary<string, string> identPageExtraProps = new Dictionary<string, string>();
            // The identification page is a separate region of exactly one PageSize page.
            IdentPage = new MemoryRegionV4(
                "Identification Page",
                1,                          // size in pages
                PageSize,                   // Physical Page Size
                0,                          // Number of pages written
                BlankState,                 // Blank State
                PageSize,                   // how much is programmed at a time discretely
                false,                      // is sequence capable?
                0,                          // Size of Other Page in bytes - 1 page
                identPageExtraProps);
            MemoryRegions.Add(IdentPage);

            // PowerUp and PowerDown operations are called internally - slave address used for accessing device is set internally
            PowerUp = new I2C24CPowerUpOperation(I2CApi, Parameters);
            PowerDown = new I2C24CPowerDownOperation(I2CApi, Parameters);
            // Pre-Region and Post Region optional commands
            PreRegionOperations.Add(new I2C24CIdentifySlaveAddress(I2CApi, Parameters, NumberOfCxBits));
            PreRegionOperations.Add(new M24EfCheckClearRegister(I2CApi, Parameters, RegisterMaskValues));

            // Eeprom Regions
            Eeprom.Operations.Add(new I2C24CWriteOperation(I2CApi, Parameters));
            Eeprom.Operations.Add(new I2C24CReadOperation(I2CApi, Parameters));
            Eeprom.Operations.Add(new I2C24CVerifyOperation(I2CApi, Parameters));

            // Identification Page
            IdentPage.Operations.Add(new M24COtpWriteOperation(I2CApi, Parameters));
            IdentPage.Operations.Add(new M24COtpReadOperation(I2CApi, Parameters));
            IdentPage.Operations.Add(new M24COtpVerifyOperation(I2CApi, Parameters));


            // Index 0 is CDA, 1 is SWP and 2 is the identification page lock.
            // ConstructOperationQueue picks them by these positions.
            PostRegionOperations.Add(new M24EfConfigReg(I2CApi, Parameters, RegisterMaskValues[1]));
            PostRegionOperations.Add(new M24EfSwWriteProtectReg(I2CApi, Parameters, RegisterMaskValues[2]));
            PostRegionOperations.Add(new M24EfIdentPageLockReg(I2CApi, Parameters));          // New Secure Agreement model with direct device programming of identification page

        }


        /// <summary>
        /// Ensure that the Algo's state machine is logically implemented.
        /// </summary>
        /// <param name="errors"></param>
        /// <returns></returns>
        public override bool Validate(ref Collection<DriverValidationError> errors)
        {
            // Checks the pre- and post-region operation lists through the base class.
            return base.ValidateOperations(ref errors,
                                     PreRegionOperations, PreRegionOperationsSet2,
                                     PostRegionOperations, PostRegionOperationsSet2);
        }




        /// <summary>
        /// Only "algo_read" and "algo_lfm" are recognised, and both just return "ok"; any other
        /// command returns "unknown command". No device action is taken.
        /// </summary>
        public override string Put(string cmd)
        {
            I2CFpgaDesign.Logger.Info("Dut {0}: AlgoEmmc --> Put(string cmd) is called with: '{1}'", DutId, cmd);
            string retStr = "unknown command";
            if (cmd == "algo_read" || cmd == "algo_lfm")
            {
                retStr = "ok";
            }

            return retStr;
        }

        public override string CollectDeviceInfo()
        {
            string retStr = " I2C Device Date - Test String. ";
            I2CFpgaDesign.Logger.Info(retStr);
            // Serialises to {"d1":1,"d2":"..."}.
            return JsonConvert.SerializeObject(new { d1 = 1, d2 = retStr });
        }






        /// <summary>
        /// Pass a list of enabled memory regions into this function, and it will
        /// return a queue containing full fledged copies of the operation objects.
        /// each thread that runs parallel should have its own copy of an operation.
        /// to avoid that newly spawned threads and operations overwrite variable / status
        /// values and step on the existing operations.
        /// </summary>
        /// <param name="enabledRegions">the list of enabled regions, or optional steps to 
        /// place into a queue</param>
        /// <returns></returns>
        public Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            // The queue order is the execution order. The slave address is identified first, then
            // the register check, then region work, then the post-region register operations.
            Queue<DriverOperation> tempQueue = new Queue<DriverOperation>();

            int jobProcess = Convert.ToInt32(JobProcessEnum);

            // Perform Start-Up Sequence: Power up, Continuity
            tempQueue.Enqueue(new DriverOperation(DriverOperationType.Run, PreRegionOperations[0]));

            if (type == ExecutionFlowType.Program)
            {
                // M24EfConfigReg.Run switches on this value, so it must be set before the queue
                // runs.
                Parameters.JobProcess = jobProcess;

                // Check register values before programming

                if (jobProcess == (int)JobProgVerifyProcess.Program)
                {
                    // The register check comes before any data is written, so a locked-register
                    // conflict fails the job before programming.
                    tempQueue.Enqueue(new DriverOperation(DriverOperationType.Run, PreRegionOperations[1]));
                }

                // Program Memory Regions
                if (!(enabledRegions == null || enabledRegions.Length == 0))
                {
                    // In the Program flow a null or empty region list queues no region work and
                    // throws nothing. The BCE flow below throws instead.
                    switch (jobProcess)
                    {
                        case (int)JobProgVerifyProcess.Program: // Program flow
                            // Every program pass is followed by a verify pass over the same
                            // regions.
                            tempQueue.Enqueue(new DriverOperation(DriverOperationType.ProgramParallel, null, enabledRegions));
                            tempQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                            break;
                        case (int)JobProgVerifyProcess.Verify:  // Verify Flow only
                            tempQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                            break;
                        default: // All others skip
                            break;
                    }
                }
            }
            else if (type == ExecutionFlowType.BceProgram)
            {
                // Init makes M24EfConfigReg read the registers back instead of writing them.
                Parameters.JobProcess = (int)JobBceProcess.Init;
                if (!(enabledRegions == null || enabledRegions.Length == 0))
                {
                    tempQueue.Enqueue(new DriverOperation(DriverOperationType.InitializeDevice, null, enabledRegions)); // Will enter word interspersed operation
                }
                else
                {
                    throw new ViperException(ErrorCodes.VendorAlgoError, "ConstructOperationQueue has been called without a region enabled.");
                }
            }

            // Run post-region Operations - only optional ones are placed in the queue.  

            if (ConfigRegAccessEnabled || type == ExecutionFlowType.BceProgram)
                tempQueue.Enqueue(new DriverOperation(DriverOperationType.Run, PostRegionOperations[0]));
            // The BCE flow queues all three post-region operations whatever the access flags are.
            // The Program flow queues only those the user enabled.
            if (SwpRegAccessEnabled || type == ExecutionFlowType.BceProgram)
                tempQueue.Enqueue(new DriverOperation(DriverOperationType.Run, PostRegionOperations[1]));
            if (LockIdentPageEnabled || type == ExecutionFlowType.BceProgram)        // New Secure Agreement model with direct device programming of identification page
                tempQueue.Enqueue(new DriverOperation(DriverOperationType.Run, PostRegionOperations[2]));

            return tempQueue;
        }

    }


    /// <summary>
    /// Runs before programming. It rejects requested CDA or SWP values that a locked register
    /// cannot take, clears block-protect bits when SWP is unlocked, and probes the identification
    /// page lock.
    /// </summary>
    [Serializable]
    public class M24EfCheckClearRegister : IRun, IOperation
    {
        private IAlgoI2CApi _api;
        private M24EfParameters _parms;
        private byte[] _registerMask;
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        public bool Optional { get { return true; } }
        public string Name { get { return "Configuration Register Setup"; } }
        public bool ModifiesDevice { get { return true; } }
        public bool RunSerial { get { return false; } }
        public bool Enabled { get; set; }

        public M24EfCheckClearRegister(IAlgoI2CApi api, M24EfParameters parameter, byte[] maskValue)
        {
            _api = api;
            _parms = parameter;
            Enabled = true;
            _registerMask = maskValue;
        }

        public void Run()
        {
            byte[] dataBuf = new byte[1] { 0x00 };
            // The registers are reached through the secondary select. The primary select is set
            // back only at the end of Run.
            _api.DeviceSelectAddress = (byte)(_parms.SecondarySlaveAddress + _parms.SlaveAddressOffset);

            // Check the Device type Configuration settings
            if (_parms.Ref.ConfigRegAccessEnabled)
            {
                I2CApiResponseFifo ret = _api.ReadFifoData(0xC000, 1, 0, 0, 1000);
                // When CDA is locked, the check fails only if the masked requested bits differ
                // from the masked current bits; an equal request passes.
                if (ret.Fail) throw new ViperException(ErrorCodes.DataReadError, string.Format(" Failed to read CDA Register - Status:0x{0:X8} - {1}  ", ret.ResponseValue, ret.ResponseString));

                // Check bit 0 of the device configuration: Device must be unlocked in order to change the values.
                if (((ret.ResponseData[0] & 0x01) == 0x01) && ((ret.ResponseData[0] & _registerMask[1])) != (_parms.Ref.ConfigDevice & _registerMask[1]))
                    throw new ViperException(ErrorCodes.DataCompareError, string.Format("CDA Register is locked - Cannot program requested value - Current:0x{0:X2} - Requested:0x{1:X2} ", ret.ResponseData[0], _parms.Ref.ConfigDevice));
            }

            // Check if SWP Register Enable Bit or WPA is set and set value if needed
            I2CApiResponseFifo response = _api.ReadFifoData(0xA000, 1, 0, 0, 1000);
            // SWP is read even when SWP access is disabled, because its block-protect bits are
            // cleared below.
            if (response.Fail) throw new ViperException(ErrorCodes.DataReadError, string.Format(" Failed to read SWD Register - Status:0x{0:X8} - {1}  ", response.ResponseValue, response.ResponseString));

            // Check bit 0 of the software write Protection: Device must be unlocked in order to change the values.
            if ((response.ResponseData[0] & 0x01) == 0x01)
            {
                // Test if the Bits are already set correctly
                if ((response.ResponseData[0] & _registerMask[2]) != (_parms.Ref.SoftwareWp & _registerMask[2]) && _parms.Ref.SwpRegAccessEnabled)
                    throw new ViperException(ErrorCodes.DataCompareError, string.Format("SWP Register is locked - Cannot program requested value - Current:0x{0:X2} - Requested:0x{1:X2} ", response.ResponseData[0], _parms.Ref.SoftwareWp));

                // Reached when SWP is locked and either the masked bits already match or SWP
                // access is off; the check only logs.
                Logger.Info("SWP register is locked - unable to remove BP - write operation might fail in writing EEPROM if protected areas is accessed.");
            }
            else if ((response.ResponseData[0] & _registerMask[2])!=0)
            {
                // Disable Write Protect of the Algo - NOTE: This deviates from other algos that are locking the write protect
                // pin for the active programming cycle to allow flexibility in the selection of protection bit settings.
                _api.SetWriteControl(false);
                Logger.Info("SWP register - remove BP bits for programming");
                dataBuf[0] = 0x00;
                // Writing zero clears the whole register. With mask 0x0F, a current value of 0x04
                // leads here and becomes 0x00. Write control is left false after this write.
                response = _api.WriteFifoData(0xA000, dataBuf, 1, _parms.PageProgDelay, 0);
                if (response.Fail) throw new ViperException(ErrorCodes.ErasePageError, string.Format(" Failed to write SWP Register - Status:0x{0:X8} - {1}  ", response.ResponseValue, response.ResponseString));
            }

            // New Secure Agreement model - With the IPL bit removed from the identification page(page3) 
            // providing the ability to program the identification page in the normal programming process,
            // the IPL register will only need to be perform the unlock function when enabled in 
            // the advance dialog.
            if (_parms.Ref.LockIdentPageEnabled)
            {
                // Write control is held false only for the probe and set back right after it.
                _api.SetWriteControl(false);
                // New Secure Agreement model - This call works even if the IPL Bit is not locked
                response = DoReadRegister();

                // Read failures already threw inside DoReadRegister; a failure here comes from the
                // write-back and is only logged.
                if (response.Fail)
                {
                    Logger.Info("IPL is set - write operation to IP might fail.");
                }
                else
                {
                    Logger.Info("Check IPL: - Unlocked");
                }
               _api.SetWriteControl(true);
            }

            // Return to the primary address for the region operations that follow.
            _api.DeviceSelectAddress = (byte)(_parms.SlaveAddress + _parms.SlaveAddressOffset);
        }

        /// <summary>
        /// Reads the byte at 0x0000 and writes the same byte back, so a successful write changes no
        /// data. A failed write is logged by the caller as a locked page.
        /// </summary>
        private I2CApiResponseFifo DoReadRegister()
        {
            I2CApiResponseFifo response;
            byte[] dataBuf = new byte[1] { 0x00 };

            response = _api.ReadFifoData(0x0000, 1, 0, 0, 1000);
            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.DataCompareError,
                                         string.Format(" Failed to read IPL Register - Status:0x{0:X8} - {1}  ",
                                                       response.ResponseValue, response.ResponseString));
            }
            dataBuf[0] = response.ResponseData[0];
            response = _api.WriteFifoData(0x0000, dataBuf, 1, _parms.PageProgDelay, 0);
            _api.I2CStartStop(); // This is the ACK required for programming to occur...No Ack, No programming!
            return response;
        }


        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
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

    }


    /// <summary>
    /// A post-region CDA operation. Its action depends on Parameters.JobProcess: in Program it
    /// writes and verifies, in Verify it only verifies, and in BCE Init it reads the value back
    /// into the settings.
    /// </summary>
    [Serializable]
    public class M24EfConfigReg : IRun, IOperation
    {
        private IAlgoI2CApi _api;
        private M24EfParameters _parms;
        private byte _registerMask;
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private byte _cBitMask;

        public bool Optional { get { return true; } }
        public string Name { get { return "Configuration Register Setup"; } }
        public bool ModifiesDevice { get { return true; } }
        public bool RunSerial { get { return false; } }
        public bool Enabled { get; set; }
        private uint _registerAddress = 0xC000;

        /// <summary>
        /// cBitMask picks the ConfigDevice bits that become the new address offset. For example,
        /// 0x09 &amp; 0x08 gives 0x08, so the select becomes 0xB8 and the primary address 0xA8.
        /// </summary>
        public M24EfConfigReg(IAlgoI2CApi api, M24EfParameters parameter, byte maskValue, byte cBitMask=0x08)
        {
            _api = api;
            _parms = parameter;
            Enabled = true;
            _registerMask = maskValue;
            this._cBitMask = cBitMask;

        }

        public void Run()
        {
            byte[] dataBuf = new byte[1] { 0x00 };
            _api.DeviceSelectAddress = (byte)(_parms.SecondarySlaveAddress + _parms.SlaveAddressOffset);
            // These cases mix two enums, so their int values must stay distinct (duplicate case
            // labels do not compile). Any other value does nothing except restore the select.
            switch (_parms.JobProcess)
            {
                case (int)JobProgVerifyProcess.Program:
                    // Check device type configuration
                    I2CApiResponseFifo response = DoReadRegister();
                    // Only masked bits are compared, so a register that already holds the
                    // requested value is not rewritten.
                    if((response.ResponseData[0] & _registerMask) != (_parms.Ref.ConfigDevice & _registerMask))
                    {

                        // Make sure that CDA is being set in pins that are 'on' to avoid a false detection...
                        _api.SetPin("EX17", false);

                        // Write register
                        dataBuf[0] = _parms.Ref.ConfigDevice;
                        response = _api.WriteFifoData(_registerAddress, dataBuf, 1, _parms.PageProgDelay, 0); 
                        if (response.Fail) throw new ViperException(ErrorCodes.ErasePageError, string.Format(" Failed to write CDA Register - Status:0x{0:X8} - {1}  ", response.ResponseValue, response.ResponseString));
                        // After the write the device answers at the new address. Both the
                        // secondary select here and the primary select below must use the updated
                        // offset.
                        _parms.SlaveAddressOffset = (byte)(_parms.Ref.ConfigDevice & this._cBitMask);
                        _api.DeviceSelectAddress = (byte)(_parms.SecondarySlaveAddress + _parms.SlaveAddressOffset);
                    }
                    // The register is read back and compared under the same mask after any write.
                    VerifyStatusRegister(); 
                    break;
                case (int)JobProgVerifyProcess.Verify:
                    VerifyStatusRegister();
                    break;
                case (int)JobBceProcess.Init:
                    ReadRegister(); // different for BCE operation
                    break;
            }
            _api.DeviceSelectAddress = (byte)(_parms.SlaveAddress + _parms.SlaveAddressOffset);
        }


        private void VerifyStatusRegister()
        {
            I2CApiResponseFifo response = DoReadRegister();
            if ((response.ResponseData[0] & _registerMask) != (_parms.Ref.ConfigDevice & _registerMask))
                throw new ViperException(ErrorCodes.DataCompareError, string.Format("CDA - Verify Error - Expected:0x{0:X2} - Actual:0x{1:X2} ", _parms.Ref.ConfigDevice, response.ResponseData[0]));
        }

        private void ReadRegister()
        {
    
            // Read Device Configuration for Device Type Identifier Register DTI
            I2CApiResponseFifo response = _api.ReadFifoData(0xE000, 1, 0, 0, 1000);
            if (response.Fail) throw new ViperException(ErrorCodes.DataReadError, string.Format(" Failed to read DTI Register - Status:0x{0:X8} - {1}  ", response.ResponseValue, response.ResponseString));
            Logger.Info("Read - DTI: 0x{0:X2}", response.ResponseData[0]);

            response = DoReadRegister();

            Logger.Info("Read - CDA: 0x{0:X2}", response.ResponseData[0]);

            // Stores the chip value into the setting, replacing whatever was configured.
            _parms.Ref.ConfigDevice = response.ResponseData[0];
        }            
        

        private I2CApiResponseFifo DoReadRegister()
        {
            I2CApiResponseFifo response = _api.ReadFifoData(_registerAddress, 1, 0, 0, 1000);
            if (response.Fail) throw new ViperException(ErrorCodes.DataReadError, string.Format(" Failed to read CDA Register - Status:0x{0:X8} - {1}  ", response.ResponseValue, response.ResponseString));
            return response;
        }

        /// <summary>
        /// Any set bit outside the mask is an error. For example, with mask 0x09 and value 0x0A,
        /// 0x0A | 0x09 = 0x0B, which differs from 0x09. A true return means an error was added.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            bool hasError = false;

            if ((_parms.Ref.ConfigDevice | _registerMask) != _registerMask)
            {
                errors.Add(new DriverValidationError(200, string.Format("Invalid value in Configuration Register - Value:0x{0:X2} - Usable bit Mask:0x{1:X2} ", _parms.Ref.ConfigDevice, _registerMask)));
                hasError = true;
            }
            return hasError;
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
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

    }

    /// <summary>
    /// Ref gives operations the algorithm's settings as they are at run time, not copies taken when
    /// Init ran.
    /// </summary>
    [Serializable]
    public class M24EfParameters : I2CParameters
    {
        public AlgoM24xxxEF Ref;

        public M24EfParameters(AlgoM24xxxEF classRef)
        {
            this.Ref = classRef;
        }
    }




}
