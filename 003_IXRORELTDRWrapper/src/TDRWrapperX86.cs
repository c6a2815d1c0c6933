/*
 * Declares managed entry points into a 32-bit native library, each bound to an exported function
 * whose name starts with "API". The library is loaded on the first call, not when the class loads.
 * Results come back as bool or int return values, through ref parameters, or by the native side
 * writing into arrays the caller allocates. With no calling convention or CharSet given, calls use
 * the platform default (stdcall on x86) and strings are passed as ANSI.
 */
using System;
using System.Numerics;
using System.Runtime.InteropServices;

namespace IXROREL.TDR.Wrapper
{
    public static class TDRWrapperX86
    {
        /// <summary>
        /// A 32-bit DLL can only load into a 32-bit process; in a 64-bit process the first call
        /// throws BadImageFormatException. The path is relative, so it is resolved through the
        /// loader's search order.
        /// </summary>
        const string dllPath = "lib\\Win32\\ML_TDR_API.dll";
        const string prefix = "";

        /// <summary>
        /// The I1 return marshaling reads a one-byte bool. Without it, the default four-byte BOOL
        /// would also read the upper bytes. The isCoherent parameter has no attribute, so it is
        /// still passed as a four-byte BOOL.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIConnect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Connect(byte instance, string IP, bool isCoherent);

        [DllImport(dllPath, EntryPoint = "APIChangeIP")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ChangeIP(byte instance, string IPToChange);

        /// <summary>
        /// Arrays reach native code as bare pointers, so the separate size argument is the only
        /// length the library sees. The four ref values are passed by address and may be written by
        /// the callee.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIConfigureTDR")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConfigureTDR(byte instance, int pulseMode, int[] channelsConfiguration, int channelsConfigurationSize, int averagingType, int numberOfAverages, bool aveargePosistiveNegativeTDR, double lpfCutOffFreq, double voltageAmplitude, ref double timeBase, ref int timeResolution, ref double frequencyBase, ref int frequencyResolution, bool ForceConfigureSI, bool IsTimeDomain, int clockMode);

        /// <summary>
        /// The string array is marshaled as an array of ANSI string pointers. The size argument
        /// should match its element count.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APISetAsReference")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAsReference(byte instance, string[] path, int size);

        [DllImport(dllPath, EntryPoint = "APIGetMeasurementData")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetMeasurementData(byte instance, string[] path, int size, int smoothingAverageWindowSize);

        /// <summary>
        /// The custom marshaler type is looked up by name at call time, so renaming or moving that
        /// type breaks these calls at runtime.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIReadTDRValues")]
        public static extern int ReadTDRValues(byte instance, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IXROREL.TDR.Wrapper.JaggedArrayMarshaler")] double[][] y0Values, int size);

        [DllImport(dllPath, EntryPoint = "APIReadTDRChannel")]
        public static extern int ReadTDRChannel(byte instance, double[] yValues, int channelNumber, int size);

        /// <summary>
        /// All nine double arrays are blittable and are written in place. Each should hold at least
        /// size elements.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIReadS21Values")]
        public static extern int ReadS21Values(byte instance, double[] frequencyValues, double[] y0,
                                               double[] y1, double[] y2, double[] y3, double[] y4,
                                               double[] y5, double[] y6, double[] y7, int size);

        [DllImport(dllPath, EntryPoint = "APIReadS21MagValues")]
        public static extern int ReadS21MagValues(byte instance, double[] frequencyValues, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IXROREL.TDR.Wrapper.JaggedArrayMarshaler")] double[][] yMagValues, int size);

        [DllImport(dllPath, EntryPoint = "APIReadS21PhaseValues")]
        public static extern int ReadS21PhaseValues(byte instance, double[] frequencyValues, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IXROREL.TDR.Wrapper.JaggedArrayMarshaler")] double[][] yPhaseValues, int size);

        [DllImport(dllPath, EntryPoint = "APIReadS21ComplexValues")]
        public static extern int ReadS21ComplexValues(byte instance, double[] frequencyValues, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IXROREL.TDR.Wrapper.JaggedArrayMarshaler")] Complex[][] yValues, int size);

        [DllImport(dllPath, EntryPoint = "APIGetTimeBase")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTimeBase(byte instance, ref double timeBase);

        [DllImport(dllPath, EntryPoint = "APIReadScopeCalibration")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReadCalibration(byte instance, string IP, int chIndex, double lineRate, ref double A, ref double B, ref double T, ref double Tx);


        /// <summary>
        /// Unlike the other calls, this one takes a ushort instance. Data is passed by reference,
        /// so the same variable can carry a value in or out.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIAccessBoardRegister")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AccessBoardRegister(ushort Instance, ushort Read_Write, ushort Index, ushort Reg, ref ushort Data);

        /// <summary>
        /// The serial number is returned through a 64-bit unsigned reference.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "APIReadSerialNumber")]
        public static extern int apiReadSerialNumber(byte instance, ref ulong SN);

        [DllImport(dllPath, EntryPoint = "APIGetSamplingFrequency")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSamplingFrequency(byte instance, ref double Fs);

        [DllImport(dllPath, EntryPoint = "APISetGatingBoundaries")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetGatingBoundaries(byte instance, int channelIndx, int startIndx, int endIndx);

        [DllImport(dllPath, EntryPoint = "APIGetGatingBoundaries")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetGatingBoundaries(byte instance, int channelIndx, ref int startIndx, ref int endIndx);

        [DllImport(dllPath, EntryPoint = "APIDisconnect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Disconnect(byte instance);
    }
}
