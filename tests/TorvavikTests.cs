/*
 * Tests DSO_Wrapper on waveform text files passed to APIConnectToDSO: address and channel parsing,
 * configure calls needing a connection, statistics over several captures, pattern, eye, mask, QAM
 * and S21 reads, calibration storage and board registers. Wave writes those files; Fifo and
 * WaitsForNativeRead check that a call blocks while a capture on another instance is waiting on an
 * empty FIFO, and that it finishes once the FIFO is written. Results are shared by wrappers of one
 * instance number, so each test uses its own number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TORVAVIK;
using Xunit;

namespace Tests
{
    public class TorvavikTests
    {
        // Times 0 to 1.75 by 0.25 s; at a line rate of 1 the eye x is the time's fraction.
        // Midpoint 2: top 3.5, base 0.5, peak to peak 4.
        static readonly string A = Wave(0, 0, 0.25, 1, 0.5, 3, 0.75, 4, 1, 4, 1.25, 3, 1.5, 1, 1.75, 0);
        // Midpoint 1: top 2, base 0, peak to peak 2.
        static readonly string B = Wave(0, 0, 0.25, 2);

        /// <summary>
        /// Writes one "time value" line per pair to a new temp file; "R" formatting with the
        /// invariant culture lets each value parse back exactly. An odd number of arguments throws
        /// on the last pair.
        /// </summary>
        internal static string Wave(params double[] timeValuePairs)
        {
            string path = Path.GetTempFileName();
            var lines = new List<string>();
            for (int i = 0; i < timeValuePairs.Length; i += 2)
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0:R} {1:R}", timeValuePairs[i], timeValuePairs[i + 1]));
            File.WriteAllLines(path, lines);
            return path;
        }

        internal static string Fifo()
        {
            string path = Path.GetTempFileName();
            // GetTempFileName creates the file, so it is deleted before mkfifo can make the FIFO
            // at that path; mkfifo must be on the PATH.
            File.Delete(path);
            Process.Start("mkfifo", path).WaitForExit();
            return path;
        }

        // reading opens the FIFO inside the native library and waits there, holding the shared
        // lock, until the FIFO is written; call must wait for it.
        internal static void WaitsForNativeRead(string fifo, Func<bool> reading, Func<bool> call)
        {
            // Both calls block, so each runs on a long-running task. Opening the FIFO for writing
            // itself blocks until reading has opened it, so call only starts once reading is
            // waiting inside.
            Task<bool> read = Task.Factory.StartNew(reading, TaskCreationOptions.LongRunning), waiting;
            using (var writer = new StreamWriter(new FileStream(fifo, FileMode.Open, FileAccess.Write)))
            {
                waiting = Task.Factory.StartNew(call, TaskCreationOptions.LongRunning);
                // call must still be blocked after 300 ms; writing one line and closing the writer
                // on leaving the using block lets reading, and then call, finish.
                Assert.False(waiting.Wait(300));
                writer.WriteLine("0 1");
            }
            Assert.True(read.Result);
            Assert.True(waiting.Result);
        }

        static void WaitsForACapture(byte instance, Func<bool> call)
        {
            string fifo = Fifo();
            // A fresh instance whose only file is the FIFO, so its capture blocks until the FIFO
            // is written.
            var capturing = new DSO_Wrapper(instance);
            Assert.True(capturing.APIConnectToDSO("scope", false, 850, new[] { fifo }));
            WaitsForNativeRead(fifo, () => capturing.APICaptureAndMeasure(0, 1), call);
        }

        static bool Configure(DSO_Wrapper scope, double lineRate, ref double samplingFrequency)
        {
            // With a line rate of 1e9 the test below expects a sampling frequency of 16e9 written
            // back.
            return scope.APIConfigureDSO(lineRate, 7, 127, false, true, DSO_Wrapper.ClockMode.Loopback, 0.5, 0.1, 0.9, true, 2,
                1.5, 1e-12, 300, 0.25, 0.75, false, 20, ref samplingFrequency, DSO_Wrapper.SignalCoding.PAM4, 50, 16, false, 3,
                0.01, false, 0.2, false, 3e9);
        }

        static double Result(DSO_Wrapper scope, StatisticResult statistic, E_MEAS measurement)
        {
            // Each call fills a new dictionary for the chosen statistic; a measurement missing
            // from it throws KeyNotFoundException.
            var results = new Dictionary<E_MEAS, double>();
            Assert.True(scope.APIGetResults(ref results, statistic));
            return results[measurement];
        }

        [Fact]
        public void ConnectFixesTheChannelAndDisconnects()
        {
            var scope = new DSO_Wrapper(10);
            // "scope:1" splits into address "scope" and channel 1.
            Assert.True(scope.APIConnectToDSO("scope:1", false, 850, new[] { A, B }));
            Assert.True(scope.IsInitialized);
            Assert.Equal("scope", scope.IP);
            Assert.Equal(1, scope.Channel);

            Assert.True(scope.APICaptureAndMeasure(0, 1));
            // Channel 1 reads file B, with peak to peak 2.
            Assert.Equal(2.0, Result(scope, StatisticResult.Latest, E_MEAS.PeakToPeak));

            Assert.True(scope.APIDisconnect());
            Assert.False(scope.APIDisconnect());
            // A non-numeric channel after the colon throws FormatException.
            Assert.Throws<FormatException>(() => scope.APIConnectToDSO("scope:x"));
        }

        [Fact]
        public void ConfigureCallsNeedAConnection()
        {
            var scope = new DSO_Wrapper(11);
            double samplingFrequency = 0;
            // Without a connection, configure fails and leaves samplingFrequency at 0.
            Assert.False(Configure(scope, 1e9, ref samplingFrequency));
            Assert.Equal(0.0, samplingFrequency);

            Assert.True(scope.APIConnectToDSO("scope"));
            Assert.True(Configure(scope, 1e9, ref samplingFrequency));
            Assert.Equal(16e9, samplingFrequency);
            Assert.True(scope.APIConfigureApplication("config.txt", "data", true, false, false, false));
            Assert.True(scope.APIConfigureEyeMeasurements(true, true, true, true, false, false, true, true, true, true, false, false, false, false, false));
            Assert.True(scope.APIConfigurePatternMeasurements(true, true, false, false, false, false, false, false, true, "", "", false, 0, false, true, false, false));
            Assert.True(scope.APIConfigurePam4Measurements(true, true, false, true, false));
            Assert.True(scope.APIConfigureMaskMeasurements(false, 1e-3, 10, 0.3, 0.4, 0.6, 0.7, 0.6, 0.4, false, 0, 1, 1, 2, 2, 3, 3, false));
            Assert.True(scope.APIConfigureFilters(4, "filters.txt"));
            Assert.True(scope.APIClearFilters());
            Assert.True(scope.APIConfigureS21("s21.cfg", false, true, false, "", true));
            Assert.True(scope.APIEnableCmaDeembedding(true, false));
            // No simulation files and no instrument: a capture fails.
            Assert.False(scope.APICaptureAndMeasure(0, 1));
        }

        [Fact]
        public void CapturesGiveEachStatistic()
        {
            var first = new DSO_Wrapper(12);
            Assert.True(first.APIConnectToDSO("scope", false, 850, new[] { A, B }));
            var results = new Dictionary<E_MEAS, double>();
            // Before any capture there are no results, so this fails.
            Assert.False(first.APIGetResults(ref results));

            // The first capture fixes Channel at 0 for this object, so it reads file A.
            Assert.True(first.APICaptureAndMeasure(0, 1));
            Assert.Equal(0, first.Channel);
            // Another wrapper of the same instance has no channel fixed yet.
            Assert.True(new DSO_Wrapper(12).APICaptureAndMeasure(1, 1));

            // Latest is the other wrapper's capture of B. Over A and B, peak to peak averages (4 +
            // 2) / 2 = 3, eye amplitude (3 + 2) / 2 = 2.5, and the standard deviation of 4 and 2
            // is 1.
            Assert.Equal(2.0, Result(first, StatisticResult.Latest, E_MEAS.PeakToPeak));
            Assert.Equal(2.0, Result(first, StatisticResult.Latest, E_MEAS.TopMeasurement));
            Assert.Equal(0.0, Result(first, StatisticResult.Latest, E_MEAS.BaseMeasurement));
            Assert.Equal(3.0, Result(first, StatisticResult.Average, E_MEAS.PeakToPeak));
            Assert.Equal(2.5, Result(first, StatisticResult.Average, E_MEAS.EyeAmplitude));
            Assert.Equal(2.0, Result(first, StatisticResult.Min, E_MEAS.PeakToPeak));
            Assert.Equal(4.0, Result(first, StatisticResult.Max, E_MEAS.MaxMeasurment));
            Assert.Equal(0.0, Result(first, StatisticResult.Max, E_MEAS.MinMeasurment));
            Assert.Equal(1.0, Result(first, StatisticResult.StandardDeviation, E_MEAS.PeakToPeak));
            Assert.Equal(0.0, Result(first, StatisticResult.Average, E_MEAS.maskHitRatio));

            double[] averages = new double[Enum.GetValues(typeof(E_MEAS)).Length];
            Assert.True(first.APIGetResults(ref averages));
            // The top values 3.5 and 2 average to 2.75, found in the array at the measurement's
            // enum value.
            Assert.Equal(2.75, averages[(int)E_MEAS.TopMeasurement]);

            // The first object keeps channel 0 whatever it is asked for.
            Assert.True(first.APICaptureAndMeasure(1, 1));
            Assert.Equal(4.0, Result(first, StatisticResult.Latest, E_MEAS.PeakToPeak));

            // Reading instance 12's results must wait while instance 17 is blocked in a capture.
            WaitsForACapture(17, () => first.APIGetResults(ref results, StatisticResult.Max));
        }

        [Fact]
        public void WaveformReads()
        {
            var scope = new DSO_Wrapper(13);
            double samplingFrequency = 0;
            Assert.True(scope.APIConnectToDSO("scope", false, 850, new[] { A, B }));
            Assert.True(Configure(scope, 1, ref samplingFrequency));
            // A hexagon around the eye sample (0.75, 4) alone.
            Assert.True(scope.APIConfigureMaskMeasurements(false, 0, 0, 0.6, 0.7, 0.9, 0.9, 0.7, 0.6, false, 0, 3.5, 2, 2, 5, 5, 4.5, false));
            Assert.True(scope.APICaptureAndMeasure(0, 1));

            double[] x = new double[10], y = new double[10];
            // Eight points come back, though the buffers hold ten.
            Assert.Equal(8, scope.APIReadPatternData(ref x, ref y));
            Assert.Equal(new[] { 0, 0.25, 0.5, 0.75, 1, 1.25, 1.5, 1.75 }, x.Take(8));
            Assert.Equal(8, scope.APIReadEyeData(ref x, ref y));
            Assert.Equal(new[] { 0, 0.25, 0.5, 0.75, 0, 0.25, 0.5, 0.75 }, x.Take(8));
            Assert.Equal(new double[] { 0, 1, 3, 4, 4, 3, 1, 0 }, y.Take(8));
            // Only (0.75, 4) falls inside the mask, so one failing point is reported.
            Assert.Equal(1, scope.APIReadMaskFailingPoints(ref x, ref y));
            Assert.Equal(0.75, x[0]);
            Assert.Equal(4.0, y[0]);

            double[] none = new double[0], high = new double[0], low = new double[0];
            double startPositive = 1, startNegative = 1, topFirst = 0, topLast = 0, baseFirst = 0, baseLast = 0;
            double crossLow = 0, crossMid = 0, crossUpp = 0, eyeStart = 0, eyeEnd = 0;
            int preSize = 1, postSize = 1, riseFallSize = 1;
            // Empty arrays are passed for the array outputs, and all three sizes must come back as
            // 0.
            scope.APIGetScopeMeasurementsProperties(ref none, ref none, ref startPositive, ref preSize, ref none, ref none,
                ref startNegative, ref postSize, ref topFirst, ref topLast, ref baseFirst, ref baseLast, ref high, ref low,
                ref riseFallSize, ref crossLow, ref crossMid, ref crossUpp, ref eyeStart, ref eyeEnd);
            // The top samples, above the midpoint 2, run from 0.5 to 1.25 s and the base ones from
            // 0 to 1.75 s; the crossings sit at the base 0.5, the midpoint 2 and the top 3.5.
            Assert.Equal(new[] { 0.5, 1.25, 0, 1.75 }, new[] { topFirst, topLast, baseFirst, baseLast });
            Assert.Equal(new[] { 0.5, 2, 3.5 }, new[] { crossLow, crossMid, crossUpp });
            Assert.Equal(new[] { 0, 0.75 }, new[] { eyeStart, eyeEnd });
            Assert.Equal(0, preSize + postSize + riseFallSize);
            // 0.375 is halfway between eyeStart 0 and eyeEnd 0.75.
            Assert.Equal(0.375, scope.APIGetEyeCenterXInUI_Unaligned());

            // Files 0 and 1, each moved one sample earlier; files 2 and 3 were not given.
            double[] y0 = new double[8], y1 = new double[8], y2 = new double[8], y3 = new double[8];
            Assert.True(scope.APIDeSkewQAMChannels(1));
            Assert.Equal(8, scope.APIReadQAMData(ref x, ref y0, ref y1, ref y2, ref y3));
            // A shifted one sample earlier, with 0 after its last value; B's 0, 2 becomes 2, 0.
            Assert.Equal(new double[] { 1, 3, 4, 4, 3, 1, 0, 0 }, y0);
            Assert.Equal(new double[] { 2, 0, 0, 0, 0, 0, 0, 0 }, y1);
            Assert.Equal(new double[8], y3);

            // Values 1, 2, 1, 0 every 0.25 s: X0 = 4, X1 = -2i at 1 Hz.
            var s21 = new DSO_Wrapper(14);
            Assert.True(s21.APIConnectToDSO("scope", false, 850, new[] { Wave(0, 1, 0.25, 2, 0.5, 1, 0.75, 0) }));
            Assert.True(s21.APICaptureAndMeasure(3, 1));
            double[] f = new double[5], magnitude = new double[5], phase = new double[5];
            // Four samples at 4 Hz give bins 1 Hz apart, and only two, at 0 and 1 Hz, are
            // returned; |4| and |-2i| give the dB values, and -2i has phase -pi/2.
            Assert.Equal(2, s21.APIReadS21Data(ref f, ref magnitude, ref phase));
            Assert.Equal(new double[] { 0, 1 }, f.Take(2));
            Assert.Equal(20 * Math.Log10(4), magnitude[0], 9);
            Assert.Equal(20 * Math.Log10(2), magnitude[1], 9);
            Assert.Equal(-Math.PI / 2, phase[1], 9);
        }

        [Fact]
        public void CalibrationRoundTrips()
        {
            var scope = new DSO_Wrapper(15);
            double a = 0, b = 0, highA = 0, highB = 0, lowA = 0, lowB = 0;
            // Writing fails before a connection.
            Assert.False(scope.APIWriteScopeCalibration("scope", 1, false, 850, 1.5, -0.25));
            Assert.True(scope.APIConnectToDSO("scope"));

            Assert.True(scope.APIWriteScopeCalibration("scope", 1, false, 850, 1.5, -0.25));
            Assert.True(scope.APIReadScopeCalibration("scope", 1, false, 850, ref a, ref b));
            Assert.Equal(new[] { 1.5, -0.25 }, new[] { a, b });
            // Only the channel written reads back; a scope calibration on channel 1 does not
            // answer an optical read.
            Assert.False(scope.APIReadScopeCalibration("scope", 2, false, 850, ref a, ref b));
            Assert.False(scope.APIReadOpticalCalibration("scope", 1, false, 850, ref a, ref b, ref highA, ref highB, ref lowA, ref lowB));

            Assert.True(scope.APIWriteOpticalCalibration("scope", 0, true, 1310, 1, 2, 3, 4, 5, 6));
            Assert.True(scope.APIReadOpticalCalibration("scope", 0, true, 1310, ref a, ref b, ref highA, ref highB, ref lowA, ref lowB));
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6 }, new[] { a, b, highA, highB, lowA, lowB });
            // The optical values are stored for 1310, so a read at 850 fails.
            Assert.False(scope.APIReadOpticalCalibration("scope", 0, true, 850, ref a, ref b, ref highA, ref highB, ref lowA, ref lowB));
        }

        static void Write(DSO_Wrapper scope, ushort index, ushort register, ushort value)
        {
            scope.APIAccessBoardRegister(Operation.Write, index, register, ref value);
        }

        [Fact]
        public void BoardRegisters()
        {
            var scope = new DSO_Wrapper(16);
            // Without a connection every register access fails (a state is cached per object).
            DSO_Wrapper.BoardState failed = new DSO_Wrapper(16).GetBoardState();
            Assert.Equal(-1, failed.BoardId);
            Assert.False(failed.LOS_Clk);
            // With no connection, the serial number reads "0".
            Assert.Equal("0", scope.APIReadSerialNumber());

            Assert.True(scope.APIConnectToDSO("scope"));
            Write(scope, 0, 13, 0xBEEF);
            Write(scope, 1, 13, 0x0012);
            // Unlike TDRWrapper's, this serial is printed in upper-case hex, high word first.
            Assert.Equal("12BEEF", scope.APIReadSerialNumber());

            int id = 0;
            bool newSiLab = false;
            Write(scope, 0, 20, 0x2A05);
            scope.GetBoardIdAndSiLab(ref id, ref newSiLab);
            Assert.Equal(4205, id);
            Assert.False(newSiLab);
            Write(scope, 0, 20, 42);
            Write(scope, 0, 9, 23);
            Write(scope, 0, 16, 37);
            Write(scope, 2, 0x108, 1);

            DSO_Wrapper.BoardState state = scope.GetBoardState();
            Assert.Equal(42, state.BoardId);
            Assert.True(state.IsUsingNewSiLab);
            // Register 9 = 23 must read as firmware revision 2.3.
            Assert.Equal(2.3, state.FirmwareRev);
            Assert.Equal(37, state.Temperature);
            Assert.True(state.LOL_SiLab);
            Assert.True(state.LOS_Clk);

            // Within 3 s the cached state is returned.
            Write(scope, 0, 16, 50);
            Assert.Equal(37, scope.GetBoardState().Temperature);
            // GetTemperature reads the register again and sees 50.
            Assert.Equal(50, scope.GetTemperature());

            ushort data = 77, address = 0;
            scope.AccessDaughterCardRegister(Operation.Write, 5, ref data);
            data = 0;
            scope.AccessDaughterCardRegister(Operation.Read, 5, ref data);
            scope.APIAccessBoardRegister(Operation.Read, 0, 32, ref address);
            Assert.Equal(77, data);
            // The daughter-card write at address 5 must leave 5 in board register 32 at index 0.
            Assert.Equal(5, address);

            // Both register paths must wait while instance 18 is blocked in a capture; each call
            // gets a new FIFO.
            WaitsForACapture(18, () => scope.AccessDaughterCardRegister(Operation.Read, 5, ref data));
            WaitsForACapture(18, () => scope.APIAccessBoardRegister(Operation.Read, 0, 32, ref address));
        }
    }
}
