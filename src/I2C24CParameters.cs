/*
 * Holds page, timing, voltage, clock and blank-value settings for an I2C 24-series device, with
 * defaults set by the constructor.
 */
using AlgoI2C;
using AlgoI2CPhy;
using System;

namespace Algo24C
{
   [Serializable]
   public class I2C24CParameters
   {
      public long SizeInPages { get; set; }
      public long PageSize { get; set; }
      public long BusyTimeoutMs { get; set; }
      public long InitTimeoutMs { get; set; }
      public I2CClock ClockSpeed { get; set; }
      public I2CVoltage IoVoltage { get; set; }
      public byte BlankState { get; set; }
      public byte[] ChipId { get; set; }
      public long EraseTimeoutMs { get; set; }
      public int DutId { get; set; }

      public LoadOperationFlag LoadType { get; set; }

      public I2C24CParameters()
      {
         SizeInPages = 0;
         // The default page size is 512 bytes and the default blank value is 0x00, whereas the
         // drivers set their own page sizes and 0xFF.
         PageSize = 512;
         IoVoltage = I2CVoltage.I2C_3_3V;
         BusyTimeoutMs = 500;
         InitTimeoutMs = 3000;  // The encompassing time for power up including chip communication 
         ClockSpeed = I2CClock.Clock_400kHz;
         ChipId = new byte[] { 0x5A };// If present
         EraseTimeoutMs = 20000;
         BlankState = 0x00;
         DutId = 255;
         LoadType = LoadOperationFlag.DefaultSelection;
      }
   }//I2C24CParameters
}//namespace
