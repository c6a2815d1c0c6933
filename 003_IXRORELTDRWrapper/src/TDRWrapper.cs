/*
 * Wraps one board instance of the native TDR driver. Each public call takes a static lock shared
 * by all instances, then forwards to a private static method that picks the 64-bit or 32-bit
 * P/Invoke class by process bitness. IsInitialized reflects only the outcome of the last
 * APIConnect. Configuration, reference, measurement and read calls pass caller-allocated arrays
 * whose lengths become the size arguments. Board health helpers read numbered registers through
 * AccessBoardRegister and decode the raw values, and GetBoardState reuses its last reading for
 * three seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;

namespace IXROREL.TDR.Wrapper
{
    public class TDRWrapper
    {
        #region Private Variables

        /// <summary>
        /// Written only by APIConnect, from the result of its last attempt; APIDisconnect leaves it
        /// unchanged.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Identifies the board to the driver; every driver call receives it, and register access
        /// widens it to ushort.
        /// </summary>
        private byte _instance;
        /// <summary>
        /// IntPtr.Size is 8 only in a 64-bit process, so this selects TDRWrapperX64 there and
        /// TDRWrapperX86 otherwise, fixed once for the process.
        /// </summary>
        static readonly bool Is64 = IntPtr.Size == 8;

        #endregion

        #region Properties

        public bool IsInitialized { get { return isInitialized; } }
        public int Instance { get { return _instance; } }
        public int Channel { get { return chan; } }


        #endregion

        #region Constructor
        private int chan = int.MinValue;
        /// <summary>
        /// Static, so a single monitor guards the driver for every TDRWrapper object; a call on one
        /// instance blocks calls on all others until it returns.
        /// </summary>
        private static object ConnectionLockMonitor = new object();

        public TDRWrapper(byte instance)
        {
            _instance = instance;
        }
        #endregion

        #region Private Static Function
        /// <summary>
        /// Each private static method below forwards its arguments unchanged to the class chosen by
        /// Is64, so both classes must keep matching member names and parameter lists for this file
        /// to compile.
        /// </summary>
        static bool Connect(byte instance, string IP, bool isCoherent)
        {
            return Is64 ? TDRWrapperX64.Connect(instance, IP, isCoherent) : TDRWrapperX86.Connect(instance, IP, isCoherent);
        }

        static bool ChangeIP(byte instance, string IPToChange)
        {
            return Is64 ? TDRWrapperX64.ChangeIP(instance, IPToChange) : TDRWrapperX86.ChangeIP(instance, IPToChange);
        }

        static bool ConfigureTDR(byte instance, int pulseMode, int[] channelsConfiguration, int channelsConfigurationSize,
         int averagingType, int numberOfAverages, bool aveargePosistiveNegativeTDR, double lpfCutOffFreq, double voltageAmplitude,
         ref double timeBase, ref int timeResolution, ref double frequencyBase, ref int frequencyResolution,
         bool ForceConfigureSI, bool IsTimeDomain = false, int clockMode = (int)ClockMode.Loopback)
        {
            return Is64 ? TDRWrapperX64.ConfigureTDR(instance, pulseMode, channelsConfiguration, channelsConfigurationSize, averagingType, numberOfAverages, aveargePosistiveNegativeTDR, lpfCutOffFreq, voltageAmplitude, ref timeBase, ref timeResolution, ref frequencyBase, ref frequencyResolution, ForceConfigureSI, IsTimeDomain, clockMode) :
            TDRWrapperX86.ConfigureTDR(instance, pulseMode, channelsConfiguration, channelsConfigurationSize, averagingType, numberOfAverages, aveargePosistiveNegativeTDR, lpfCutOffFreq, voltageAmplitude, ref timeBase, ref timeResolution, ref frequencyBase, ref frequencyResolution, ForceConfigureSI, IsTimeDomain, clockMode);
        }

        static bool SetAsReference(byte instance, string[] path)
        {
            // The array length is sent as the count; the public callers replace null with an empty
            // array first, since null would throw here.
            return Is64 ? TDRWrapperX64.SetAsReference(instance, path, path.Length) : TDRWrapperX86.SetAsReference(instance, path, path.Length);
        }

        static bool GetMeasurementData(byte instance, string[] path, int smoothingAverageWindowSize)
        {
            return Is64 ? TDRWrapperX64.GetMeasurementData(instance, path, path.Length, smoothingAverageWindowSize) : TDRWrapperX86.GetMeasurementData(instance, path, path.Length, smoothingAverageWindowSize);
        }

        static int ReadTDRValues(byte instance, double[][] y0Values, int size)
        {
            return Is64 ? TDRWrapperX64.ReadTDRValues(instance, y0Values, size) : TDRWrapperX86.ReadTDRValues(instance, y0Values, size);
        }

        static int ReadTDRChannel(byte instance, double[] yValues, int channelNumber, int size)
        {
            return Is64 ? TDRWrapperX64.ReadTDRChannel(instance, yValues, channelNumber, size) : TDRWrapperX86.ReadTDRChannel(instance, yValues, channelNumber, size);
        }

        static int ReadS21Values(byte instance, double[] frequencyValues, double[] y0, double[] y1, double[] y2, double[] y3, double[] y4, double[] y5, double[] y6, double[] y7, int size)
        {
            return Is64 ? TDRWrapperX64.ReadS21Values(instance, frequencyValues, y0, y1, y2, y3, y4, y5, y6, y7, size) : TDRWrapperX86.ReadS21Values(instance, frequencyValues, y0, y1, y2, y3, y4, y5, y6, y7, size);
        }

        /// <summary>
        /// Overload taking Complex rows; it maps to ReadS21ComplexValues, and
        /// APIReadS21ComplexValues reaches it through overload resolution on its Complex[][]
        /// argument.
        /// </summary>
        static int ReadS21Values(byte instance, double[] frequencyValues, Complex[][] yValues, int size)
        {
            return Is64 ? TDRWrapperX64.ReadS21ComplexValues(instance, frequencyValues, yValues, size) : TDRWrapperX86.ReadS21ComplexValues(instance, frequencyValues, yValues, size);
        }

        static int ReadS21MagValues(byte instance, double[] frequencyValues, double[][] yMagValues, int size)
        {
            return Is64 ? TDRWrapperX64.ReadS21MagValues(instance, frequencyValues, yMagValues, size) : TDRWrapperX86.ReadS21MagValues(instance, frequencyValues, yMagValues, size);
        }

        static int ReadS21PhaseValues(byte instance, double[] frequencyValues, double[][] yPhaseValues, int size)
        {
            return Is64 ? TDRWrapperX64.ReadS21PhaseValues(instance, frequencyValues, yPhaseValues, size) : TDRWrapperX86.ReadS21PhaseValues(instance, frequencyValues, yPhaseValues, size);
        }

        static bool GetTimeBase(byte instance, ref double timeBase)
        {
            return Is64 ? TDRWrapperX64.GetTimeBase(instance, ref timeBase) : TDRWrapperX86.GetTimeBase(instance, ref timeBase);
        }

        static bool ReadCalibration(byte instance, string IP, int chIndex, double lineRate, ref double A, ref double B, ref double T, ref double Tx)
        {
            return Is64 ? TDRWrapperX64.ReadCalibration(instance, IP, chIndex, lineRate, ref A, ref B, ref T, ref Tx) : TDRWrapperX86.ReadCalibration(instance, IP, chIndex, lineRate, ref A, ref B, ref T, ref Tx);
        }

        /// <summary>
        /// Unlike the others it takes the instance as ushort, so callers pass _instance widened
        /// from byte; Read_Write carries an Operation value cast to ushort.
        /// </summary>
        static bool AccessBoardRegister(ushort Instance, ushort Read_Write, ushort Index, ushort Reg, ref ushort Data)
        {
            return Is64 ? TDRWrapperX64.AccessBoardRegister(Instance, Read_Write, Index, Reg, ref Data) : TDRWrapperX86.AccessBoardRegister(Instance, Read_Write, Index, Reg, ref Data);
        }

        static int apiReadSerialNumber(byte instance, ref ulong SN)
        {
            return Is64 ? TDRWrapperX64.apiReadSerialNumber(instance, ref SN) : TDRWrapperX86.apiReadSerialNumber(instance, ref SN);
        }

        static bool GetSamplingFrequency(byte instance, ref double Fs)
        {
            return Is64 ? TDRWrapperX64.GetSamplingFrequency(instance, ref Fs) : TDRWrapperX86.GetSamplingFrequency(instance, ref Fs);
        }

        static bool GetGatingBoundaries(byte instance, int channelIndex, ref int startIndx, ref int endIndx)
        {
            return Is64 ? TDRWrapperX64.GetGatingBoundaries(instance, channelIndex, ref startIndx, ref endIndx) : TDRWrapperX86.GetGatingBoundaries(instance, channelIndex, ref startIndx, ref endIndx);
        }

        static bool SetGatingBoundaries(byte instance, int channelIndex, int startIndx, int endIndx)
        {
            return Is64 ? TDRWrapperX64.SetGatingBoundaries(instance, channelIndex, startIndx, endIndx) : TDRWrapperX86.SetGatingBoundaries(instance, channelIndex, startIndx, endIndx);
        }

        static bool Disconnect(byte instance)
        {
            return Is64 ? TDRWrapperX64.Disconnect(instance) : TDRWrapperX86.Disconnect(instance);
        }

        #endregion

        #region ENUMS

        [Serializable]
        public enum PulseMode
        {
            /// <summary>
            /// Cast to int for ConfigureTDR, so the driver receives 0 for TDR and 1 for TDT.
            /// </summary>
            TDR = 0, TDT = 1
        }

        [Serializable]
        public enum SignalCoding
        {
            Auto_Detect = 0,
            NRZ = 1,
            PAM4 = 2,
            QAM4 = 3,
            QAM16 = 4
        }

        [Serializable]
        public enum ClockMode
        {
            Bypass = 0,
            Normal = 1,
            CDR = 2,
            Loopback = 3,
            CDR_From_RX = 4,
            FaceCMA = 5,
        }

        /// <summary>
        /// Clock register numbers: members after REF_CLK_Switch count up from 0x100, so
        /// Clock_Status is 0x108. Inserting or reordering members moves every later register.
        /// </summary>
        private enum E_Clock
        {
            REF_CLK_Switch = 0x100,
            Board_Pre_Clock_Divider,
            Board_Post_Clock_Divider,
            Trigger_Out_Sel,
            Chip_Ref_Clk_Sel,
            Chip_Ref_Clk_Div,
            Clock_Register_Adr,
            Clock_Register_Data,
            Clock_Status
        }

        /// <summary>
        /// Register numbers taken from position, counting from 0: DevFirmware_REv is 9,
        /// Model_Number 12, ML4016_TempSense 16 and Board_ID 20, so the order must stay as it is.
        /// </summary>
        private enum E_DVT
        {
            FIFO_Reset,
            BootLoader_Mode,
            Port,
            EthIP_MSB,
            EthIP_LSB,
            EthMask_MSB,
            EthMask_LSB,
            EthGateway_MSB,
            EthGateway_LSB,
            DevFirmware_REv,
            EEProm_Adr,
            EEProm_Data,
            Model_Number,
            Serial_Number,
            Calibration_State,
            Calibration_Time,
            ML4016_TempSense,
            Fan_Speed,
            FPGA_PWDN,
            Low_PWR_Mode,
            Board_ID,
            Board_Name_1,
            Board_Name_2,
            Board_Name_3,
            Board_Name_4,
            Board_Name_5,
            EthMac_HSB,
            EthMac_MSB,
            EthMac_LSB,
            BW_Select,
        }

        #endregion

        public struct FWInfo
        {
            public int FWDeviceID;
            public int FWRev;
            public string DateAndTime;
        }

        #region API Functions

        /// <summary>
        /// Connect runs on a worker thread with a 5000 ms wait once it holds the lock; if it has
        /// not finished by then, the thread is aborted and false is returned. The worker holds the
        /// lock until the driver's connect returns, so every other call on any instance waits for
        /// it, even after the caller has stopped waiting. IsInitialized takes the result in both
        /// cases, so a failed reconnect clears it.
        /// </summary>
        public bool APIConnect(string IP, bool isCoherent)
        {
            // The event lets the caller wait until the worker owns the lock before starting the
            // 5000 ms join, so time spent queued behind other calls is not counted against the
            // timeout.
            using (ManualResetEvent locked = new ManualResetEvent(false))
            {
                // Stays false unless the worker's driver call has returned true by the time it is
                // read, so a timed-out attempt reports false.
                bool success = false;
                Thread t = new Thread(() => { lock (ConnectionLockMonitor) { locked.Set(); success = Connect(_instance, IP, isCoherent); } });
                t.Start();
                locked.WaitOne();
                t.Join(5000);
                if (t.IsAlive)
                {
                    t.Abort();
                    t = null;
                }
                isInitialized = success;
                return success;
            }
        }

        public bool APIChangeIP(string IPToChange)
        {
            lock (ConnectionLockMonitor)
                return ChangeIP(_instance, IPToChange);
        }

        public bool APIConfigureTDR(PulseMode pulseMode, int[] channelsConfiguration, AveragingType averagingType,
            int numberOfAverages, bool aveargePosistiveNegativeTDR, double lpfCutOffFreq, double voltageAmplitude,
            ref double timeBase, ref int timeResolution, ref double frequencyBase, ref int frequencyResolution,
            bool ForceConfigureSI = false, bool IsTimeDomain = false, ClockMode clockMode = ClockMode.Loopback)
        {
            // channelsConfiguration.Length becomes the size argument, so a null array throws
            // before the driver is reached; the ref values are passed on so the callee can write
            // them back to the caller.
            lock (ConnectionLockMonitor)
                return ConfigureTDR(_instance, (int)pulseMode, channelsConfiguration, channelsConfiguration.Length,
                    (int)averagingType, numberOfAverages, aveargePosistiveNegativeTDR, lpfCutOffFreq, voltageAmplitude, ref timeBase,
                    ref timeResolution, ref frequencyBase, ref frequencyResolution, ForceConfigureSI, IsTimeDomain, (int)clockMode);
        }

        public bool APISetAsReference(string[] path = null)
        {
            // A null list becomes an empty array, so 0 is sent as the count.
            if (path == null)
                path = new string[0];

            lock (ConnectionLockMonitor)
                return SetAsReference(_instance, path);
        }

        public bool APIGetMeasurementData(string[] paths = null, int smoothingAverageWindowSize = 5)
        {
            // Same null handling as APISetAsReference; the smoothing window defaults to 5.
            if (paths == null)
                paths = new string[0];

            lock (ConnectionLockMonitor)
                return GetMeasurementData(_instance, paths, smoothingAverageWindowSize);
        }

        public int APIReadTDRValues(ref double[][] y0Values)
        {
            // The count comes from the first row only, so y0Values needs at least one row or
            // indexing throws, and that single length is the size sent for the whole jagged array.
            // The driver's int result is returned as is.
            lock (ConnectionLockMonitor)
                return ReadTDRValues(_instance, y0Values, y0Values[0].Length);
        }

        public int APIReadTDRChannel(ref double[] yValues, int channelNumber)
        {
            // The caller's array length is the size sent, so the array must be allocated before
            // the call.
            lock (ConnectionLockMonitor)
                return ReadTDRChannel(_instance, yValues, channelNumber, yValues.Length);
        }

        public int APIReadS21Values(ref double[] frequencyValues, ref double[] y0, ref double[] y1, ref double[] y2, ref double[] y3,
            ref double[] y4, ref double[] y5, ref double[] y6, ref double[] y7)
        {
            // Only frequencyValues.Length is sent, so the same count describes every y array; the
            // ref parameters are never reassigned, so results arrive only in the arrays the caller
            // passed.
            lock (ConnectionLockMonitor)
                return ReadS21Values(_instance, frequencyValues, y0, y1, y2, y3, y4, y5, y6, y7, frequencyValues.Length);
        }

        public int APIReadS21MagValues(ref double[] frequencyValues, ref double[][] yMagValues)
        {
            // frequencyValues.Length is the only size sent, covering the frequency axis and the
            // magnitude rows alike.
            lock (ConnectionLockMonitor)
                return ReadS21MagValues(_instance, frequencyValues, yMagValues, frequencyValues.Length);
        }

        public int APIReadS21PhaseValues(ref double[] frequencyValues, ref double[][] yPhaseValues)
        {
            // Same sizing as the magnitude read: frequencyValues.Length is the only size sent.
            lock (ConnectionLockMonitor)
                return ReadS21PhaseValues(_instance, frequencyValues, yPhaseValues, frequencyValues.Length);
        }

        public int APIReadS21ComplexValues(ref double[] frequencyValues, ref Complex[][] yMagValues)
        {
            // Resolves to the Complex[][] overload of ReadS21Values, which calls
            // ReadS21ComplexValues.
            lock (ConnectionLockMonitor)
                return ReadS21Values(_instance, frequencyValues, yMagValues, frequencyValues.Length);
        }

        public bool APIGetTimeBase(ref double timeBase)
        {
            lock (ConnectionLockMonitor)
                return GetTimeBase(_instance, ref timeBase);
        }

        public bool APIReadCalibration(string IP, int chIndex, double lineRate, ref double A, ref double B, ref double T, ref double Tx)
        {
            lock (ConnectionLockMonitor)
                return ReadCalibration(_instance, IP, chIndex, lineRate, ref A, ref B, ref T, ref Tx);
        }

        public string APIReadSerialNumber()
        {
            lock (ConnectionLockMonitor)
            {
                // Starts at 0 and the driver's int return is ignored, so if nothing is written the
                // result is "0".
                ulong sn = 0;
                apiReadSerialNumber(_instance, ref sn);
                // One specific serial value is reported as 0 as well.
                if (sn == 198306130531)
                    sn = 0;
                // Formatted as lowercase hexadecimal without padding, for example 255 becomes
                // "ff".
                return sn.ToString("x");
            }
        }

        /// <summary>
        /// Snapshot returned by GetBoardSettings; Temperature_sensor holds sensor 0 only.
        /// </summary>
        [Serializable]
        public struct BoardSettings
        {
            public int BoardId;
            public int Temperature_sensor;
            public double FirmwareRev;
            public string serialNumber;
            public int board_Model_Number;
            public bool IsUsingNewSiLab;
        }

        /// <summary>
        /// Snapshot built by GetBoardState and reused while younger than BoardStateCacheTime.
        /// </summary>
        [Serializable]
        public struct BoardState
        {
            public int BoardId;
            public int Temperature_sensor0;
            public int Temperature_sensor1;
            public int Temperature_sensor2;
            public int Temperature_sensor3;
            public bool LOL_SiLab;
            public bool LOS_Clk;
            public bool IsUsingNewSiLab;
            public double FirmwareRev;
            public string serialNumber;
            public int board_Model_Number;
        }

        /// <summary>
        /// Keyed by capture time; GetBoardState replaces it with a fresh one-entry dictionary on
        /// every refresh, so it holds at most one reading.
        /// </summary>
        private Dictionary<DateTime, BoardState> BoardStateCache = new Dictionary<DateTime, BoardState>();
        /// <summary>
        /// Three seconds: a reading taken 2 s ago is returned again, while one 4 s old causes a new
        /// set of register reads.
        /// </summary>
        private TimeSpan BoardStateCacheTime = new TimeSpan(0, 0, 3);
        /// <summary>
        /// Not cached: each call reads board info, sensor 0, firmware revision and serial number
        /// anew, each helper taking the lock on its own, so other threads' driver calls can fall
        /// between them.
        /// </summary>
        public BoardSettings GetBoardSettings()
        {
            BoardSettings settings = new BoardSettings();
            GetBoardInfo(ref settings.BoardId, ref settings.board_Model_Number, ref settings.IsUsingNewSiLab);
            settings.Temperature_sensor = GetTemperature(0);
            settings.FirmwareRev = GetFirmwareRev();
            settings.serialNumber = APIReadSerialNumber();
            return settings;
        }

        public BoardState GetBoardState()
        {
            // Any entry younger than BoardStateCacheTime is returned without touching the board.
            var caches = this.BoardStateCache.Where(c => DateTime.Now.Subtract(c.Key) < this.BoardStateCacheTime).Select(c => c.Value).ToArray();
            if (caches.Length > 0)
                return caches[0];

            // On a cache miss all four temperature sensors and the lock status are read, again
            // with the lock taken per helper rather than for the whole sequence.
            BoardState boardState = new BoardState();
            GetBoardInfo(ref boardState.BoardId, ref boardState.board_Model_Number, ref boardState.IsUsingNewSiLab);
            GetLocksStatus(ref boardState.LOL_SiLab, ref boardState.LOS_Clk);
            boardState.Temperature_sensor0 = GetTemperature(0);
            boardState.Temperature_sensor1 = GetTemperature(1);
            boardState.Temperature_sensor2 = GetTemperature(2);
            boardState.Temperature_sensor3 = GetTemperature(3);
            boardState.FirmwareRev = GetFirmwareRev();
            boardState.serialNumber = APIReadSerialNumber();

            // The new reading is stored under the current time, which starts its three-second
            // lifetime.
            this.BoardStateCache = new Dictionary<DateTime, BoardState>();
            this.BoardStateCache[DateTime.Now] = boardState;
            return boardState;
        }

        public int GetTemperature(int sensorNumber)
        {
            ushort temperature = 0;
            lock (ConnectionLockMonitor)
            {
                // The sensor number is sent as the register index; the raw 16-bit value is
                // returned unconverted, and a failed read gives 0, indistinguishable from a
                // reading of 0.
                if (AccessBoardRegister(_instance, (ushort)Operation.Read, (ushort)sensorNumber, (ushort)E_DVT.ML4016_TempSense, ref temperature))
                    return temperature;
                return 0;
            }
        }

        public void GetLocksStatus(ref bool LOL_SiLab, ref bool LOS_Clk)
        {
            ushort status = 0;
            lock (ConnectionLockMonitor)
            {
                // Reads Clock_Status (0x108) at index 0x02.
                if (AccessBoardRegister(_instance, (ushort)Operation.Read, 0x02, (ushort)E_Clock.Clock_Status, ref status))
                {
                    // LOS_Clk reports whether the read succeeded, not a status bit; LOL_SiLab is
                    // bit 0, so status 0x5 gives true and 0x4 gives false.
                    LOS_Clk = true;
                    LOL_SiLab = ((status & 0x1) == 0x1);
                }
                else
                {
                    LOS_Clk = false;
                    LOL_SiLab = false;
                }
            }
        }

        public void GetBoardInfo(ref int BoardId, ref int board_Model_Number, ref bool IsUsingNewSiLab)
        {
            ushort data = 0;
            ushort dataMN = 0;
            lock (ConnectionLockMonitor)
            {
                if (AccessBoardRegister(_instance, (ushort)Operation.Read, 0, (ushort)E_DVT.Board_ID, ref data))
                {
                    // Values under 10000 are used as the id directly, for example 4203 stays 4203.
                    IsUsingNewSiLab = data < 10000;
                    if (IsUsingNewSiLab)
                        BoardId = data;
                    else
                        BoardId = (data >> 8) * 100 + (data & 0xFF);

                    // This read's result is not checked; if it fails dataMN keeps 0 and the model
                    // number is reported as 0.
                    AccessBoardRegister(_instance, (ushort)Operation.Read, 0, (ushort)E_DVT.Model_Number, ref dataMN);
                    board_Model_Number = dataMN;
                }
                else
                {
                    // The id becomes -1, and board_Model_Number keeps whatever value the caller
                    // passed in.
                    IsUsingNewSiLab = false;
                    BoardId = -1;
                }
            }
        }

        public double GetFirmwareRev()
        {
            ushort data = 0;
            lock (ConnectionLockMonitor)
            {
                if (AccessBoardRegister(_instance, (ushort)Operation.Read, 0, (ushort)E_DVT.DevFirmware_REv, ref data))
                    return (double)data / 10;
            }
            return 0;
        }

        public bool AccessDaughterCardRegister(Operation op, ushort address, ref ushort data)
        {
            // The address is written to register 32 first, so the following access through
            // register 33 targets it. Reversing the two calls would use the previous address.
            // Both run under the lock, and false tells that either of them failed.
            lock (ConnectionLockMonitor)
                return AccessBoardRegister(_instance, (ushort)Operation.Write, 0, 32, ref address)
                    && AccessBoardRegister(_instance, (ushort)op, 0, 33, ref data);
        }

        public bool APIGetSamplingFrequency(ref double Fs)
        {
            lock (ConnectionLockMonitor)
                return GetSamplingFrequency(_instance, ref Fs);
        }

        public bool APIGetGatingBoundaries(int channelIndex, ref int startIndx, ref int endIndx)
        {
            lock (ConnectionLockMonitor)
                return GetGatingBoundaries(_instance, channelIndex,ref startIndx, ref endIndx);
        }

        public bool APISetGatingBoundaries(int channelIndex, int startIndx, int endIndx)
        {
            // Start and end indices are sent as given, with no range check here.
            lock (ConnectionLockMonitor)
                return SetGatingBoundaries(_instance, channelIndex, startIndx, endIndx);
        }

        public bool APIDisconnect()
        {
            // IsInitialized is not reset here; it changes only on the next APIConnect.
            lock (ConnectionLockMonitor)
                return Disconnect(_instance);
        }
        #endregion
    }
}
