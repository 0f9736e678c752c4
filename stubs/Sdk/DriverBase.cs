// Stand-in for the programmer host's SDK (DataIO.Viper.DriverBase.Driver): a memory region and its operations.
using System.Collections.Generic;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.DriverBase.Driver
{
   public class MemoryRegionV4 : IMemoryRegion
   {
      public MemoryRegionV4(string name, long numSlices, long sliceSizeBytes, long startAddress, byte blankState, long minSubRangeSize, bool singleImagePerRegion, long memoryMapOffset, IDictionary<string, string> regionFeatures)
      {
         Name = name;
         NumSlices = numSlices;
         SliceSizeBytes = sliceSizeBytes;
         StartAddress = startAddress;
         BlankState = blankState;
         MinSubRangeSize = minSubRangeSize;
         SingleImagePerRegion = singleImagePerRegion;
         MemoryMapOffset = memoryMapOffset;
         RegionFeatures = regionFeatures;
      }

      public string Name { get; }
      public long NumSlices { get; }
      public long SliceSizeBytes { get; }
      public long StartAddress { get; }
      public byte BlankState { get; }
      public long MinSubRangeSize { get; }
      public bool SingleImagePerRegion { get; }
      public long MemoryMapOffset { get; }
      public IDictionary<string, string> RegionFeatures { get; }

      public List<IOperation> Operations { get; } = new List<IOperation>();
   }
}
