// Stand-in for the programmer host's SDK (AlgoI2C): the I2C algo base class, its parameters and the design's log.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoI2CPhy;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoI2C
{
   public static class I2CFpgaDesign
   {
      public static DAIOLogger Logger { get; } = DAIOLogManager.GetCurrentClassLogger();
   }

   public class I2CParameters
   {
      public long SizeInPages { get; set; }
      public long PageSize { get; set; }
      public long PageProgDelay { get; set; }
      public long PageReadDelay { get; set; }
      public I2CClock ClockSpeed { get; set; }
      public long InitTimeoutMs { get; set; }
      public long BusyTimeoutMs { get; set; }
      public I2CVoltage IoVoltage { get; set; }
      public byte[] ChipId { get; set; }
      public long NumUserPages { get; set; }
      public int DutId { get; set; }
      public byte AddressCount { get; set; }
      public byte SlaveAddress { get; set; }
      public byte SecondarySlaveAddress { get; set; }
      public byte SlaveAddressOffset { get; set; }
      public byte ConfigurableAddressOffset { get; set; }
      public byte DevAddressBitsInSlaveAddress { get; set; }
      public int JobProcess { get; set; }
      public uint UniqueIdAddress { get; set; }
      public byte[] UniqueId { get; set; }
   }

   public abstract class BasicI2CAlgo
   {
      #region Description
      public DriverFamilyFlag FamilyFlag { get; set; }
      public DriverReleaseStatus ReleaseStatus { get; set; }
      public string Name { get; set; }
      public string Keywords { get; set; }
      public uint AlgoTypeVersion { get; set; }
      public uint Version { get; set; }
      public uint AlgoFlavor { get; set; }
      public uint DeviceId { get; set; }
      public ulong DriverId { get; set; }
      public string MemorySize { get; set; }
      public ManufacturerList Manufacturer { get; set; }
      public string DeviceMenuName { get; set; }
      public string PartNamesString { get; set; }
      public List<string> PartNames { get; set; }
      public string DevicePackage { get; set; }
      public string AdapterListString { get; set; }
      public List<string> AdapterIds { get; set; }
      public string DriverFeature { get; set; }
      public string FootNotes { get; set; }
      public string[] PinResourceFilter { get; set; }
      public IDriverVersioning AlgoVersioning { get; set; }
      public IDriverPerformance AlgoPerformance { get; set; }
      #endregion Description

      #region Device settings
      public long NumUserPages { get; set; }
      public byte AddressCount { get; set; }
      public byte DevAddressBitsInSlaveAddress { get; set; }
      public long PageProgDelay { get; set; }
      public long PageReadDelay { get; set; }
      public I2CVoltage IoVoltage { get; set; }
      public I2CClock ClockSpeed { get; set; }
      public long InitTimeoutMs { get; set; }
      public long BusyTimeoutMs { get; set; }
      public byte[] ChipId { get; set; }
      public byte[] RegisterBytes { get; set; }
      public byte[] RegisterMaskValues { get; set; }
      public JobProgVerifyProcess JobProcessEnum { get; set; }
      public JobBceProcess JobBceProcessEnum { get; set; }
      #endregion Device settings

      #region Host and operations
      public IAlgoI2CApi I2CApi { get; set; }
      public int DutId { get; set; }
      public List<MemoryRegionV4> MemoryRegions { get; } = new List<MemoryRegionV4>();
      public IRun PowerUp { get; set; }
      public IRun PowerDown { get; set; }
      public List<IRun> PreRegionOperations { get; } = new List<IRun>();
      public List<IRun> PreRegionOperationsSet2 { get; } = new List<IRun>();
      public List<IRun> PostRegionOperations { get; } = new List<IRun>();
      public List<IRun> PostRegionOperationsSet2 { get; } = new List<IRun>();
      #endregion Host and operations

      #region Algo interface
      public abstract bool DoContinuityTest();
      public abstract bool DoEmptySocketTest();
      public abstract void Init();
      public abstract bool Validate(ref Collection<DriverValidationError> errors);
      public abstract string Put(string cmd);
      public abstract string CollectDeviceInfo();
      #endregion Algo interface

      #region Helpers
      /// <summary>   DeviceId in bits 47-24, then Version, AlgoTypeVersion and AlgoFlavor, 8 bits each.   </summary>
      public static ulong CalculateDriverId(uint deviceId, uint version, uint algoTypeVersion, uint algoFlavor)
      {
         return ((ulong)(deviceId & 0xFFFFFF) << 24) | ((ulong)(version & 0xFF) << 16) | ((ulong)(algoTypeVersion & 0xFF) << 8) | (algoFlavor & 0xFF);
      }

      public static List<string> CreateAdapterListFromAdapterString(string adapters)
      {
         return SplitList(adapters);
      }

      public static List<string> CreatePartNamesListFromPartNamesString(string partNames)
      {
         return SplitList(partNames);
      }

      /// <summary>   Validates every operation of the lists; true when any reports an error.   </summary>
      public bool ValidateOperations(ref Collection<DriverValidationError> errors, params List<IRun>[] operationLists)
      {
         bool hasError = false;
         foreach (IRun operation in operationLists.SelectMany(list => list))
         {
            hasError |= operation.Validate(errors);
         }
         return hasError;
      }

      private static List<string> SplitList(string list)
      {
         return list.Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToList();
      }
      #endregion Helpers
   }
}
