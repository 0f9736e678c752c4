// Stand-in for the programmer host's SDK (DataIO.Viper.DriverInterface.Driver): only what the algos use.
// Names that the two SDK versions give one meaning are one value here (enum aliases).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DataIO.Viper.DriverInterface.Driver
{
   #region Enums
   public enum ExecutionFlowType
   {
      Program = 0,
      Programming = Program,
      Verify = 1,
      Reading = 2,
      BceProgram = 3
   }

   public enum DriverOperationType
   {
      ProgramRegion = 0,
      MemoryProgram = ProgramRegion,
      ProgramParallel = ProgramRegion,
      VerifyRegion = 1,
      MemoryVerify = VerifyRegion,
      Verify = VerifyRegion,
      MemoryRead = 2,
      InitializeDevice = 3,
      BlankCheckRegion = 4,
      RunOperation = 5,
      Run = RunOperation,
      Other = RunOperation
   }

   public enum JobProgVerifyProcess
   {
      Cntn_Blnk_Pgm_Rvf = 0,
      ProgramAndVerify = 1,
      Program = ProgramAndVerify,
      VerifyOnly = 2,
      Verify = VerifyOnly,
      ReadLoadBin = 3
   }

   public enum JobBceProcess
   {
      None = 0,
      B = 1,
      EnableExcitement = 2,
      Init = JobProgVerifyProcess.ReadLoadBin
   }

   [Flags]
   public enum ConfigurationAccess
   {
      kInvalid = 0,
      Normal = 0x01,
      ReadWrite = 0x02,
      Design = 0x04,
      NonNegotiable = 0x08,
      kExpert = 0x10,
      DevOrSuper = 0x20,
      SuperOnly = 0x40,
      SuperOnlyReadOnly = 0x80
   }

   public enum ConfigurationPresentation { Default, Hex }

   public enum Condition { IsTrue }

   public enum DriverFamilyFlag { BasicFoundationRun, i2c_eeprom, OtpNvm }

   public enum DriverReleaseStatus { Public, Sqa, Production }

   public enum ManufacturerList { Microchip, Stm }
   #endregion Enums

   #region Attributes
   public class ConfigurableAttribute : Attribute
   {
      public ConfigurableAttribute(string displayName, ConfigurationAccess access, string description = null, ConfigurationPresentation presentation = ConfigurationPresentation.Default)
      {
         Access = access;
      }

      public ConfigurationAccess Access { get; }
   }

   public class DependentConfigurableAttribute : Attribute
   {
      public DependentConfigurableAttribute(string displayName, Condition condition, bool value) { }
   }

   public class MemoryRegionAttribute : Attribute
   {
      public MemoryRegionAttribute(string name) { }
   }
   #endregion Attributes

   #region Operations
   public interface IOperation
   {
      bool ModifiesDevice { get; }
      bool Validate(Collection<DriverValidationError> errors);
   }

   public interface IRun : IOperation
   {
      bool Enabled { get; set; }
      void Run();
   }

   public interface IMemoryRegion
   {
      string Name { get; }
      long SliceSizeBytes { get; }
   }

   public interface IMultiSlice
   {
      long Length { get; }
      long NumberOfSlices { get; }
      long SliceOffset { get; }
      byte[] Data { get; }
   }

   public interface IConsumeDataV3 : IOperation
   {
      void BeginRange(IMemoryRegion region, long startSliceIndex);
      void BeginWrite(IMultiSlice slice);
      void EndWrite(IMultiSlice slice);
      void EndRange(int[] rangeCrc);
   }

   public interface IProduceDataV3 : IOperation
   {
      void BeginRange(IMemoryRegion region, long startSliceIndex);
      void Read(IMultiSlice dataSlice);
      void EndRange();
   }

   public class DriverOperation
   {
      public DriverOperation(DriverOperationType operationType, IRun operation, int[] regions = null)
      {
         OperationType = operationType;
         Operation = operation;
         Regions = regions;
      }

      public DriverOperationType OperationType { get; }
      public IRun Operation { get; }
      public int[] Regions { get; }
   }

   public interface IDriverOperationQueue
   {
      Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
   }

   public class DriverValidationError
   {
      public DriverValidationError(int code, string message)
      {
         Code = code;
         Message = message;
      }

      public int Code { get; }
      public string Message { get; }
   }

   public interface IDriverVersioning { }

   public interface IDriverPerformance { }
   #endregion Operations
}
