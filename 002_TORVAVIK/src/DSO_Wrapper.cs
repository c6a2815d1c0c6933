/*
 * Drives a measurement scope through native bindings, one scope instance per object. Each private
 * method calls DSO_Wrapper64 in a 64-bit process and DSO_Wrapper86 otherwise, passing the object's
 * instance byte. The public API methods forward to those private methods while holding a lock on
 * one static object, so native calls from all wrapper objects run one at a time. APIConnectToDSO
 * records the host and an optional channel and sets IsInitialized, and APICaptureAndMeasure reuses
 * that channel. Board-level values are read through AccessBoardRegister, and GetBoardState bundles
 * four such reads behind a cache that lasts three seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace TORVAVIK
{
 /// <summary>
 /// Per-object state is the instance byte, host, channel, connect result and board-state cache. The
 /// lock is static, so two objects bound to different instances still never call into the bindings
 /// at the same time.
 /// </summary>
 public class DSO_Wrapper
 {
  /// <summary>
  /// Sequential layout with the Ansi charset means that if this struct is marshalled, DateAndTime
  /// travels as a pointer to an ANSI string, not as an inline character buffer.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct FWInfo
  {
   public Int32 FWDeviceID;
   public Int32 FWRev;
   public string DateAndTime;
  }

  /// <summary>
  /// GetBoardState fills this struct from four separate register reads, and the cache returns
  /// copies of it.
  /// </summary>
  [System.Serializable]
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct BoardState
  {
   /// <summary>
   /// Holds the decoded board id from GetBoardIdAndSiLab, or -1 when the register read fails.
   /// </summary>
   public int BoardId;
   public int Temperature;
   /// <summary>
   /// True when bit 0 of the clock status register is set. It is false both when that bit is clear
   /// and when the read fails.
   /// </summary>
   public bool LOL_SiLab;
   /// <summary>
   /// Set by the code to true when the clock status read succeeds and to false when it fails,
   /// whatever the name suggests.
   /// </summary>
   public bool LOS_Clk;
   public bool IsUsingNewSiLab;
   /// <summary>
   /// Holds the raw firmware register value divided by 10, or 0 when the read fails.
   /// </summary>
   public double FirmwareRev;
  }

  /// <summary>
  /// These are register numbers for AccessBoardRegister. In this class GetLocksStatus reads
  /// Clock_Status with index 0x2.
  /// </summary>
  private enum E_Clock : int
  {
   REF_CLK_Switch = 0x100,
   Board_Pre_Clock_Divider = 0x101,
   Board_Post_Clock_Divider = 0x102,
   Trigger_Out_Sel = 0x103,
   Chip_Ref_Clk_Sel = 0x104,
   Chip_Ref_Clk_Div = 0x105,
   Clock_Register_Adr = 0x106,
   Clock_Register_Data = 0x107,
   Clock_Status = 0x108
  }

  /// <summary>
  /// These are register numbers read with index 0. GetBoardIdAndSiLab, GetTemperature and
  /// GetFirmwareRev use Board_ID, ML4016_TempSense and DevFirmware_REv.
  /// </summary>
  private enum E_DVT : int
  {
   FIFO_Reset = 0, //read/write
   BootLoader_Mode = 1,
   Port = 2,	//read/write
   EthIP_MSB = 3,	//read/write
   EthIP_LSB = 4,	//read/write
   EthMask_MSB = 5,//read/write
   EthMask_LSB = 6,//read/write
   EthGateway_MSB = 7,	//read/write
   EthGateway_LSB = 8,	//read/write
   DevFirmware_REv = 9,	//read only
   EEProm_Adr = 10,
   EEProm_Data = 11,
   Model_Number = 12,
   Serial_Number = 13,
   Calibration_State = 14,
   Calibration_Time = 15,
   ML4016_TempSense = 16,
   Fan_Speed = 17,
   FPGA_PWDN = 18,
   Low_PWR_Mode = 19,
   Board_ID = 20,
   Board_Name_1 = 21,
   Board_Name_2 = 22,
   Board_Name_3 = 23,
   Board_Name_4 = 24,
   Board_Name_5 = 25,
   EthMac_HSB = 26,  //read/write
   EthMac_MSB = 27,
   EthMac_LSB = 28,
   BW_Select = 29
  }

  /// <summary>
  /// APIConfigureDSO casts the chosen member to int before passing it on, so the callee receives
  /// the number and not the name. Renumbering a member changes what is sent.
  /// </summary>
  [System.Serializable]
  public enum SignalCoding : int
  {
   Auto_Detect = 0,
   NRZ = 1, PAM4 = 2, QAM4 = 3, QAM16 = 4
  }

  /// <summary>
  /// Like SignalCoding, this is sent to ConfigureDSO as its int value, so the explicit numbers must
  /// stay as they are.
  /// </summary>
  [System.Serializable]
  public enum ClockMode : int
  {
   Bypass = 0,
   Normal = 1,
   CDR = 2,
   Loopback = 3,
   CDR_From_RX = 4,
   FaceCMA = 5
  }

  /// <summary>
  /// Only APIConnectToDSO writes this flag, setting it to the connect result. APIDisconnect leaves
  /// it unchanged.
  /// </summary>
  private bool isInitialized = false;
  public bool IsInitialized
  {
   get
   {
    return isInitialized;
   }
  }

  /// <summary>
  /// This returns the instance byte widened to int.
  /// </summary>
  public int Instance
  {
   get
   {
    return _instance;
   }
  }

  /// <summary>
  /// Returns the part before the first colon of the last string given to APIConnectToDSO, and is
  /// empty before any connect.
  /// </summary>
  public string IP
  {
   get
   {
    return ip;
   }
  }

  /// <summary>
  /// int.MinValue here means no channel has been fixed yet. See APICaptureAndMeasure for how it
  /// becomes fixed.
  /// </summary>
  public int Channel
  {
   get
   {
    return chan;
   }
  }

  byte _instance = 0;
  /// <summary>
  /// This field is set either from a ":channel" suffix at connect or by the first
  /// APICaptureAndMeasure. Once set, no code in this class resets it to the sentinel.
  /// </summary>
  int chan = int.MinValue;
  string ip = "";
  /// <summary>
  /// Stores the instance byte that every later native call from this object carries.
  /// </summary>
  public DSO_Wrapper(byte instance)
  {
   _instance = instance;
  }

  /// <summary>
  /// Shared by all objects of this class. Every public API method except Get_TORVAVIK_API_Revision
  /// takes it around its native calls, directly or through the helpers it calls.
  /// </summary>
  static object ConnectionLockMonitor = new object();

  /// <summary>
  /// Evaluated once when the type initializes. IntPtr.Size is 8 only in a 64-bit process, and that
  /// picks which binding class every private method calls.
  /// </summary>
  static readonly bool Is64 = IntPtr.Size == 8;

  /// <summary>
  /// Keyed by the time of the read. GetBoardState replaces the dictionary before adding, so it
  /// never holds more than one entry.
  /// </summary>
  Dictionary<DateTime, BoardState> BoardStateCache = new Dictionary<DateTime, BoardState>();
  /// <summary>
  /// An entry younger than this span, three seconds, is returned without touching the hardware.
  /// </summary>
  TimeSpan BoardStateCacheTime = new TimeSpan(0, 0, 3);

  /// <summary>
  /// None of the private binding methods take the lock themselves, so each caller must hold
  /// ConnectionLockMonitor. The file count travels separately from the array; APIConnectToDSO
  /// passes its length, or 0 when the array is null.
  /// </summary>
  bool ConnectToDSO(byte instance, string dsoIP, bool isOpticalDevice, int opticalWavelength, string[] simulationFiles, int numSimFiles)
  {
   return Is64 ? DSO_Wrapper64.ConnectToDSO(instance, dsoIP, isOpticalDevice, opticalWavelength, simulationFiles, numSimFiles)
    : DSO_Wrapper86.ConnectToDSO(instance, dsoIP, isOpticalDevice, opticalWavelength, simulationFiles, numSimFiles);
  }

  bool ConfigureApplication(byte instance, string saveConfig, string saveData, bool saveStatistics, bool saveDataFlag, bool statisticsPrint, bool eyePrint, double exportDcaFormat)
  {
   return Is64 ? DSO_Wrapper64.ConfigureApplication(instance, saveConfig, saveData, saveStatistics, saveDataFlag, statisticsPrint, eyePrint, exportDcaFormat)
    : DSO_Wrapper86.ConfigureApplication(instance, saveConfig, saveData, saveStatistics, saveDataFlag, statisticsPrint, eyePrint, exportDcaFormat);
  }

  /// <summary>
  /// Because samplingFreq is passed by ref, any value the callee writes to it reaches the caller of
  /// APIConfigureDSO.
  /// </summary>
  bool ConfigureDSO(byte instance, double lineRateInput, int packetCountInput, int patternLengthInput, bool wanderOn, bool ptbResampling, int clockMode, double clockInput, double nrzWindowStartInput, double nrzWindowsEndInput, bool configureDSO, int samplingFrequencyIndexInput, double attenuatorCompensationDB, double totalJitterTargetBER, double deviceIntrinsicJitterFemtoSec, double dJCorrection, double rJrmsCorrection, bool isFilterPjAtSource, int percentUIforLevel, ref double samplingFreq, int signalCoding, int rtBERpercent, int ptbSamplesPerBit, bool isHighRangeAopReading, int cdrChannelIdx, double stdDeviceTotalNoiseCalibration, bool isOpticalAutomaticSwitch, double opticalThresholdSwitch, bool applyBesselThomson, double BTcutoff)
  {
   return Is64 ? DSO_Wrapper64.ConfigureDSO(instance, lineRateInput, packetCountInput, patternLengthInput, wanderOn, ptbResampling, clockMode, clockInput, nrzWindowStartInput, nrzWindowsEndInput, configureDSO,
    samplingFrequencyIndexInput, attenuatorCompensationDB, totalJitterTargetBER, deviceIntrinsicJitterFemtoSec, dJCorrection, rJrmsCorrection, isFilterPjAtSource, percentUIforLevel, ref samplingFreq, signalCoding,
    rtBERpercent, ptbSamplesPerBit, isHighRangeAopReading, cdrChannelIdx, stdDeviceTotalNoiseCalibration, isOpticalAutomaticSwitch, opticalThresholdSwitch, applyBesselThomson, BTcutoff)
    : DSO_Wrapper86.ConfigureDSO(instance, lineRateInput, packetCountInput, patternLengthInput, wanderOn, ptbResampling, clockMode, clockInput, nrzWindowStartInput, nrzWindowsEndInput, configureDSO,
    samplingFrequencyIndexInput, attenuatorCompensationDB, totalJitterTargetBER, deviceIntrinsicJitterFemtoSec, dJCorrection, rJrmsCorrection, isFilterPjAtSource, percentUIforLevel, ref samplingFreq, signalCoding,
    rtBERpercent, ptbSamplesPerBit, isHighRangeAopReading, cdrChannelIdx, stdDeviceTotalNoiseCalibration, isOpticalAutomaticSwitch, opticalThresholdSwitch, applyBesselThomson, BTcutoff);
  }

  bool ConfigureEyeMeasurements(byte instance, bool doTopMeasurements, bool doBaseMeasurements, bool doMin, bool doMax, bool doRiseTime, bool doFallTime, bool doPeakToPeak, bool doEyeAmplitude, bool doEyeHeight, bool doEyeWidth, bool doCrossingPercentage, bool doJitter, bool doSNR, bool doVEC, bool doTDEC)
  {
   return Is64 ? DSO_Wrapper64.ConfigureEyeMeasurements(instance, doTopMeasurements, doBaseMeasurements, doMin, doMax, doRiseTime, doFallTime, doPeakToPeak, doEyeAmplitude, doEyeHeight, doEyeWidth, doCrossingPercentage, doJitter, doSNR, doVEC, doTDEC)
    : DSO_Wrapper86.ConfigureEyeMeasurements(instance, doTopMeasurements, doBaseMeasurements, doMin, doMax, doRiseTime, doFallTime, doPeakToPeak, doEyeAmplitude, doEyeHeight, doEyeWidth, doCrossingPercentage, doJitter, doSNR, doVEC, doTDEC);
  }

  bool ConfigurePatternMeasurements(byte instance, bool doRJ, bool doDJ, bool doRiseTimePattern, bool doFallTimePattern, bool doPreEmphasisHeight, bool doPreEmphasisWidth, bool doDeEmphasisHeight, bool doDeEmphasisWidth, bool doNoise, string RestrictRiseTime, string RestrictFallTime, bool doVMA, double selectedVmaStart, bool dodebugber, bool CheckPRBSValidity, bool doTotalHarmonicDistortion, bool doPhaeShiftDelay)
  {
   return Is64 ? DSO_Wrapper64.ConfigurePatternMeasurements(instance, doRJ, doDJ, doRiseTimePattern, doFallTimePattern, doPreEmphasisHeight, doPreEmphasisWidth, doDeEmphasisHeight, doDeEmphasisWidth, doNoise, RestrictRiseTime, RestrictFallTime, doVMA, selectedVmaStart, dodebugber, CheckPRBSValidity, doTotalHarmonicDistortion, doPhaeShiftDelay)
    : DSO_Wrapper86.ConfigurePatternMeasurements(instance, doRJ, doDJ, doRiseTimePattern, doFallTimePattern, doPreEmphasisHeight, doPreEmphasisWidth, doDeEmphasisHeight, doDeEmphasisWidth, doNoise, RestrictRiseTime, RestrictFallTime, doVMA, selectedVmaStart, dodebugber, CheckPRBSValidity, doTotalHarmonicDistortion, doPhaeShiftDelay);
  }

  bool ConfigurePam4Measurements(byte instance, bool doVerticalEyeHeights, bool doHorizontalEyeWidths, bool doVerticalEyeClosure, bool doVerticalEyeHeights_By_BER, bool doHorizontalEyeWidths_By_BER)
  {
   return Is64 ? DSO_Wrapper64.ConfigurePam4Measurements(instance, doVerticalEyeHeights, doHorizontalEyeWidths, doVerticalEyeClosure, doVerticalEyeHeights_By_BER, doHorizontalEyeWidths_By_BER)
    : DSO_Wrapper86.ConfigurePam4Measurements(instance, doVerticalEyeHeights, doHorizontalEyeWidths, doVerticalEyeClosure, doVerticalEyeHeights_By_BER, doHorizontalEyeWidths_By_BER);
  }

  bool ConfigureMaskMeasurements(byte instance, bool doMaxMargin, double targetFailingPointsHitRatio, int maskMarginPercentage, double x1, double x2, double x3, double x4, double x5, double x6, bool maskYAsPercentage, double y0, double y1, double y2, double y3, double y4, double y5, double y6, bool EnableY3Y4)
  {
   return Is64 ? DSO_Wrapper64.ConfigureMaskMeasurements(instance, doMaxMargin, targetFailingPointsHitRatio, maskMarginPercentage, x1, x2, x3, x4, x5, x6, maskYAsPercentage, y0, y1, y2, y3, y4, y5, y6, EnableY3Y4)
    : DSO_Wrapper86.ConfigureMaskMeasurements(instance, doMaxMargin, targetFailingPointsHitRatio, maskMarginPercentage, x1, x2, x3, x4, x5, x6, maskYAsPercentage, y0, y1, y2, y3, y4, y5, y6, EnableY3Y4);
  }

  bool ConfigureFilters(byte instance, int ptbResolution, string filtersFile)
  {
   return Is64 ? DSO_Wrapper64.ConfigureFilters(instance, ptbResolution, filtersFile)
    : DSO_Wrapper86.ConfigureFilters(instance, ptbResolution, filtersFile);
  }

  bool ConfigureS21(byte instance, string s21ConfigFile, bool saveS2p, bool doLossAtNyquist, bool doS21Mask, string s21MaskFile, bool doThreeDbPointHz)
  {
   return Is64 ? DSO_Wrapper64.ConfigureS21(instance, s21ConfigFile, saveS2p, doLossAtNyquist, doS21Mask, s21MaskFile, doThreeDbPointHz)
    : DSO_Wrapper86.ConfigureS21(instance, s21ConfigFile, saveS2p, doLossAtNyquist, doS21Mask, s21MaskFile, doThreeDbPointHz);
  }

  bool ClearFilters(byte instance)
  {
   return Is64 ? DSO_Wrapper64.ClearFilters(instance) : DSO_Wrapper86.ClearFilters(instance);
  }

  /// <summary>
  /// The chIndex value received here has already been replaced by the stored channel whenever
  /// APICaptureAndMeasure has one.
  /// </summary>
  bool CaptureAndMeasure(byte instance, int chIndex, int acquisitionCountInput, int accumulateNumPoints)
  {
   return Is64 ? DSO_Wrapper64.CaptureAndMeasure(instance, chIndex, acquisitionCountInput, accumulateNumPoints)
    : DSO_Wrapper86.CaptureAndMeasure(instance, chIndex, acquisitionCountInput, accumulateNumPoints);
  }

  /// <summary>
  /// This fills the caller's array in place. The public callers decide its length: the dictionary
  /// overload sizes it to the number of E_MEAS values.
  /// </summary>
  bool GetResults(byte instance, double[] results)
  {
   return Is64 ? DSO_Wrapper64.GetResults(instance, results) : DSO_Wrapper86.GetResults(instance, results);
  }

  bool GetResultsMax(byte instance, double[] results)
  {
   return Is64 ? DSO_Wrapper64.GetResultsMax(instance, results) : DSO_Wrapper86.GetResultsMax(instance, results);
  }

  bool GetResultsMin(byte instance, double[] results)
  {
   return Is64 ? DSO_Wrapper64.GetResultsMin(instance, results) : DSO_Wrapper86.GetResultsMin(instance, results);
  }

  bool GetResultsStd(byte instance, double[] results)
  {
   return Is64 ? DSO_Wrapper64.GetResultsStd(instance, results) : DSO_Wrapper86.GetResultsStd(instance, results);
  }

  bool GetResultsLatest(byte instance, double[] results)
  {
   return Is64 ? DSO_Wrapper64.GetResultsLatest(instance, results) : DSO_Wrapper86.GetResultsLatest(instance, results);
  }

  bool DeSkewQAMChannels(byte instance, int additionalSkew)
  {
   return Is64 ? DSO_Wrapper64.DeSkewQAMChannels(instance, additionalSkew) : DSO_Wrapper86.DeSkewQAMChannels(instance, additionalSkew);
  }

  /// <summary>
  /// The size argument is the declared capacity of both arrays. The public callers take it from the
  /// x array's length, and the returned int goes back to them unchanged.
  /// </summary>
  int ReadPatternData(byte instance, double[] xEyeValues, double[] yEyeValues, int size)
  {
   return Is64 ? DSO_Wrapper64.ReadPatternData(instance, xEyeValues, yEyeValues, size) : DSO_Wrapper86.ReadPatternData(instance, xEyeValues, yEyeValues, size);
  }

  int ReadEyeData(byte instance, double[] xEyeValues, double[] yEyeValues, int size)
  {
   return Is64 ? DSO_Wrapper64.ReadEyeData(instance, xEyeValues, yEyeValues, size) : DSO_Wrapper86.ReadEyeData(instance, xEyeValues, yEyeValues, size);
  }

  int ReadQAMData(byte instance, double[] xEyeValues, double[] y0EyeValues, double[] y1EyeValues, double[] y2EyeValues, double[] y3EyeValues, int size)
  {
   return Is64 ? DSO_Wrapper64.ReadQAMData(instance, xEyeValues, y0EyeValues, y1EyeValues, y2EyeValues, y3EyeValues, size) : DSO_Wrapper86.ReadQAMData(instance, xEyeValues, y0EyeValues, y1EyeValues, y2EyeValues, y3EyeValues, size);
  }

  int ReadS21Data(byte instance, double[] frequencies, double[] magnitudes, double[] rPhases, int size)
  {
   return Is64 ? DSO_Wrapper64.ReadS21Data(instance, frequencies, magnitudes, rPhases, size) : DSO_Wrapper86.ReadS21Data(instance, frequencies, magnitudes, rPhases, size);
  }

  bool WriteScopeCalibration(byte instance, string IP, int chIndex, bool isOptical, int opticalWaveLength, double A, double B)
  {
   return Is64 ? DSO_Wrapper64.WriteScopeCalibration(instance, IP, chIndex, isOptical, opticalWaveLength, A, B)
    : DSO_Wrapper86.WriteScopeCalibration(instance, IP, chIndex, isOptical, opticalWaveLength, A, B);
  }

  bool ReadScopeCalibration(byte instance, string IP, int chIndex, bool isOptical, int opticalWaveLength, ref double A, ref double B)
  {
   return Is64 ? DSO_Wrapper64.ReadScopeCalibration(instance, IP, chIndex, isOptical, opticalWaveLength, ref A, ref B)
    : DSO_Wrapper86.ReadScopeCalibration(instance, IP, chIndex, isOptical, opticalWaveLength, ref A, ref B);
  }

  bool WriteOpticalCalibration(byte instance, string IP, int chIndex, bool isOptical, int opticalWaveLength, double A, double B, double aopHigh_A, double aopHigh_B, double aopLow_A, double aopLow_B)
  {
   return Is64 ? DSO_Wrapper64.WriteOpticalCalibration(instance, IP, chIndex, isOptical, opticalWaveLength, A, B, aopHigh_A, aopHigh_B, aopLow_A, aopLow_B)
    : DSO_Wrapper86.WriteOpticalCalibration(instance, IP, chIndex, isOptical, opticalWaveLength, A, B, aopHigh_A, aopHigh_B, aopLow_A, aopLow_B);
  }

  bool ReadOpticalCalibration(byte instance, string IP, int chIndex, bool isOptical, int opticalWaveLength, ref double A, ref double B, ref double aopHigh_A, ref double aopHigh_B, ref double aopLow_A, ref double aopLow_B)
  {
   return Is64 ? DSO_Wrapper64.ReadOpticalCalibration(instance, IP, chIndex, isOptical, opticalWaveLength, ref A, ref B, ref aopHigh_A, ref aopHigh_B, ref aopLow_A, ref aopLow_B)
    : DSO_Wrapper86.ReadOpticalCalibration(instance, IP, chIndex, isOptical, opticalWaveLength, ref A, ref B, ref aopHigh_A, ref aopHigh_B, ref aopLow_A, ref aopLow_B);
  }

  /// <summary>
  /// Callers cast Operation to the Read_Write value. Data carries the value to write for writes,
  /// and the caller reads the result back from it for reads.
  /// </summary>
  bool AccessBoardRegister(UInt16 Instance, UInt16 Read_Write, UInt16 Index, UInt16 Reg, ref UInt16 Data)
  {
   return Is64 ? DSO_Wrapper64.AccessBoardRegister(Instance, Read_Write, Index, Reg, ref Data)
    : DSO_Wrapper86.AccessBoardRegister(Instance, Read_Write, Index, Reg, ref Data);
  }

  /// <summary>
  /// APIReadSerialNumber discards the int this returns and formats whatever SN holds afterwards.
  /// </summary>
  int apiReadSerialNumber(byte instance, ref UInt64 SN)
  {
   return Is64 ? DSO_Wrapper64.apiReadSerialNumber(instance, ref SN) : DSO_Wrapper86.apiReadSerialNumber(instance, ref SN);
  }

  bool apiEnableCmaDeembedding(byte instance, bool deembedConnector, bool deembedHost)
  {
   return Is64 ? DSO_Wrapper64.apiEnableCmaDeembedding(instance, deembedConnector, deembedHost) : DSO_Wrapper86.apiEnableCmaDeembedding(instance, deembedConnector, deembedHost);
  }

  int ReadMaskFailingPoints(byte instance, double[] xValues, double[] yValues, int size)
  {
   return Is64 ? DSO_Wrapper64.ReadMaskFailingPoints(instance, xValues, yValues, size) : DSO_Wrapper86.ReadMaskFailingPoints(instance, xValues, yValues, size);
  }

  /// <summary>
  /// This forwards the object's _instance field rather than the instance parameter. Its only caller
  /// passes that same field, so both values match.
  /// </summary>
  int GetScopeMeasurementsProperties(byte instance, double[] xPreEmphasisPositiveStart, double[] xPreEmphasisPositiveEnd, ref double startPositivePreEmphasis, ref int xPreEmphasisSize, double[] xPostEmphasisPositiveStart, double[] xPostEmphasisPositiveEnd, ref double startNegativePreEmphasis, ref int xPostEmphasisSize, ref double topFirstX,
       ref double topLastX, ref double baseFirstX, ref double baseLastX, double[] xRiseFallAtHighPercentage, double[] xRiseFallAtLowPercentage, ref int RiseFallSize, ref double crossingYLow, ref double crossingYMid, ref double crossingYUpp, ref double EyeWidthStartX, ref double EyeWidthEndX)
  {
   return Is64 ? DSO_Wrapper64.GetScopeMeasurementsProperties(_instance, xPreEmphasisPositiveStart, xPreEmphasisPositiveEnd, ref startPositivePreEmphasis, ref xPreEmphasisSize, xPostEmphasisPositiveStart, xPostEmphasisPositiveEnd,
                  ref startNegativePreEmphasis, ref xPostEmphasisSize, ref topFirstX, ref topLastX, ref baseFirstX, ref baseLastX, xRiseFallAtHighPercentage, xRiseFallAtLowPercentage, ref RiseFallSize, ref crossingYLow, ref crossingYMid, ref crossingYUpp, ref EyeWidthStartX, ref EyeWidthEndX)
    : DSO_Wrapper86.GetScopeMeasurementsProperties(_instance, xPreEmphasisPositiveStart, xPreEmphasisPositiveEnd, ref startPositivePreEmphasis, ref xPreEmphasisSize, xPostEmphasisPositiveStart, xPostEmphasisPositiveEnd,
                                                  ref startNegativePreEmphasis, ref xPostEmphasisSize, ref topFirstX, ref topLastX, ref baseFirstX, ref baseLastX, xRiseFallAtHighPercentage, xRiseFallAtLowPercentage, ref RiseFallSize, ref crossingYLow, ref crossingYMid, ref crossingYUpp, ref EyeWidthStartX, ref EyeWidthEndX);
  }

  double GetEyeCenterXInUI_Unaligned(byte instance)
  {
   return Is64 ? DSO_Wrapper64.GetEyeCenterXInUI_Unaligned(instance) : DSO_Wrapper86.GetEyeCenterXInUI_Unaligned(instance);
  }

  bool DisconnectFromDSO(byte instance)
  {
   return Is64 ? DSO_Wrapper64.DisconnectFromDSO(instance) : DSO_Wrapper86.DisconnectFromDSO(instance);
  }

  /// <summary>
  /// Accepts either a plain host or "host:channel". For "scope:3", ip becomes "scope" and chan
  /// becomes 3. A non-numeric suffix makes Convert.ToInt32 throw before any native call. Without a
  /// suffix, chan keeps whatever value it had before.
  /// </summary>
  public bool APIConnectToDSO(string dsoIP, bool isOptical = false, int opticalWaveLength = 850, string[] simulationFiles = null)
  {
   // RemoveEmptyEntries makes "scope::3" split the same way as "scope:3". An empty or all-colon
   // string leaves no entries, so args[0] throws IndexOutOfRangeException.
   string[] args = dsoIP.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
   dsoIP = args[0];
   ip = args[0];
   if (args.Length > 1)
    chan = Convert.ToInt32(args[1]);

   // The worker thread holds the static lock for the whole native connect, so calls from every
   // other wrapper object wait behind a slow connect, even after the caller has stopped waiting.
   using (var locked = new ManualResetEvent(false))
   {
    // Starts false so that a connect that has not returned by the timeout is reported as failed.
    bool ok = false;
    // The connect call runs on a worker thread so that an unresponsive scope cannot block the
    // caller for more than about 5 seconds once the lock is taken. If the thread has not finished
    // by then, ok is still false and the connection counts as failed.
    var t = new Thread(() => { lock (ConnectionLockMonitor) { locked.Set(); ok = ConnectToDSO(_instance, dsoIP, isOptical, opticalWaveLength, simulationFiles, simulationFiles == null ? 0 : simulationFiles.Length); } });
    t.Start();
    // This wait has no timeout. It returns only once the worker holds the lock, so the 5-second
    // Join below measures the connect itself and not time spent behind other wrapper calls.
    locked.WaitOne();
    t.Join(5000);
    if (t.IsAlive)
    {
     t.Abort();
     t = null;
    }
    // The flag is overwritten on every attempt, so a failed or timed-out reconnect clears an
    // earlier success.
    isInitialized = ok;
    return ok;
   }
  }

  /// <summary>
  /// Both enums are cast to int here; the remaining arguments pass through unchanged.
  /// </summary>
  public bool APIConfigureDSO(double lineRateInput, int packetCountInput, int patternLengthInput, bool wanderOn, bool ptbResampling, ClockMode clockMode, double clockInput, double nrzWindowStartInput, double nrzWindowsEndInput, bool configureDSO, int samplingFrequencyIndexInput, double attenuatorCompensationDB, double totalJitterTargetBER, double deviceIntrinsicJitterFemtoSec, double dJCorrection, double rJrmsCorrection, bool isFilterPjAtSource, int percentUIforLevels, ref double samplingFrequency, SignalCoding signalCoding, int rtBERpercent, int ptbSamplesPerBit, bool isHighRangeAopReading, int cdrChannelIdx, double stdDeviceTotalNoiseCalibration, bool isOpticalAutomaticSwitch, double opticalThresholdSwitch, bool applyBesselThomson, double BTcutoff)
  {
   lock (ConnectionLockMonitor)
    return ConfigureDSO(_instance, lineRateInput, packetCountInput, patternLengthInput, wanderOn, ptbResampling, (int)clockMode, clockInput, nrzWindowStartInput, nrzWindowsEndInput, configureDSO, samplingFrequencyIndexInput, attenuatorCompensationDB, totalJitterTargetBER, deviceIntrinsicJitterFemtoSec, dJCorrection, rJrmsCorrection, isFilterPjAtSource, percentUIforLevels, ref samplingFrequency, (int)signalCoding, rtBERpercent, ptbSamplesPerBit, isHighRangeAopReading, cdrChannelIdx, stdDeviceTotalNoiseCalibration, isOpticalAutomaticSwitch, opticalThresholdSwitch, applyBesselThomson, BTcutoff);
  }

  public bool APIEnableCmaDeembedding(bool deembedConnector, bool deembedHost)
  {
   lock (ConnectionLockMonitor)
    return apiEnableCmaDeembedding(_instance, deembedConnector, deembedHost);
  }

  public bool APIConfigureApplication(string saveConfig, string saveData, bool SaveStatistics, bool saveDataFlag, bool statisticsPrint, bool eyePrint, double exportDcaFormat = 0.0)
  {
   lock (ConnectionLockMonitor)
    return ConfigureApplication(_instance, saveConfig, saveData, SaveStatistics, saveDataFlag, statisticsPrint, eyePrint, exportDcaFormat);
  }

  public bool APIConfigureEyeMeasurements(bool doTopMeasurements, bool doBaseMeasurements, bool doMin, bool doMax, bool doRiseTime, bool doFallTime, bool doPeakToPeak, bool doEyeAmplitude, bool doEyeHeight, bool doEyeWidth, bool doCrossingPercentage, bool doJitter, bool doSNR, bool doVEC, bool doTDEC)
  {
   lock (ConnectionLockMonitor)
    return ConfigureEyeMeasurements(_instance, doTopMeasurements, doBaseMeasurements, doMin, doMax, doRiseTime, doFallTime, doPeakToPeak, doEyeAmplitude, doEyeHeight, doEyeWidth, doCrossingPercentage, doJitter, doSNR, doVEC, doTDEC);
  }

  public bool APIConfigurePatternMeasurements(bool doRJ, bool doDJ, bool doRiseTimePattern, bool doFallTimePattern, bool doPreEmphasisHeight, bool doPreEmphasisWidth, bool doDeEmphasisHeight, bool doDeEmphasisWidth, bool doNoise, string RestrictRiseTime, string RestrictFallTime, bool doVMA, double selectedVmaStart, bool dodebugber, bool CheckPRBSValidity, bool doTotalHarmonicDistortion, bool doPhaeShiftDelay)
  {
   lock (ConnectionLockMonitor)
    return ConfigurePatternMeasurements(_instance, doRJ, doDJ, doRiseTimePattern, doFallTimePattern, doPreEmphasisHeight, doPreEmphasisWidth, doDeEmphasisHeight, doDeEmphasisWidth, doNoise, RestrictRiseTime, RestrictFallTime, doVMA, selectedVmaStart, dodebugber, CheckPRBSValidity, doTotalHarmonicDistortion, doPhaeShiftDelay);
  }

  public bool APIConfigurePam4Measurements(bool doVerticalEyeHeights, bool doHorizontalEyeWidths, bool doVerticalEyeClosure, bool doVerticalEyeHeights_By_BER, bool doHorizontalEyeWidths_By_BER)
  {
   lock (ConnectionLockMonitor)
    return ConfigurePam4Measurements(_instance, doVerticalEyeHeights, doHorizontalEyeWidths, doVerticalEyeClosure, doVerticalEyeHeights_By_BER, doHorizontalEyeWidths_By_BER);
  }

  public bool APIConfigureMaskMeasurements(bool doMaxMargin, double targetFailingPointsHitRatio, int maskMarginPercentage, double x1, double x2, double x3, double x4, double x5, double x6, bool maskYAsPercentage, double y0, double y1, double y2, double y3, double y4, double y5, double y6, bool EnableY3Y4)
  {
   lock (ConnectionLockMonitor)
    return ConfigureMaskMeasurements(_instance, doMaxMargin, targetFailingPointsHitRatio, maskMarginPercentage, x1, x2, x3, x4, x5, x6, maskYAsPercentage, y0, y1, y2, y3, y4, y5, y6, EnableY3Y4);
  }

  public bool APIConfigureFilters(int ptbResolution, string filtersFile)
  {
   lock (ConnectionLockMonitor)
    return ConfigureFilters(_instance, ptbResolution, filtersFile);
  }

  public bool APIConfigureS21(string s21ConfigFile, bool saveS2p, bool doLossAtNyquist, bool doS21Mask, string s21MaskFile, bool doThreeDbPointHz)
  {
   lock (ConnectionLockMonitor)
    return ConfigureS21(_instance, s21ConfigFile, saveS2p, doLossAtNyquist, doS21Mask, s21MaskFile, doThreeDbPointHz);
  }

  public bool APIClearFilters()
  {
   lock (ConnectionLockMonitor)
    return ClearFilters(_instance);
  }

  /// <summary>
  /// A channel fixed at connect always overrides chIndex. With none fixed, the first call stores
  /// its chIndex, and later calls use the stored one. If the first call passes 1, a later call
  /// passing 2 still measures channel 1.
  /// </summary>
  public bool APICaptureAndMeasure(int chIndex, int acquisitionCountInput, int accumulateNumPoints = 0)
  {
   if (Channel != int.MinValue)
    chIndex = Channel;
   else
    chan = chIndex;
   lock (ConnectionLockMonitor)
    return CaptureAndMeasure(_instance, chIndex, acquisitionCountInput, accumulateNumPoints);
  }

  public bool APIGetResults(ref double[] results)
  {
   lock (ConnectionLockMonitor)
    return GetResults(_instance, results);
  }

  /// <summary>
  /// Results are matched to measurements by position. Entry i of the native array becomes the value
  /// for the i-th member of Enum.GetValues(E_MEAS), which orders members by their numeric values.
  /// So the native output order and E_MEAS numbering must agree.
  /// </summary>
  public bool APIGetResults(ref Dictionary<E_MEAS, double> results, StatisticResult statistic = StatisticResult.Average)
  {
   // The buffer holds exactly one slot per E_MEAS member. If E_MEAS gains or loses members, the
   // size passed to the native side changes with it.
   E_MEAS[] _E_Meas = (E_MEAS[])Enum.GetValues(typeof(E_MEAS));
   double[] _results = new double[_E_Meas.Length];

   bool ok = false;
   // The lock covers only the native read; building the dictionary below needs no shared state.
   lock (ConnectionLockMonitor)
    switch (statistic)
    {
     case StatisticResult.Latest:
      ok = GetResultsLatest(_instance, _results);
      break;
     case StatisticResult.Min:
      ok = GetResultsMin(_instance, _results);
      break;
     case StatisticResult.Max:
      ok = GetResultsMax(_instance, _results);
      break;
     case StatisticResult.StandardDeviation:
      ok = GetResultsStd(_instance, _results);
      break;
     // Average and any other value not listed above use the plain GetResults call.
     default:
      ok = GetResults(_instance, _results);
      break;
    }

   // This replaces the caller's dictionary even when ok is false, so the caller gets whatever the
   // buffer held, zeros if the callee wrote nothing.
   results = new Dictionary<E_MEAS, double>();
   for (int i = 0; i < _E_Meas.Length; i++)
   {
    results[_E_Meas[i]] = _results[i];
   }

   return ok;
  }

  /// <summary>
  /// The size comes only from xValue.Length, so yValues needs at least that many entries. The
  /// arrays are filled in place; the ref variables are never reassigned, and a null xValue throws
  /// before the native call.
  /// </summary>
  public int APIReadEyeData(ref double[] xValue, ref double[] yValues)
  {
   lock (ConnectionLockMonitor)
    return ReadEyeData(_instance, xValue, yValues, xValue.Length);
  }

  /// <summary>
  /// This follows the same sizing rule as APIReadEyeData: xValue's length sets the capacity for
  /// both arrays.
  /// </summary>
  public int APIReadPatternData(ref double[] xValue, ref double[] yValues)
  {
   lock (ConnectionLockMonitor)
    return ReadPatternData(_instance, xValue, yValues, xValue.Length);
  }

  /// <summary>
  /// frequencies sets the size for all three arrays, so magnitudes and rPhases need at least its
  /// length.
  /// </summary>
  public int APIReadS21Data(ref double[] frequencies, ref double[] magnitudes, ref double[] rPhases)
  {
   lock (ConnectionLockMonitor)
    return ReadS21Data(_instance, frequencies, magnitudes, rPhases, frequencies.Length);
  }

  /// <summary>
  /// xValue's length is passed as the size for all five arrays.
  /// </summary>
  public int APIReadQAMData(ref double[] xValue, ref double[] y0Values, ref double[] y1Values, ref double[] y2Values, ref double[] y3Values)
  {
   lock (ConnectionLockMonitor)
    return ReadQAMData(_instance, xValue, y0Values, y1Values, y2Values, y3Values, xValue.Length);
  }

  public bool APIDeSkewQAMChannels(int additionalSkew)
  {
   lock (ConnectionLockMonitor)
    return DeSkewQAMChannels(_instance, additionalSkew);
  }

  public bool APIWriteScopeCalibration(string IP, int chIndex, bool isOptical, int opticalWaveLength, double A, double B)
  {
   lock (ConnectionLockMonitor)
    return WriteScopeCalibration(_instance, IP, chIndex, isOptical, opticalWaveLength, A, B);
  }

  public bool APIWriteOpticalCalibration(string IP, int chIndex, bool isOptical, int opticalWaveLength, double A, double B, double aopHigh_A, double aopHigh_B, double aopLow_A, double aopLow_B)
  {
   lock (ConnectionLockMonitor)
    return WriteOpticalCalibration(_instance, IP, chIndex, isOptical, opticalWaveLength, A, B, aopHigh_A, aopHigh_B, aopLow_A, aopLow_B);
  }

  public bool APIReadScopeCalibration(string IP, int chIndex, bool isOptical, int opticalWaveLength, ref double A, ref double B)
  {
   lock (ConnectionLockMonitor)
    return ReadScopeCalibration(_instance, IP, chIndex, isOptical, opticalWaveLength, ref A, ref B);
  }

  public bool APIReadOpticalCalibration(string IP, int chIndex, bool isOptical, int opticalWaveLength, ref double A, ref double B, ref double aopHigh_A, ref double aopHigh_B, ref double aopLow_A, ref double aopLow_B)
  {
   lock (ConnectionLockMonitor)
    return ReadOpticalCalibration(_instance, IP, chIndex, isOptical, opticalWaveLength, ref A, ref B, ref aopHigh_A, ref aopHigh_B, ref aopLow_A, ref aopLow_B);
  }

  /// <summary>
  /// The status code from the read is ignored. The result is _sn in uppercase hexadecimal without
  /// leading zeros, so 255 becomes "FF" and an untouched value becomes "0".
  /// </summary>
  public string APIReadSerialNumber()
  {
   lock (ConnectionLockMonitor)
   {
    UInt64 _sn = 0;
    apiReadSerialNumber(_instance, ref _sn);
    return _sn.ToString("X");
   }
  }

  /// <summary>
  /// This method takes no lock of its own. Each of the four reads below takes the lock separately,
  /// so another wrapper's call can run between them. A call 2 seconds after a refresh returns the
  /// cached copy, and a call 3 seconds or more after it reads the registers again.
  /// </summary>
  public BoardState GetBoardState()
  {
   // use cache
   var state = BoardStateCache.Where(c => DateTime.Now.Subtract(c.Key) < BoardStateCacheTime).Select(c => c.Value).ToArray();
   if (state.Length != 0)
    return state[0];
   else
   {
    BoardState temp = new BoardState();
    // The id and flag are written straight into the struct's fields through ref.
    GetBoardIdAndSiLab(ref temp.BoardId, ref temp.IsUsingNewSiLab);
    GetLocksStatus(ref temp.LOL_SiLab, ref temp.LOS_Clk);
    temp.Temperature = GetTemperature();
    temp.FirmwareRev = GetFirmwareRev();
    // A fresh dictionary drops the expired entry, so the cache holds exactly one state after a
    // refresh.
    BoardStateCache = new Dictionary<DateTime, BoardState>();
    BoardStateCache[DateTime.Now] = temp;
    return temp;
   }
  }

  /// <summary>
  /// Returns the raw register value without scaling. A failed read also returns 0, so callers
  /// cannot tell a failure from a reading of 0.
  /// </summary>
  public int GetTemperature()
  {
   UInt16 t = 0;
   lock (ConnectionLockMonitor)
   {
    if (AccessBoardRegister(_instance, (ushort)Operation.Read, 0, (ushort)E_DVT.ML4016_TempSense, ref t))
     return t;
    return 0;
   }
  }

  public void GetLocksStatus(ref bool LOL_SiLab, ref bool LOS_Clk)
  {
   UInt16 s = 0;
   lock (ConnectionLockMonitor)
   {
    // This read uses index 0x2 with the Clock_Status register, unlike the other board reads in
    // this class, which use index 0.
    if (AccessBoardRegister(_instance, (ushort)Operation.Read, 0x2, (ushort)E_Clock.Clock_Status, ref s))
    {
     LOS_Clk = true;  // if the Clock_access is successful, input clock is good
     // Only bit 0 is tested. A status of 0x3 gives true, and a status of 0x2 gives false.
     LOL_SiLab = (s & 0x1) == 1;
     // B1 is LOL_SIP2 (for non-channel locked clock), not used if using B0 output
    }
    else
    {
     LOS_Clk = false;
     LOL_SiLab = false;  // must assume good lock if clock_access fails
    }
   }
  }

  /// <summary>
  /// Values below 10000 are taken as the id itself and mark IsUsingNewSiLab. Larger values are
  /// split into high and low bytes and joined in decimal. For example, 40000 has high byte 156 and
  /// low byte 64, giving 15664.
  /// </summary>
  public void GetBoardIdAndSiLab(ref int BoardId, ref bool IsUsingNewSiLab)
  {
   UInt16 t = 0;
   lock (ConnectionLockMonitor)
   {
    if (AccessBoardRegister(_instance, (ushort)Operation.Read, 0, (ushort)E_DVT.Board_ID, ref t))
    {
     IsUsingNewSiLab = t < 10000;
     if (IsUsingNewSiLab)
      BoardId = t;
     else
      BoardId = (t / 256) * 100 + (t % 256);
    }
    else
    {
     IsUsingNewSiLab = false;
     BoardId = -1;
    }
   }
  }

  /// <summary>
  /// Integer register tenths become a double, so a register value of 23 gives 2.3. A failed read
  /// returns 0.
  /// </summary>
  public double GetFirmwareRev()
  {
   UInt16 rev = 0;
   lock (ConnectionLockMonitor)
   {
    if (AccessBoardRegister(_instance, (ushort)Operation.Read, 0, (ushort)E_DVT.DevFirmware_REv, ref rev))
     return (double)rev / 10;
    return 0;
   }
  }

  /// <summary>
  /// This reads the OriginalFilename field from the version resource of the binding's dllPath,
  /// without taking the lock. FileVersionInfo.GetVersionInfo throws FileNotFoundException if no
  /// file exists at that path.
  /// </summary>
  public static string Get_TORVAVIK_API_Revision()
  {
   string apiPath = Is64 ? DSO_Wrapper64.dllPath : DSO_Wrapper86.dllPath;
   return FileVersionInfo.GetVersionInfo(apiPath).OriginalFilename;
  }

  /// <summary>
  /// The &amp;&amp; short-circuits, so the data step never runs if writing the address fails.
  /// address is a by-value parameter, so passing it by ref cannot change the caller's variable.
  /// </summary>
  public bool AccessDaughterCardRegister(Operation op, UInt16 address, ref UInt16 data)
  {
   // Register 32 takes the daughter-card address and register 33 the data. The address must be
   // written first so that the data access in the next call targets it. op controls only the data
   // step; for a read, data receives the register value. Both steps run under the lock, and false
   // tells that either of them failed.
   lock (ConnectionLockMonitor)
    return AccessBoardRegister(_instance, (ushort)Operation.Write, 0, 32, ref address)
     && AccessBoardRegister(_instance, (ushort)op, 0, 33, ref data);
  }

  /// <summary>
  /// Follows the same rule as the other readers: xValue's length is the capacity passed for both
  /// arrays.
  /// </summary>
  public int APIReadMaskFailingPoints(ref double[] xValue, ref double[] yValues)
  {
   lock (ConnectionLockMonitor)
    return ReadMaskFailingPoints(_instance, xValue, yValues, xValue.Length);
  }

  /// <summary>
  /// Gives raw register access with the caller's own index and register number, under the same lock
  /// as every other board access.
  /// </summary>
  public bool APIAccessBoardRegister(Operation op, UInt16 Index, UInt16 address, ref UInt16 Data)
  {
   lock (ConnectionLockMonitor)
    return AccessBoardRegister(_instance, (ushort)op, Index, address, ref Data);
  }

  /// <summary>
  /// Returns void, so the int result of the native call is dropped. The arrays are filled in place,
  /// and the scalar refs carry back whatever the callee writes.
  /// </summary>
  public void APIGetScopeMeasurementsProperties(ref double[] xPreEmphasisPositiveStart, ref double[] xPreEmphasisPositiveEnd, ref double
    startPositivePreEmphasis, ref int xPreEmphasisSize, ref double[] xPostEmphasisPositiveStart, ref double[] xPostEmphasisPositiveEnd,
    ref double startNegativePreEmphasis, ref int xPostEmphasisSize, ref double topFirstX, ref double topLastX, ref double baseFirstX,
          ref double baseLastX, ref double[] xRiseFallAtHighPercentage, ref double[] xRiseFallAtLowPercentage, ref int RiseFallSize,
          ref double crossingYLow, ref double crossingYMid, ref double crossingYUpp, ref double EyeWidthStartX, ref double EyeWidthEndX)
  {
   lock (ConnectionLockMonitor)
   {
    GetScopeMeasurementsProperties(
   _instance,
   xPreEmphasisPositiveStart, xPreEmphasisPositiveEnd,
   ref startPositivePreEmphasis, ref xPreEmphasisSize,
   xPostEmphasisPositiveStart, xPostEmphasisPositiveEnd,
   ref startNegativePreEmphasis, ref xPostEmphasisSize,
   ref topFirstX, ref topLastX, ref baseFirstX,
   ref baseLastX, xRiseFallAtHighPercentage, xRiseFallAtLowPercentage,
   ref RiseFallSize, ref crossingYLow, ref crossingYMid, ref crossingYUpp, ref EyeWidthStartX, ref EyeWidthEndX);
   }
  }

  /// <summary>
  /// This forwards straight to the binding under the lock and returns its value unchanged.
  /// </summary>
  public double APIGetEyeCenterXInUI_Unaligned()
  {
   lock (ConnectionLockMonitor)
    return GetEyeCenterXInUI_Unaligned(_instance);
  }

  /// <summary>
  /// Only the native disconnect runs. IsInitialized, IP and Channel keep their values, so a later
  /// APICaptureAndMeasure still uses the old channel.
  /// </summary>
  public bool APIDisconnect()
  {
   lock (ConnectionLockMonitor)
    return DisconnectFromDSO(_instance);
  }
 }
}
