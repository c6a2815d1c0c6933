/*
 * Declares the same native entry points as DSO_Wrapper64, with identical signatures, but loads the
 * library from a Win32 folder, because a 32-bit process can load only a 32-bit DLL. Each static
 * extern passes its arguments by position to the export named in EntryPoint, and any per-instance
 * state lives inside the library between calls. These signatures must stay in step with the 64-bit
 * class and with the native header, because the compiler checks neither.
 */
using System;
using System.Runtime.InteropServices;

namespace TORVAVIK
{
    /// <summary>
    /// No CallingConvention is set, so these imports use the platform default. On 32-bit Windows
    /// that default is stdcall, so the exports must be built to match; x64 has a single convention,
    /// so the question does not arise there.
    /// </summary>
    public class DSO_Wrapper86
    {
        /// <summary>
        /// Every import below loads the native library from this path.
        /// </summary>
        public const string dllPath = "lib\\Win32\\TORVAVIK-API.dll";
        public const string prefix = "";

        /// <summary>
        /// The I1 return matches a one-byte C++ bool, while the unattributed bool arguments are
        /// sent as four-byte BOOL. simulationFiles crosses as an array of ANSI string pointers,
        /// which is why its count travels in numSimFiles.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIConnectToDSO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConnectToDSO(byte instance, string dsoIP, bool isOpticalDevice, int opticalWavelength, string[] simulationFiles, int numSimFiles);

        /// <summary>
        /// saveConfig and saveData are marshalled as ANSI, so characters outside the system code
        /// page are converted by best-fit mapping before the library sees them.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIConfigureApplication")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConfigureApplication(byte instance, string saveConfig, string saveData, bool saveStatistics, bool saveDataFlag, bool statisticsPrint, bool eyePrint, double exportDcaFormat);

        /// <summary>
        /// ref samplingFreq lets the library return a value into the caller's variable; every other
        /// argument is a by-value input. Because binding is positional, any added or reordered
        /// parameter must be mirrored in the native prototype and in DSO_Wrapper64.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIConfigureDSO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConfigureDSO(byte instance, double lineRateInput,
            int packetCountInput, int patternLengthInput,
            bool wanderOn, bool ptbResampling, int clockMode, double clockInput,
            double nrzWindowStartInput, double nrzWindowsEndInput, bool configureDSO,
            int samplingFrequencyIndexInput,
            double attenuatorCompensationDB,
            double totalJitterTargetBER,
            double deviceIntrinsicJitterFemtoSec,
            double dJCorrection,
            double rJrmsCorrection,
            bool isFilterPjAtSource, int percentUIforLevel,
            ref double samplingFreq, int signalCoding, int rtBERpercent,
            int ptbSamplesPerBit, bool isHighRangeAopReading, int cdrChannelIdx,
            double stdDeviceTotalNoiseCalibration,
            bool isOpticalAutomaticSwitch,
            double opticalThresholdSwitch, bool applyBesselThomson, double BTcutoff);

        /// <summary>
        /// The fifteen flags after instance each cross as a four-byte BOOL. An order mismatch with
        /// the native side would turn on a different measurement without raising any error.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIConfigureEyeMeasurements")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConfigureEyeMeasurements(byte instance, bool doTopMeasurements, bool doBaseMeasurements, bool doMin, bool doMax, bool doRiseTime,
            bool doFallTime, bool doPeakToPeak, bool doEyeAmplitude, bool doEyeHeight, bool doEyeWidth, bool doCrossingPercentage, bool doJitter, bool doSNR, bool doVEC, bool doTDEC);

        [DllImport(dllPath, EntryPoint = "APIConfigurePatternMeasurements")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConfigurePatternMeasurements(byte instance, bool doRJ, bool doDJ, bool doRiseTimePattern, bool doFallTimePattern, bool doPreEmphasisHeight, 
            bool doPreEmphasisWidth, bool doDeEmphasisHeight, bool doDeEmphasisWidth, bool doNoise, string RestrictRiseTime, string RestrictFallTime, 
            bool doVMA, double selectedVmaStart, bool dodebugber, bool CheckPRBSValidity, bool doTotalHarmonicDistortion, bool doPhaeShiftDelay);

        [DllImport(dllPath, EntryPoint = "APIConfigurePam4Measurements")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConfigurePam4Measurements(byte instance, bool doVerticalEyeHeights, bool doHorizontalEyeWidths, bool doVerticalEyeClosure, bool doVerticalEyeHeights_By_BER, bool doHorizontalEyeWidths_By_BER);

        [DllImport(dllPath, EntryPoint = "APIConfigureMaskMeasurements")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConfigureMaskMeasurements(byte instance, bool doMaxMargin, double targetFailingPointsHitRatio, int maskMarginPercentage, double x1, double x2, double x3, double x4, double x5, double x6, bool maskYAsPercentage, double y0, double y1, double y2,
            double y3, double y4, double y5, double y6, bool EnableY3Y4);
        
        /// <summary>
        /// filtersFile is an ANSI path string and ptbResolution a plain int; neither is validated
        /// on the managed side.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIConfigureFilters")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConfigureFilters(byte instance, int ptbResolution, string filtersFile);

        [DllImport(dllPath, EntryPoint = "APIConfigureS21")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConfigureS21(byte instance, string s21ConfigFile, bool saveS2p, bool doLossAtNyquist, bool doS21Mask, string s21MaskFile, bool doThreeDbPointHz);
        

        [DllImport(dllPath, EntryPoint = "APIClearFilters")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ClearFilters(byte instance);

        [DllImport(dllPath, EntryPoint = "APICaptureAndMeasure")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CaptureAndMeasure(byte instance, int chIndex, int acquisitionCountInput, int accumulateNumPoints);

        /// <summary>
        /// GetResults and the Max, Min, Std and Latest forms below pin the caller's array and pass
        /// only its address, so its capacity has to be sized in advance for the library's output.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIGetResults")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetResults(byte instance, double[] results);

        [DllImport(dllPath, EntryPoint = "APIGetResultsMax")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetResultsMax(byte instance, double[] results);

        [DllImport(dllPath, EntryPoint = "APIGetResultsMin")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetResultsMin(byte instance, double[] results);

        [DllImport(dllPath, EntryPoint = "APIGetResultsStd")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetResultsStd(byte instance, double[] results);

        [DllImport(dllPath, EntryPoint = "APIGetResultsLatest")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetResultsLatest(byte instance, double[] results);

        /// <summary>
        /// additionalSkew is passed by value, so nothing returns through it; only the one-byte bool
        /// reports back.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIDeSkewQAMChannels")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DeSkewQAMChannels(byte instance, int additionalSkew);

        /// <summary>
        /// size must not exceed the length of either array, because it is the only bound the native
        /// code receives.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIReadPatternData")]
        public static extern int ReadPatternData(byte instance, double[] xEyeValues, double[] yEyeValues, int size);

        [DllImport(dllPath, EntryPoint = "APIReadEyeData")]
        public static extern int ReadEyeData(byte instance, double[] xEyeValues, double[] yEyeValues, int size);

        /// <summary>
        /// One x array and four y arrays are all bounded by the single size argument.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIReadQAMData")]
        public static extern int ReadQAMData(byte instance, double[] xEyeValues, double[] y0EyeValues, double[] y1EyeValues, double[] y2EyeValues, double[] y3EyeValues, int size);

        /// <summary>
        /// The three output arrays share one capacity value, so each must be at least size elements
        /// long.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIReadS21Data")]
        public static extern int ReadS21Data(byte instance, double[] frequencies, double[] magnitudes, double[] rPhases, int size);

        //Cal 
        [DllImport(dllPath, EntryPoint = "APIWriteScopeCalibration")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool WriteScopeCalibration(byte instance, string IP, int chIndex, bool isOptical, int opticalWaveLength, double A, double B);

        /// <summary>
        /// A and B are passed as pointers to the caller's variables, the reverse of the by-value
        /// write import above.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIReadScopeCalibration")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool  ReadScopeCalibration(byte instance, string IP, int chIndex, bool isOptical, int opticalWaveLength, ref double A, ref double B);

        //Optical Cal
        [DllImport(dllPath, EntryPoint = "APIWriteOpticalCalibration")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool WriteOpticalCalibration(byte instance, string IP, int chIndex, bool isOptical, int opticalWaveLength, double A, double B, double aopHigh_A, double aopHigh_B, double aopLow_A, double aopLow_B);

        /// <summary>
        /// Six ref doubles come back here: the A and B pair plus the high and low AOP coefficient
        /// pairs.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIReadOpticalCalibration")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReadOpticalCalibration(byte instance, string IP, int chIndex, bool isOptical, int opticalWaveLength, ref double A, ref double B, ref double aopHigh_A, ref double aopHigh_B, ref double aopLow_A, ref double aopLow_B);

        //Board Register API (advanced testing purposes)
        [DllImport(dllPath, EntryPoint = "APIAccessBoardRegister")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AccessBoardRegister(ushort Instance, ushort Read_Write, ushort Index, ushort Reg, ref ushort Data);

        //Serial number
        [DllImport(dllPath, EntryPoint = "APIReadSerialNumber")]
        public static extern Int32 apiReadSerialNumber(byte instance, ref UInt64 SN);

        //PAM4 CMA Deembedding API
        [DllImport(dllPath, EntryPoint = "APIEnableCmaDeembedding")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool apiEnableCmaDeembedding(byte instance, bool deembedConnector, bool deembedHost);

        /// <summary>
        /// Both arrays are caller-allocated and must hold at least size elements, because they
        /// reach native code as bare pointers.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIReadMaskFailingPoints")]
        public static extern int ReadMaskFailingPoints(byte instance, double[] xValues, double[] yValues, int size);

        /// <summary>
        /// The ref int sizes are the only length data travelling alongside the bare array pointers,
        /// so every array must be allocated first. The trailing comments group the arguments by
        /// measurement.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIGetScopeMeasurementsProperties")]
        public static extern int GetScopeMeasurementsProperties(byte instance, double[] xPreEmphasisPositiveStart, double[] xPreEmphasisPositiveEnd, ref double startPositivePreEmphasis, ref int xPreEmphasisSize, //pre-emphasis
            double[] xPostEmphasisPositiveStart, double[] xPostEmphasisPositiveEnd, ref double startNegativePreEmphasis, ref int xPostEmphasisSize,// post-emphasis
            ref double topFirstX, ref double topLastX, ref double baseFirstX, ref double baseLastX, // top & base values
            double[] xRiseFallAtHighPercentage, double[] xRiseFallAtLowPercentage, ref int RiseFallSize, // rise & fall
            ref double crossingYLow, ref double crossingYMid, ref double crossingYUpp, //crossing percentage Y values
            ref double EyeWidthStartX, ref double EyeWidthEndX); // eyewidth

        /// <summary>
        /// Returns the double directly rather than through a bool flag, so this call has no
        /// separate success indicator.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIGetEyeCenterXInUI_Unaligned")]
        [return: MarshalAs(UnmanagedType.R8)]
        public static extern double GetEyeCenterXInUI_Unaligned(byte instance);

        /// <summary>
        /// Needs nothing but the instance byte that the other imports also take.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIDisconnectFromDSO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DisconnectFromDSO(byte instance);
    }
}
