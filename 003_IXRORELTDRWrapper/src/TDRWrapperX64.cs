/*
 * Declares the P/Invoke entry points of the 64-bit native TDR library, which TDRWrapper calls in a
 * 64-bit process, along with enums whose integer values are sent to that library. Each method is
 * static and binds to one named export; the wrapper casts its enums to int or ushort before
 * calling. Jagged arrays go through a custom marshaler named by a type string, while flat double
 * arrays and ref values are marshalled by the runtime.
 */
using System;
using System.Numerics;
using System.Runtime.InteropServices;

namespace IXROREL.TDR.Wrapper
{
	public static class TDRWrapperX64
	{
		/// <summary>
		/// Relative path; the native library must be found at this subpath, and it is loaded on the
		/// first call to any method here.
		/// </summary>
		private const string dllPath = @"lib\x64\ML_TDR_API.dll";

		/// <summary>
		/// Joined to every export name to form EntryPoint, so changing it renames all imported
		/// functions at once.
		/// </summary>
		private const string prefix = "";

		/// <summary>
		/// Bool returns use UnmanagedType.I1 so a one-byte native bool is read as one byte; without
		/// it the runtime expects a four-byte BOOL.
		/// </summary>
		[DllImport(dllPath, EntryPoint = prefix + "APIConnect")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool Connect(byte instance, string IP, bool isCoherent);
		[DllImport(dllPath, EntryPoint = prefix + "APIChangeIP")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool ChangeIP(byte instance, string IPToChange);

		/// <summary>
		/// Parameter order and types must match the native export exactly; the ref timing and
		/// resolution values let the callee write results back.
		/// </summary>
		[DllImport(dllPath, EntryPoint = prefix + "APIConfigureTDR")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool ConfigureTDR(byte instance, int pulseMode, int[] channelsConfiguration, int channelsConfigurationSize,
			int averagingType, int numberOfAverages, bool aveargePosistiveNegativeTDR, double lpfCutOffFreq, double voltageAmplitude,
			ref double timeBase, ref int timeResolution, ref double frequencyBase, ref int frequencyResolution,
			bool ForceConfigureSI, bool IsTimeDomain,  int clockMode);
		[DllImport(dllPath, EntryPoint = prefix + "APISetAsReference")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SetAsReference(byte instance, string[] path, int size);
		[DllImport(dllPath, EntryPoint = prefix + "APIGetMeasurementData")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool GetMeasurementData(byte instance, string[] path, int size, int smoothingAverageWindowSize);
		/// <summary>
		/// Default interop cannot marshal jagged arrays, so the rows go through the custom
		/// marshaler named by this string; renaming or moving that class breaks the call at run
		/// time, not at compile time.
		/// </summary>
		[DllImport(dllPath, EntryPoint = prefix + "APIReadTDRValues")]
		public static extern int ReadTDRValues(byte instance, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IXROREL.TDR.Wrapper.JaggedArrayMarshaler")] double[][] y0Values, int size);
		[DllImport(dllPath, EntryPoint = prefix + "APIReadTDRChannel")]
		public static extern int ReadTDRChannel(byte instance, double[] yValues, int channelNumber, int size);
		/// <summary>
		/// No I1 attribute: these read functions return int, marshalled as a four-byte value.
		/// </summary>
		[DllImport(dllPath, EntryPoint = prefix + "APIReadS21Values")]
        public static extern int ReadS21Values(byte instance,
                                               double[] frequencyValues,
                                               double[] y0,
                                               double[] y1,
                                               double[] y2,
                                               double[] y3,
                                               double[] y4,
                                               double[] y5,
                                               double[] y6,
                                               double[] y7, int size);
	    [DllImport(dllPath, EntryPoint = prefix + "APIReadS21MagValues")]
        public static extern int ReadS21MagValues(byte instance,
                                           double[] frequencyValues,
											[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IXROREL.TDR.Wrapper.JaggedArrayMarshaler")]
                                           double[][] yMagValues, int size);
	    [DllImport(dllPath, EntryPoint = prefix + "APIReadS21PhaseValues")]
        public static extern int ReadS21PhaseValues(byte instance,
                                           double[] frequencyValues,
											[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IXROREL.TDR.Wrapper.JaggedArrayMarshaler")]
                                           double[][] yPhaseValues, int size);
	    [DllImport(dllPath, EntryPoint = prefix + "APIReadS21ComplexValues")]
        public static extern int ReadS21ComplexValues(byte instance,
                                           double[] frequencyValues,
                                           [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IXROREL.TDR.Wrapper.JaggedArrayMarshaler")] Complex[][] yValues, int size);

	    [DllImport(dllPath, EntryPoint = prefix + "APIGetTimeBase")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool GetTimeBase(byte instance, ref double timeBase);
		/// <summary>
		/// Binds to the APIReadScopeCalibration export, whose name differs from this method's.
		/// </summary>
		[DllImport(dllPath, EntryPoint = prefix + "APIReadScopeCalibration")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool ReadCalibration(byte instance, string IP, int chIndex, double lineRate, ref double A, ref double B, ref double T, ref double Tx);
		/// <summary>
		/// The instance is a ushort here, unlike the other imports; Data is a ref in both
		/// directions, and TDRWrapper's write calls pass the value to write through it.
		/// </summary>
		[DllImport(dllPath, EntryPoint = prefix + "APIAccessBoardRegister")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool AccessBoardRegister(ushort Instance, ushort Read_Write, ushort Index, ushort Reg, ref ushort Data);
		/// <summary>
		/// Returns an int status, which APIReadSerialNumber ignores.
		/// </summary>
		[DllImport(dllPath, EntryPoint = prefix + "APIReadSerialNumber")]
		public static extern int apiReadSerialNumber(byte instance, ref ulong SN);
		[DllImport(dllPath, EntryPoint = prefix + "APIGetSamplingFrequency")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool GetSamplingFrequency(byte instance, ref double Fs);
		[DllImport(dllPath, EntryPoint = prefix + "APISetGatingBoundaries")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SetGatingBoundaries(byte instance, int channelIndx, int startIndx, int endIndx);
		[DllImport(dllPath, EntryPoint = prefix + "APIGetGatingBoundaries")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool GetGatingBoundaries(byte instance, int channelIndx, ref int startIndx, ref int endIndx);
		[DllImport(dllPath, EntryPoint = prefix + "APIDisconnect")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool Disconnect(byte instance);
	}

	public enum AdaptiveTargetMeasurement
	{
		Eye_Height, SNR
	}

	/// <summary>
	/// Cast to int by APIConfigureTDR, so Averaging_Hardware is sent as 0 and Averaging_Software as
	/// 1.
	/// </summary>
	[Serializable]
	public enum AveragingType
	{
		Averaging_Hardware, Averaging_Software
	}

	/// <summary>
	/// Cast to ushort for AccessBoardRegister: Read is 0 and Write is 1.
	/// </summary>
	public enum Operation
	{
		Read, Write
	}

	/// <summary>
	/// Numbered by position, so PN11, listed last, is 6; adding a member before it shifts its
	/// value.
	/// </summary>
	public enum PRBSIndex
	{
		PN7, PN9, PN15, PN23, PN31, CustomPattern, PN11
	}
	
}
