// Stand-in for the programmer's I2C engine together with the chip in the socket (IAlgoI2CApi).
// A plain simulated serial EEPROM: every answer is computed from the chip's bytes, and the chip
// is saved to and loaded from a JSON file so that it keeps its contents between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using Newtonsoft.Json;

namespace AlgoI2CPhy
{
   [JsonObject(MemberSerialization.OptIn)]
   public class SocketChip : IAlgoI2CApi
   {
      private const uint CdaRegister = 0xC000;
      private const uint SwpRegister = 0xA000;
      private const uint DtiRegister = 0xE000;
      private const int SecondarySize = 0x100;
      private const int SerialAddress = 0x80;

      private bool _powered;
      private string _dataFailure;
      private Crc32 _crc = new Crc32();
      private DutCrcMode _crcMode;

      #region The chip
      /// <summary>   Main array, blank 0xFF.   </summary>
      [JsonProperty] public byte[] Main { get; set; }

      /// <summary>   Secondary space: its first page is the identification page, a 16-byte serial number at 0x80.   </summary>
      [JsonProperty] public byte[] Secondary { get; set; }

      [JsonProperty] public long PageSize { get; set; }
      [JsonProperty] public byte Cda { get; set; }
      [JsonProperty] public byte Swp { get; set; }
      [JsonProperty] public byte Dti { get; set; } = 0xB1;
      [JsonProperty] public bool IdentPageLocked { get; set; }

      /// <summary>   No chip in the socket: every transfer fails.   </summary>
      public bool Empty { get; set; }

      /// <summary>   The data the host handed over for the slice that BeginWriteData/BeginVerifyData work on.   </summary>
      public byte[] HostData { get; set; }

      /// <summary>   A new blank chip of the given size, unless the socket already holds one.   </summary>
      public void Insert(long size, long pageSize)
      {
         if (Main != null)
            return;
         Main = Enumerable.Repeat((byte)0xFF, (int)size).ToArray();
         Secondary = Enumerable.Repeat((byte)0xFF, SecondarySize).ToArray();
         byte[] serial = new byte[16];
         new Random().NextBytes(serial);
         Array.Copy(serial, 0, Secondary, SerialAddress, serial.Length);
         PageSize = pageSize;
      }

      public static SocketChip Load(string path)
      {
         return JsonConvert.DeserializeObject<SocketChip>(File.ReadAllText(path));
      }

      public void Save(string path)
      {
         File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
      }
      #endregion The chip

      #region Settings kept as given
      public I2CClock ClockSpeed { get; set; }
      public byte AddressCount { get; set; }
      public byte DeviceSelectAddress { get; set; }
      public uint AddressIncrementSize { get; set; }
      public byte WordAddressBitsInSlaveAddress { get; set; }
      public float VioVoltage { get; private set; }
      public bool Reset { get; private set; }
      public bool WriteControl { get; private set; }
      public byte AddressLines { get; private set; }
      public Dictionary<string, bool> Pins { get; } = new Dictionary<string, bool>();

      public void VccPowerUp(float voltage) { _powered = true; }
      public void VccPowerDown() { _powered = false; }
      public void VioPowerUp(float voltage) { VioVoltage = voltage; }
      public void VioPowerDown() { VioVoltage = 0; }
      public void SetReset(bool state) { Reset = state; }
      public void SetWriteControl(bool state) { WriteControl = state; }
      public void SetPin(string pin, bool state) { Pins[pin] = state; }
      public void SetAddressLines(byte lines) { AddressLines = lines; }
      public void ResetCommandInterface() { }
      public void I2CStartStop() { }
      #endregion Settings kept as given

      #region Transfers
      public I2CApiResponseFifo ReadFifoData(uint address, uint length, long delayUs, uint flags = 0, long timeoutMs = 1000)
      {
         byte[] space = SelectedSpace();
         if (space == null)
            return Nack();
         byte[] data = new byte[length];
         for (uint i = 0; i < length; i++)
         {
            uint at = address + i;
            if (space == Secondary && at == CdaRegister) data[i] = Cda;
            else if (space == Secondary && at == SwpRegister) data[i] = Swp;
            else if (space == Secondary && at == DtiRegister) data[i] = Dti;
            else if (at < space.Length) data[i] = space[at];
            else return Failure(string.Format("No byte at 0x{0:X}", at));
         }
         return new I2CApiResponseFifo { ResponseData = data, ResponseString = "OK" };
      }

      public I2CApiResponseFifo WriteFifoData(uint address, byte[] data, uint length, long delayUs, uint flags)
      {
         byte[] space = SelectedSpace();
         if (space == null)
            return Nack();
         if (space == Secondary)
         {
            if (address == CdaRegister) { Cda = data[0]; return Ok(); }
            if (address == SwpRegister) { Swp = data[0]; return Ok(); }
            if (address == DtiRegister) return Failure("DTI register is read-only");
            if (IdentPageLocked) return Failure("Identification page is locked");
            if (address >= PageSize)
            {
               // a write beyond the identification page is the lock command
               IdentPageLocked = (data[length - 1] & 0x02) != 0;
               return Ok();
            }
         }
         if (address + length > space.Length)
            return Failure(string.Format("No byte at 0x{0:X}", space.Length));
         Array.Copy(data, 0, space, address, length);
         return Ok();
      }

      public I2CApiResponse ReadData(uint address, long numPages, long pageSize, byte[] data, long timeoutMs, long delayUs)
      {
         byte[] space = SelectedSpace();
         if (space == null)
            return Nack();
         long count = numPages * pageSize;
         if (address + count > space.Length)
            return Failure(string.Format("No byte at 0x{0:X}", space.Length));
         Array.Copy(space, address, data, 0, count);
         AddToCrc(DutCrcMode.Read, data, count);
         return Ok();
      }

      public I2CApiResponse BeginWriteData(long numPages, long pageSize, long sliceSize, long sliceOffset, long delayUs, uint flags)
      {
         byte[] space = SelectedSpace();
         if (space == null)
            return Nack();
         long start = sliceOffset * pageSize, count = numPages * pageSize;
         if (space == Secondary && IdentPageLocked)
            _dataFailure = "Identification page is locked";
         else if (start + count > space.Length || count > HostData.Length)
            _dataFailure = string.Format("No byte at 0x{0:X}", space.Length);
         else
         {
            Array.Copy(HostData, 0, space, start, count);
            AddToCrc(DutCrcMode.ParallelAutoIncrement, HostData, count);
         }
         return Ok();
      }

      public I2CApiResponse BeginVerifyData(long numPages, long pageSize, long sliceSize, long sliceOffset, long delayUs, uint flags)
      {
         byte[] space = SelectedSpace();
         if (space == null)
            return Nack();
         long start = sliceOffset * pageSize, count = numPages * pageSize;
         if (start + count > space.Length || count > HostData.Length)
         {
            _dataFailure = string.Format("No byte at 0x{0:X}", space.Length);
            return Ok();
         }
         byte[] read = new byte[count];
         Array.Copy(space, start, read, 0, count);
         AddToCrc(DutCrcMode.Read, read, count);
         for (long i = 0; i < count && _dataFailure == null; i++)
         {
            if (read[i] != HostData[i])
               _dataFailure = string.Format("Compare error at 0x{0:X}: expected 0x{1:X2}, read 0x{2:X2}", start + i, HostData[i], read[i]);
         }
         return Ok();
      }

      public I2CApiResponse EndData(long timeoutMs, string operation, bool waitReady)
      {
         string failure = _dataFailure;
         _dataFailure = null;
         return failure == null ? Ok() : Failure(operation + ": " + failure);
      }
      #endregion Transfers

      #region CRC
      /// <summary>   Starts a new CRC-32 in the given mode; every caller loads 0, the start of a CRC-32.   </summary>
      public uint SetCrcLoadValue(uint value, DutCrcMode mode)
      {
         _crc.Reset();
         _crcMode = mode;
         return GetCrcResultRegisterValue();
      }

      public uint GetCrcResultRegisterValue()
      {
         return _crc.GetCurrentHashAsUInt32();
      }

      private void AddToCrc(DutCrcMode mode, byte[] data, long count)
      {
         if (_crcMode == mode)
            _crc.Append(new ReadOnlySpan<byte>(data, 0, (int)count));
      }
      #endregion CRC

      #region Helpers
      /// <summary>   The space the device select address reaches: 0xA0+n main array, 0xB0+n secondary, n = CDA bits 3-1.   </summary>
      private byte[] SelectedSpace()
      {
         if (Empty || !_powered || Main == null)
            return null;
         int offset = Cda & 0x0E;
         if (DeviceSelectAddress == 0xA0 + offset)
            return Main;
         if (DeviceSelectAddress == 0xB0 + offset)
            return Secondary;
         return null;
      }

      private I2CApiResponseFifo Nack()
      {
         return Failure(string.Format("No acknowledge at device select address 0x{0:X2}", DeviceSelectAddress));
      }

      private static I2CApiResponseFifo Failure(string message)
      {
         return new I2CApiResponseFifo { Fail = true, ResponseValue = 1, ResponseString = message };
      }

      private static I2CApiResponseFifo Ok()
      {
         return new I2CApiResponseFifo { ResponseString = "OK" };
      }
      #endregion Helpers
   }
}
