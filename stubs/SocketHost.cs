// Stand-in for the programmer host's run of one socket: it sets up the algo, runs its operation queue
// and streams the user's images through the regions' operations, as the host does, and no more.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Hashing;
using System.Linq;
using AlgoI2C;
using AlgoI2CPhy;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoHost
{
   public class SocketRunResult
   {
      public bool Pass { get; set; }
      public string Message { get; set; }
      public string DeviceInfo { get; set; }

      /// <summary>   What the Reading and BceProgram flows read, by region index.   </summary>
      public Dictionary<int, byte[]> RegionData { get; } = new Dictionary<int, byte[]>();
   }

   public static class SocketHost
   {
      /// <summary>   Runs one flow of the algo on the chip; regions maps each enabled region to its image (null where the flow reads it).   </summary>
      public static SocketRunResult Run(BasicI2CAlgo algo, SocketChip chip, ExecutionFlowType flow, IDictionary<int, byte[]> regions, IDictionary<string, string> settings = null)
      {
         var result = new SocketRunResult();
         try
         {
            algo.I2CApi = chip;
            algo.DutId = 0;
            foreach (KeyValuePair<string, string> setting in settings ?? new Dictionary<string, string>())
               SetProperty(algo, setting.Key, setting.Value);
            algo.Init();
            chip.Insert(algo.MemoryRegions[0].NumSlices * algo.MemoryRegions[0].SliceSizeBytes, algo.MemoryRegions[0].SliceSizeBytes);

            var errors = new Collection<DriverValidationError>();
            if (algo.Validate(ref errors))
               return Fail(result, "Validation: " + string.Join("; ", errors.Select(error => error.Message)));
            if (algo.DoEmptySocketTest())
               return Fail(result, "socket empty");

            int[] enabled = regions.Keys.OrderBy(index => index).ToArray();
            algo.PowerUp.Run();
            try
            {
               foreach (DriverOperation operation in ((IDriverOperationQueue)algo).ConstructOperationQueue(flow, enabled))
               {
                  switch (operation.OperationType)
                  {
                     case DriverOperationType.RunOperation:
                        operation.Operation.Run();
                        break;
                     case DriverOperationType.BlankCheckRegion:
                        foreach (int index in operation.Regions)
                        {
                           MemoryRegionV4 region = algo.MemoryRegions[index];
                           byte[] data = ReadRegion(region);
                           int at = Array.FindIndex(data, value => value != region.BlankState);
                           if (at >= 0)
                              return Fail(result, string.Format("Blank check: region {0} holds 0x{1:X2} at 0x{2:X}", index, data[at], at));
                        }
                        break;
                     case DriverOperationType.ProgramRegion:
                     case DriverOperationType.VerifyRegion:
                        foreach (int index in operation.Regions)
                           WriteRegion(algo.MemoryRegions[index], chip, regions[index], operation.OperationType == DriverOperationType.ProgramRegion);
                        break;
                     case DriverOperationType.MemoryRead:
                     case DriverOperationType.InitializeDevice:
                        foreach (int index in operation.Regions)
                           result.RegionData[index] = ReadRegion(algo.MemoryRegions[index]);
                        break;
                  }
               }
               // I2C24CAlgo and AT24CSAlgo build no read queue: the host reads the enabled regions itself
               if (flow == ExecutionFlowType.Reading && result.RegionData.Count == 0)
               {
                  foreach (int index in enabled)
                     result.RegionData[index] = ReadRegion(algo.MemoryRegions[index]);
               }
            }
            finally
            {
               algo.PowerDown.Run();
            }
            result.DeviceInfo = algo.CollectDeviceInfo();
            result.Pass = true;
         }
         catch (ViperException e)
         {
            Fail(result, e.Message);
         }
         return result;
      }

      /// <summary>   Sets a public property of the algo from text: bool, number, 0x.. hex or enum name.   </summary>
      public static void SetProperty(object algo, string name, string value)
      {
         var property = algo.GetType().GetProperty(name);
         if (property == null)
            throw new ArgumentException(string.Format("{0} has no property {1}", algo.GetType().Name, name));
         Type type = property.PropertyType;
         object converted;
         if (type.IsEnum)
            converted = Enum.Parse(type, value);
         else if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            converted = Convert.ChangeType(Convert.ToUInt64(value.Substring(2), 16), type);
         else
            converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
         property.SetValue(algo, converted);
      }

      private static SocketRunResult Fail(SocketRunResult result, string message)
      {
         result.Pass = false;
         result.Message = message;
         return result;
      }

      private static byte[] ReadRegion(MemoryRegionV4 region)
      {
         var produce = region.Operations.OfType<IProduceDataV3>().First();
         var slice = new MultiSlice(region.NumSlices, new byte[region.NumSlices * region.SliceSizeBytes]);
         produce.BeginRange(region, 0);
         produce.Read(slice);
         produce.EndRange();
         return slice.Data;
      }

      /// <summary>   Program (or verify) the image, padded to whole pages with the blank state, as one slice.   </summary>
      private static void WriteRegion(MemoryRegionV4 region, SocketChip chip, byte[] image, bool modifiesDevice)
      {
         var consume = region.Operations.OfType<IConsumeDataV3>().First(operation => operation.ModifiesDevice == modifiesDevice);
         long pages = (image.Length + region.SliceSizeBytes - 1) / region.SliceSizeBytes;
         byte[] data = Enumerable.Repeat(region.BlankState, (int)(pages * region.SliceSizeBytes)).ToArray();
         image.CopyTo(data, 0);
         var slice = new MultiSlice(pages, data);

         consume.BeginRange(region, 0);
         chip.HostData = data;
         consume.BeginWrite(slice);
         consume.EndWrite(slice);
         consume.EndRange(new[] { (int)Crc32.HashToUInt32(data) });
      }

      private class MultiSlice : IMultiSlice
      {
         public MultiSlice(long numberOfSlices, byte[] data)
         {
            NumberOfSlices = numberOfSlices;
            Data = data;
         }

         public long Length { get { return Data.Length; } }
         public long NumberOfSlices { get; }
         public long SliceOffset { get { return 0; } }
         public byte[] Data { get; }
      }
   }
}
