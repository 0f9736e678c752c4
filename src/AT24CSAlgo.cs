/*
 * Sets up the driver for an 8-kbit part with 16-byte pages on I2C, reusing the 24C page write,
 * read and verify operations and adding a step that reads a 16-byte unique ID. The constructor
 * overwrites the device data the base constructor set. Init then copies that data into one
 * I2CParameters object handed to every operation, so data written by one operation, such as the
 * unique ID, is seen by the others and by CollectDeviceInfo. ConstructOperationQueue puts the
 * unique-ID read ahead of every flow, which is how the ID is present when device info is
 * collected.
 */
using System;
using System.Collections.Generic;
using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using ViperExceptions;
using System.Collections;
using AlgoI2CPhy;
using AlgoI2C;
using Newtonsoft.Json;

namespace Algo24C
{
   [Serializable]
   public class AT24CSAlgo : I2C24CAlgo, IDriverOperationQueue
   {
      /// <summary>
      /// Byte address inside the unique-ID area where the 16-byte ID read starts; Init copies it
      /// into Parameters.
      /// </summary>
      private UInt32 UniqueIdAddress;

      #region Constructor
      public AT24CSAlgo()
      {

         #region Basic Information
         FamilyFlag = DriverFamilyFlag.BasicFoundationRun;
         ReleaseStatus = DriverReleaseStatus.Public;

         Name = "Standard I2C support";
         Keywords = "Read Unique Id";

         AlgoTypeVersion = 1;
         Version = 0;
         AlgoFlavor = 0;
         DeviceId = 0x42AA;
         MemorySize = "8-kbit";
         Manufacturer = ManufacturerList.Microchip;
         DeviceMenuName = "AT24CS08-MAHM";
         PartNamesString = "AT24CS08-MAHM";
         DevicePackage = "DFN8";
         AdapterListString = "120115";
         NumUserPages = 64;

         //TM common programmable parameters
         PageSize = 16;
         AddressCount = 1;
         // 64 pages of 16 bytes give 1024 bytes, which needs 10 address bits; one address byte
         // covers 8 of them, so the other 2 go in the slave address.
         DevAddressBitsInSlaveAddress = 2;
         UniqueIdAddress = 0x80;

         PageProgDelay = 5000; //Need to wait for time power to settle - PPU #27(b)

         PageReadDelay = 0;
         IoVoltage = I2CVoltage.I2C_3_3V;
         ClockSpeed = I2CClock.Clock_1MHz;
         InitTimeoutMs = 2000;
         BusyTimeoutMs = 8000;
         ChipId = new byte[] { 0xA0 };

         // Must follow the assignments of DeviceId, Version, AlgoTypeVersion and AlgoFlavor, since
         // it is computed from their current values.
         DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);
         DriverFeature = "Memory Area only";
         #endregion

         #region Advanced Information
         // Interpolated when the constructor runs, so it reads "Page size = 16 Bytes." here and
         // does not follow later changes to PageSize.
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
      /// <summary>
      /// Does not call the base Init; it builds the whole setup itself, adds UniqueIdAddress to the
      /// parameters and registers the unique-ID reader as a pre-region operation.
      /// </summary>
      public override void Init()
      {
         #region User initialization
         AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
         PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);
         // One instance is shared by the power, unique-ID and region operations below;
         // SlaveAddress comes from ChipId[0], so it is 0xA0.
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
            DevAddressBitsInSlaveAddress = DevAddressBitsInSlaveAddress,
            UniqueIdAddress= UniqueIdAddress
         };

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

         #region PreRegionOperations
         // Must stay at index 0 of PreRegionOperations, since ConstructOperationQueue takes the
         // first entry.
         PreRegionOperations.Add(new AT24CSReadUniqueId(I2CApi, Parameters));
         #endregion PreRegionOperations

         #region Region Operations
         Eeprom.Operations.Add(new I2C24CWriteOperation(I2CApi, Parameters));
         Eeprom.Operations.Add(new I2C24CReadOperation(I2CApi, Parameters));
         Eeprom.Operations.Add(new I2C24CVerifyOperation(I2CApi, Parameters));
         #endregion Region Operations        
         #endregion Drive Entire Functional Areas
      }
      #endregion // Init

      public override string CollectDeviceInfo()
      {
         // Needs Parameters.UniqueId to have been filled by the unique-ID run, because
         // BitConverter.ToString throws on null. Bytes {0x01, 0xAB} become "01-AB" and then "01
         // AB".
         var devInfoInstructions = new { UniqueId = BitConverter.ToString(Parameters.UniqueId).Replace("-", " ") };
         var storageInstructions = new { };
         string devInfo = JsonConvert.SerializeObject(new { DevInfoInstructions = devInfoInstructions, StorageInstructions = storageInstructions });
         return devInfo;
      }

      #region IDriverOperationQueue conformance
      /// <summary>
      /// Because this class lists IDriverOperationQueue again, calls made through that interface
      /// reach this method, not the base one.
      /// </summary>
      public Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
      {
         var queue = new Queue<DriverOperation>();
         var progPro = Convert.ToInt32(JobProcessEnum);
         // Queued before any branch, so a Program call with no regions, or a flow that is neither
         // Program nor Verify, still returns a queue holding the ID read.
         queue.Enqueue(new DriverOperation(DriverOperationType.RunOperation, PreRegionOperations[0], null));

         if (type == ExecutionFlowType.Program)
         {
            if (enabledRegions == null || enabledRegions.Length == 0)
               return queue;

            // With the constructor's Cntn_Blnk_Pgm_Rvf, a Program run becomes ID read, blank
            // check, then program; any other process value adds no region step.
            switch (progPro)
            {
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
            // Verify without regions throws, whereas Program returns early.
            if (enabledRegions == null || enabledRegions.Length == 0)
               throw new ViperException(ErrorCodes.BadValue, "ConstructOperationQueue has been called without a region enabled.");

            queue.Enqueue(new DriverOperation(DriverOperationType.VerifyRegion, null, enabledRegions));
         }

         return queue;
      }

      #endregion  IDriverOperationQueue conformance
   }
}
