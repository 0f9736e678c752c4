/*
 * Defines the memory region type used for the OTP area, adding nothing to MemoryRegionV4.
 */
using System.Collections.Generic;
using DataIO.Viper.DriverBase.Driver;
using Newtonsoft.Json;

namespace Algo24C.M24CD
{
    public class M24COtpMemoryRegion : MemoryRegionV4
    {
        /// <summary>
        /// Forwards all nine arguments unchanged and in order to the base constructor.
        /// </summary>
        public M24COtpMemoryRegion(string name, long numSlices, long sliceSizeBytes, long startAddress, byte blankState, long minSubRangeSize, bool singleImagePerRegion, long memoryMapOffset, IDictionary<string, string> regionFeatures) : 
            base(name, numSlices,sliceSizeBytes,startAddress,blankState,minSubRangeSize,singleImagePerRegion,memoryMapOffset, regionFeatures)
        {
        }
    }
}
