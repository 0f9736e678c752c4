// Stand-in for the programmer host's SDK (AlgoI2CPhy): the I2C engine's interface and its answers.
namespace AlgoI2CPhy
{
   public enum DutCrcMode
   {
      Off = 0,
      None = Off,
      kModeNone = Off,
      Read = 1,
      kModeRead = Read,
      ParallelAutoIncrement = 2,
      kModeWrite = ParallelAutoIncrement
   }

   public enum I2CClock { Clock_400kHz, Clock_1MHz, M24CD_I2C_CLOCK, ClockPlus }

   public enum I2CVoltage { I2C_3_3V, I2C_1_8V, I2C_VOLTAGE_1, Twop5V }

   public class I2CApiResponse
   {
      public bool Fail { get; set; }
      public uint ResponseValue { get; set; }
      public string ResponseString { get; set; }
   }

   public class I2CApiResponseFifo : I2CApiResponse
   {
      public byte[] ResponseData { get; set; }
   }

   public interface IAlgoI2CApi
   {
      I2CClock ClockSpeed { get; set; }
      byte AddressCount { get; set; }
      byte DeviceSelectAddress { get; set; }
      uint AddressIncrementSize { get; set; }
      byte WordAddressBitsInSlaveAddress { get; set; }

      void VccPowerUp(float voltage);
      void VioPowerUp(float voltage);
      void VccPowerDown();
      void VioPowerDown();
      void SetReset(bool state);
      void SetWriteControl(bool state);
      void SetPin(string pin, bool state);
      void SetAddressLines(byte lines);
      void ResetCommandInterface();
      void I2CStartStop();

      I2CApiResponseFifo ReadFifoData(uint address, uint length, long delayUs, uint flags = 0, long timeoutMs = 1000);
      I2CApiResponseFifo WriteFifoData(uint address, byte[] data, uint length, long delayUs, uint flags);
      I2CApiResponse ReadData(uint address, long numPages, long pageSize, byte[] data, long timeoutMs, long delayUs);
      I2CApiResponse BeginWriteData(long numPages, long pageSize, long sliceSize, long sliceOffset, long delayUs, uint flags);
      I2CApiResponse BeginVerifyData(long numPages, long pageSize, long sliceSize, long sliceOffset, long delayUs, uint flags);
      I2CApiResponse EndData(long timeoutMs, string operation, bool waitReady);

      uint SetCrcLoadValue(uint value, DutCrcMode mode);
      uint GetCrcResultRegisterValue();
   }
}
