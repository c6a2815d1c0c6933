/*
 * Reads a two-column text waveform, prints two ML_DSP helper results computed on it, then takes
 * DSO_Wrapper and then TDRWrapper through connect, configure, measure and read with that same file
 * as input, printing a few results from each. Every bool-returning stage goes through Check inside
 * a short-circuiting || chain, so the first false prints the call's name and ends the run with
 * exit code 1; 0 is returned only after both wrappers have been read and disconnected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using IXROREL.TDR.Wrapper;
using ML_DSP;
using TORVAVIK;

namespace Example
{
    /// <summary>
    /// Runs the three libraries on one waveform file (one "time value" pair per line):
    /// Example.exe examples/waveform.txt
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // args[0] is required; started without an argument this line throws
            // IndexOutOfRangeException.
            string file = Path.GetFullPath(args[0]);
            // Empty entries are removed, so runs of spaces between the columns are allowed, but a
            // blank line yields an empty array and makes the Parse of p[0] below throw.
            string[][] pairs = File.ReadAllLines(file).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            double[] times = pairs.Select(p => double.Parse(p[0], CultureInfo.InvariantCulture)).ToArray();
            double[] values = pairs.Select(p => double.Parse(p[1], CultureInfo.InvariantCulture)).ToArray();
            // The step comes from the first two lines alone, so the file needs at least two lines
            // and is treated as evenly spaced from there on.
            double timeStep = times[1] - times[0];

            Console.WriteLine("ML_DSP");
            // 0.25 / timeStep is a quarter of the sampling rate 1 / timeStep; with a step of 1e-12
            // s the cut-off passed is 2.5e11 Hz.
            Console.WriteLine("  Gaussian filter (8 points, cut-off at a quarter of the sampling rate): " + Format(DSP_Helpers.GetGaussianFilter(8, timeStep, 0.25 / timeStep)));
            Console.WriteLine("  median of the file's values: " + DSP_Helpers.median64(values, values.Length));

            Console.WriteLine("TORVAVIK");
            var scope = new DSO_Wrapper(0);
            double lineRate = 10e9, samplingFrequency = 0;
            // samplingFrequency is passed by ref and is printed further down as APIConfigureDSO
            // left it.
            if (!Check(scope.APIConnectToDSO("scope", false, 850, new[] { file }), "APIConnectToDSO")
                || !Check(scope.APIConfigureDSO(lineRate, 1, 127, false, false, DSO_Wrapper.ClockMode.Loopback, 0, 0.4, 0.6, true, 0,
                    0, 1e-12, 0, 0, 0, false, 20, ref samplingFrequency, DSO_Wrapper.SignalCoding.NRZ, 50, 4, false, 0, 0, false, 0, false, 0), "APIConfigureDSO")
                || !Check(scope.APICaptureAndMeasure(0, 1), "APICaptureAndMeasure"))
                return 1;
            var results = new Dictionary<E_MEAS, double>();
            // Indexing results below throws KeyNotFoundException for any of the four measurements
            // the call did not put in the dictionary.
            if (!Check(scope.APIGetResults(ref results), "APIGetResults"))
                return 1;
            Console.WriteLine("  sampling frequency: " + samplingFrequency);
            foreach (E_MEAS measurement in new[] { E_MEAS.TopMeasurement, E_MEAS.BaseMeasurement, E_MEAS.PeakToPeak, E_MEAS.EyeAmplitude })
                Console.WriteLine("  " + measurement + ": " + results[measurement]);
            scope.APIDisconnect();

            Console.WriteLine("IXROREL.TDR.Wrapper");
            var tdr = new TDRWrapper(0);
            // timeResolution starts at the file's value count and frequencyResolution at 0; both
            // are ref arguments of APIConfigureTDR, and whatever it leaves in them sizes the read
            // buffers below.
            int timeResolution = values.Length, frequencyResolution = 0;
            double frequencyBase = 0;
            if (!Check(tdr.APIConnect("localhost", false), "APIConnect")
                || !Check(tdr.APIConfigureTDR(TDRWrapper.PulseMode.TDR, new[] { 1 }, AveragingType.Averaging_Software, 1, false, 0, 0.25,
                    ref timeStep, ref timeResolution, ref frequencyBase, ref frequencyResolution), "APIConfigureTDR")
                || !Check(tdr.APIGetMeasurementData(new[] { file }), "APIGetMeasurementData"))
                return 1;
            // One row, because only channel 1 is switched on in the configure call above.
            double[][] tdrValues = { new double[timeResolution] };
            tdr.APIReadTDRValues(ref tdrValues);
            Console.WriteLine("  first TDR values (smoothed over 5): " + Format(tdrValues[0].Take(8)));
            double[] frequencies = new double[frequencyResolution];
            double[][] magnitudes = { new double[frequencyResolution] };
            tdr.APIReadS21MagValues(ref frequencies, ref magnitudes);
            Console.WriteLine("  S21 magnitudes (dB) every " + frequencyBase + " Hz: " + Format(magnitudes[0].Take(8)));
            tdr.APIDisconnect();
            return 0;
        }

        /// <summary>
        /// Prints the failing call's name and passes ok through unchanged, which lets it sit inside
        /// the || chains.
        /// </summary>
        static bool Check(bool ok, string call)
        {
            if (!ok)
                Console.WriteLine("  " + call + " returned false; stopping.");
            return ok;
        }

        static string Format(IEnumerable<double> values)
        {
            // "0.####" keeps at most four decimals and drops trailing zeros, so 0.25 prints as
            // 0.25 and 1.0 as 1; the invariant culture keeps the dot as separator.
            return string.Join(" ", values.Select(v => v.ToString("0.####", CultureInfo.InvariantCulture)));
        }
    }
}
