/*
 * Base driver for small 24-series I2C EEPROMs, set up here for a 1-kbit part of 16 pages of 8
 * bytes. The constructor fills in fixed device data. Init turns that data into one I2CParameters
 * object shared by the power-up, power-down and page write, read and verify operations, and it
 * registers the single memory region. ConstructOperationQueue turns a program or verify request
 * into region steps. DoEmptySocketTest powers the socket briefly to see whether any device
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using ViperExceptions;
using AlgoI2CPhy;
using AlgoI2C;
using Newtonsoft.Json;


namespace Algo24C
{
   [Serializable]
   public class I2C24CAlgo : BasicI2CAlgo, IDriverOperationQueue
   {
      /// <summary>
      /// Built by Init and shared by reference with every operation, so a change made by one, such
      /// as DoEmptySocketTest's page size, reaches all of them.
      /// </summary>
      public I2CParameters Parameters {get;set;}
      public byte BlankState {get;set;}
      
      #region Driver Controls

      [Configurable("Programming Page Size", ConfigurationAccess.NonNegotiable, "Number of Bytes that can be programmed in a page programming operation.")]
      public long PageSize { get; set; }

      #endregion Driver Controls

      #region MemoryRegions
      [MemoryRegion("EEPROM")]
      public DataIO.Viper.DriverBase.Driver.MemoryRegionV4 Eeprom { get; set; }
      #endregion MemoryRegions
   
      #region Check Contact functions For CWE
      public override bool DoContinuityTest()
      {
        return false;
      }
      /// <summary>
      /// Needs Init to have run, since it uses Parameters, PowerUp and PowerDown.
      /// </summary>
      public override bool DoEmptySocketTest()
      {
         bool isEmptySocket = false;
         // PowerUp copies this value into the API's address increment size, so the probe runs with
         // 2-byte steps; the driver's own PageSize is put back after power-down.
         Parameters.PageSize = 2;
         this.PowerUp.Run();

         // Reads 2 bytes at address 0; a failed read means no device answered, so the socket
         // counts as empty.
         if (I2CApi.ReadFifoData(0, 2, 0).Fail)
         {
            isEmptySocket = true;
            I2CFpgaDesign.Logger.Info("   DUT{0}  ****   Socket Detected as Empty", DutId);
         }

         this.PowerDown.Run();
         Parameters.PageSize = PageSize;

         return isEmptySocket;
      }

      #endregion // Check Contact functions For CWE

      #region Constructor
      public I2C24CAlgo()
      {
         #region Basic Information
         FamilyFlag = DriverFamilyFlag.BasicFoundationRun;
         ReleaseStatus = DriverReleaseStatus.Public;

         Name = "Standard I2C support";
         Keywords = "I2C Algo";

         AlgoTypeVersion = 1;
         Version = 0;
         AlgoFlavor = 0;
         DeviceId = 0x3188;
         MemorySize = "1-kbit";
         Manufacturer = ManufacturerList.Microchip;
         DeviceMenuName = "24AA01-I/ST";
         PartNamesString = "24AA01-I/ST,24LC01B-I/ST,24FC01-I/ST,24LC01B-E/ST,24FC01-E/ST,24AA01H-I/ST,24LC01BH-I/ST,24LC01BH-E/ST";
         DevicePackage = "TSSOP8";
         AdapterListString = "130105";
         NumUserPages = 16;

         //TM common programmable parameters
         PageSize = 8;
         AddressCount = 1;
         // 16 pages of 8 bytes give 128 bytes, which fit in the one address byte, so no address
         // bits go into the slave address.
         DevAddressBitsInSlaveAddress = 0;

         PageProgDelay = 5000; //Need to wait for time power to settle - PPU #27(b)

         PageReadDelay = 0;
         IoVoltage = I2CVoltage.I2C_3_3V;
         ClockSpeed = I2CClock.Clock_400kHz;
         InitTimeoutMs = 2000;
         BusyTimeoutMs = 8000;
         ChipId = new byte[] { 0xA0 };

         // Computed from the four values assigned above, so it must come after them.
         DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);
         DriverFeature = "Memory Area only";
         #endregion

         #region Advanced Information
         FootNotes = $"Read and Write access is done by pages. Page size = {PageSize} Bytes.";

         PinResourceFilter = new string[] { "EX3&SKIP", "EX4&SKIP", "EX9&SKIP", "EX10&SKIP", "EX11&SKIP", "EX17&SKIP" };
         #endregion

         //Disable driver level Blank/Erase/Verify check -- check should be done in algo entirely!
         BlankState = 0xff;
         JobProcessEnum = JobProgVerifyProcess.Cntn_Blnk_Pgm_Rvf;
         JobBceProcessEnum = JobBceProcess.B;

         AlgoVersioning = new AlgoVersioning("i2c_V02");
         AlgoPerformance = new AlgoPerformance();
      }
      #endregion // Constructor

      #region Init
      public override void Init()
      {
         #region User initialization
         AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
         PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);
         // SlaveAddress is taken from ChipId[0], 0xA0 here; PowerUp later derives the address
         // lines from it.
         Parameters = new I2CParameters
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
            DevAddressBitsInSlaveAddress = DevAddressBitsInSlaveAddress
         };

         // NumUserPages, PageSize and BlankState are passed in; 16 pages × 8 bytes = 128 bytes,
         // which matches the 1-kbit MemorySize.
         Eeprom = new DataIO.Viper.DriverBase.Driver.MemoryRegionV4(
             "User Data Area",
             NumUserPages,
             PageSize,
             0,
             BlankState,
             PageSize,
             false,
             0,
             new Dictionary<string, string> { { "MaxSubRangeSize", "32768" } }
         );

         MemoryRegions.Add(Eeprom);
         #endregion User initialization

         #region Drive Entire Functional Areas
         PowerUp = new I2C24CPowerUpOperation(I2CApi, Parameters);
         PowerDown = new I2C24CPowerDownOperation(I2CApi, Parameters);

         #region Region Operations
         // These operations get the same API and Parameters as the power operations, so they work
         // with the addressing that PowerUp set on the API.
         Eeprom.Operations.Add(new I2C24CWriteOperation(I2CApi, Parameters));
         Eeprom.Operations.Add(new I2C24CReadOperation(I2CApi, Parameters));
         Eeprom.Operations.Add(new I2C24CVerifyOperation(I2CApi, Parameters));
         #endregion Region Operations        
         #endregion Drive Entire Functional Areas
      }
      #endregion // Init

      #region Validate

      public override bool Validate(ref Collection<DriverValidationError> errors)
      {
         return false;
      }

      #endregion Validate

      #region Others

      /// <summary>
      /// Accepts only "algo_read" and "algo_lfm", answering "ok"; any other text, null included,
      /// gets "unknown command".
      /// </summary>
      public override string Put(string cmd)
      {
         I2CFpgaDesign.Logger.Info("Dut {0}: AlgoEmmc --> Put(string cmd) is called with: '{1}'", DutId, cmd);

         string rstr = "unknown command";

         if (cmd == "algo_read" || cmd == "algo_lfm")
         {
            rstr = "ok";
         }
         return rstr;
      }
      public override string CollectDeviceInfo()
      {
         /*collect general device information*/

         string devInfo = string.Format(" I2C Device Date - Test String. ");
         I2CFpgaDesign.Logger.Info(devInfo);

         // Returns JSON with InterfaceData set to 1 and LotId set to the logged text.
         return JsonConvert.SerializeObject(new { InterfaceData = 1, LotId = devInfo });
      }
      #endregion Others

      #region IDriverOperationQueue conformance
 
      /// <summary>
      /// Returns an empty queue for a Program call without regions and for any flow type other than
      /// Program or Verify.
      /// </summary>
      public Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
      {
         var queue = new Queue<DriverOperation>();
         var progPro = Convert.ToInt32(JobProcessEnum);

         if (type == ExecutionFlowType.Program)
         {
            if (enabledRegions == null || enabledRegions.Length == 0)
               return queue;

            switch (progPro)
            {
               // The constructor's Cntn_Blnk_Pgm_Rvf turns a Program run into a blank check
               // followed by programming of the same regions; a JobProcessEnum that matches
               // neither case leaves the queue empty.
               case (int)JobProgVerifyProcess.Cntn_Blnk_Pgm_Rvf:
                  queue.Enqueue(new DriverOperation(DriverOperationType.BlankCheckRegion, null, enabledRegions));
                  queue.Enqueue(new DriverOperation(DriverOperationType.ProgramRegion, null, enabledRegions));
                  break;

               case (int)JobProgVerifyProcess.Program:
                  queue.Enqueue(new DriverOperation(DriverOperationType.ProgramRegion, null, enabledRegions));
                  break;

            }
         }
         else if (type == ExecutionFlowType.Verify)
         {
            // Verify rejects an empty or null region list with a BadValue ViperException, whereas
            // Program just returns.
            if (enabledRegions == null || enabledRegions.Length == 0)
               throw new ViperException(ErrorCodes.BadValue, "ConstructOperationQueue has been called without a region enabled.");

            queue.Enqueue(new DriverOperation(DriverOperationType.VerifyRegion, null, enabledRegions));
         }

         return queue;
      }
      #endregion  IDriverOperationQueue conformance
   }//class
}
