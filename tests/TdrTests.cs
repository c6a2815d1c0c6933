/*
 * Runs TDRWrapper on temporary waveform files and checks connection state, the bases that
 * configure writes back, smoothed and reference-subtracted rows, the S21 views, calibration
 * lookups and board-register decoding. Each test takes its own instance number, and registers are
 * written directly through TDRWrapperX64.AccessBoardRegister before the wrapper's readers decode
 * them. The board test also shares a FIFO-blocking helper with TorvavikTests to check that a
 * register read on one instance waits while another instance is reading measurement data.
 */
using System;
using System.Linq;
using System.Numerics;
using IXROREL.TDR.Wrapper;
using Xunit;

namespace Tests
{
    public class TdrTests
    {
        /// <summary>
        /// Eight values 0, 3, 6, 9, 6, 3, 0, 0 at times 0 to 7, then a ninth point of 99 past the 8
        /// configured points; 99 never shows up in the rows read back.
        /// </summary>
        static readonly string Ramp = TorvavikTests.Wave(0, 0, 1, 3, 2, 6, 3, 9, 4, 6, 5, 3, 6, 0, 7, 0, 8, 99);
        static readonly string Flat = TorvavikTests.Wave(0, 2, 1, 2, 2, 2, 3, 2, 4, 2, 5, 2, 6, 2, 7, 2);

        // A time base of 0.25 and 8 points: frequency base 1 / (0.25 * 8) = 0.5, resolution 4.
        static bool Configure(TDRWrapper tdr, int[] channels, double timeBase = 0.25)
        {
            int timeResolution = 8, frequencyResolution = 0;
            double frequencyBase = 0;
            // The resolutions and bases are ref arguments the call overwrites; they are asserted
            // only on success, so a rejected configure just returns false.
            bool ok = tdr.APIConfigureTDR(TDRWrapper.PulseMode.TDR, channels, AveragingType.Averaging_Software, 16, true, 20e9, 0.25,
                ref timeBase, ref timeResolution, ref frequencyBase, ref frequencyResolution);
            if (ok)
            {
                Assert.Equal(0.5, frequencyBase);
                Assert.Equal(4, frequencyResolution);
                Assert.Equal(8, timeResolution);
            }
            return ok;
        }

        static void Write(TDRWrapper tdr, ushort index, ushort register, ushort value)
        {
            // The wrapper's Instance picks which board's registers are written; a false return
            // fails the test straight away.
            Assert.True(TDRWrapperX64.AccessBoardRegister((ushort)tdr.Instance, (ushort)Operation.Write, index, register, ref value));
        }

        [Fact]
        public void ConnectChangeIpAndDisconnect()
        {
            var tdr = new TDRWrapper(30);
            // An empty address must fail and leave the wrapper uninitialised.
            Assert.False(tdr.APIConnect("", false));
            Assert.False(tdr.IsInitialized);
            Assert.True(tdr.APIConnect("localhost", true));
            Assert.True(tdr.IsInitialized);
            Assert.False(tdr.APIChangeIP(""));
            Assert.True(tdr.APIChangeIP("tdr-2"));
            Assert.True(tdr.APIDisconnect());
            // A second disconnect, and any IP change after it, must fail.
            Assert.False(tdr.APIDisconnect());
            Assert.False(tdr.APIChangeIP("tdr-3"));
        }

        [Fact]
        public void ConfigureWritesBackTheFrequencies()
        {
            var tdr = new TDRWrapper(31);
            // Configure fails without a connection, and with a connection it still fails for a
            // time base of 0.
            Assert.False(Configure(tdr, new[] { 1 }));
            Assert.True(tdr.APIConnect("localhost", false));
            Assert.False(Configure(tdr, new[] { 1 }, 0));
            Assert.True(Configure(tdr, new[] { 1 }));

            double timeBase = 0, fs = 0;
            Assert.True(tdr.APIGetTimeBase(ref timeBase));
            Assert.True(tdr.APIGetSamplingFrequency(ref fs));
            Assert.Equal(0.25, timeBase);
            // The sampling frequency is 1 / 0.25 = 4.
            Assert.Equal(4.0, fs);
        }

        [Fact]
        public void MeasurementsAreSmoothedLessTheReference()
        {
            var tdr = new TDRWrapper(32);
            Assert.True(tdr.APIConnect("localhost", false));
            // Channels 0 and 2 are on; each file given below goes to the next channel that is on,
            // in order.
            Assert.True(Configure(tdr, new[] { 1, 0, 1 }));
            // Without any files there is nothing to measure, so this must fail.
            Assert.False(tdr.APIGetMeasurementData());

            // Window 3 over the first 8 values of each file, one file per channel that is on.
            double[][] rows = { new double[8], new double[8], new double[8] };
            double[] channel = new double[10];
            Assert.True(tdr.APIGetMeasurementData(new[] { Ramp, Flat }, 3));
            Assert.Equal(8, tdr.APIReadTDRValues(ref rows));
            // Window 3 averages each point with its neighbours, using only the ones that exist at
            // the edges: (0 + 3) / 2 = 1.5 first, (6 + 9 + 6) / 3 = 7 at index 3, (0 + 0) / 2 = 0
            // last.
            Assert.Equal(new[] { 1.5, 3, 6, 7, 6, 3, 1, 0 }, rows[0]);
            // Channel 1 is off, so its row stays zero.
            Assert.Equal(new double[8], rows[1]);
            Assert.Equal(8, tdr.APIReadTDRChannel(ref channel, 2));
            Assert.Equal(Enumerable.Repeat(2.0, 8), channel.Take(8));

            // Without files the rows just read become the reference: the raw ramp less the
            // smoothed one gives -1.5, 0, 0, 2, 0, 0, -1, 0, and Flat less itself gives zeros.
            Assert.True(tdr.APISetAsReference());
            Assert.True(tdr.APIGetMeasurementData(new[] { Ramp, Flat }, 1));
            Assert.Equal(8, tdr.APIReadTDRValues(ref rows));
            Assert.Equal(new[] { -1.5, 0, 0, 2, 0, 0, -1, 0 }, rows[0]);
            Assert.Equal(new double[8], rows[2]);

            // With files, the reference comes from them instead: Flat for channel 0, so every ramp
            // value drops by 2.
            Assert.True(tdr.APISetAsReference(new[] { Flat, Ramp }));
            Assert.True(tdr.APIGetMeasurementData(new[] { Ramp, Flat }, 1));
            Assert.Equal(8, tdr.APIReadTDRValues(ref rows));
            Assert.Equal(new double[] { -2, 1, 4, 7, 4, 1, -2, -2 }, rows[0]);

            int start = -1, end = -1;
            Assert.True(tdr.APIGetGatingBoundaries(2, ref start, ref end));
            // Before any setting the gate spans the whole 0 to 7.
            Assert.Equal(new[] { 0, 7 }, new[] { start, end });
            Assert.True(tdr.APISetGatingBoundaries(0, 2, 5));
            Assert.True(tdr.APIGetGatingBoundaries(0, ref start, ref end));
            Assert.Equal(new[] { 2, 5 }, new[] { start, end });
            // A start after the end, and an end of 8, outside 0 to 7, are both rejected.
            Assert.False(tdr.APISetGatingBoundaries(0, 5, 2));
            Assert.False(tdr.APISetGatingBoundaries(0, 0, 8));
        }

        [Fact]
        public void S21ViewsAgree()
        {
            // Period 4 over 8 points: X0 = 8, X2 = -4i, at k * 0.5.
            var tdr = new TDRWrapper(33);
            Assert.True(tdr.APIConnect("localhost", false));
            // Only channel 1 is on, so the single file fills row 1 and row 0 stays zero.
            Assert.True(Configure(tdr, new[] { 0, 1 }));
            Assert.True(tdr.APIGetMeasurementData(new[] { TorvavikTests.Wave(0, 1, 1, 2, 2, 1, 3, 0, 4, 1, 5, 2, 6, 1, 7, 0) }, 1));

            double[] f = new double[6];
            double[][] magnitude = { new double[6], new double[6] }, phase = { new double[6], new double[6] };
            Complex[][] values = { new Complex[6], new Complex[6] };
            // Each view returns frequencyResolution, 4, values, at k times the 0.5 frequency base.
            Assert.Equal(4, tdr.APIReadS21MagValues(ref f, ref magnitude));
            Assert.Equal(4, tdr.APIReadS21PhaseValues(ref f, ref phase));
            Assert.Equal(4, tdr.APIReadS21ComplexValues(ref f, ref values));
            Assert.Equal(new[] { 0, 0.5, 1, 1.5 }, f.Take(4));
            // Magnitudes are in dB: 20 log10 |X|, with |X0| = 8 and |X2| = 4; -4i has phase -pi/2.
            Assert.Equal(20 * Math.Log10(8), magnitude[1][0], 9);
            Assert.Equal(20 * Math.Log10(4), magnitude[1][2], 9);
            Assert.Equal(-Math.PI / 2, phase[1][2], 9);
            Assert.True((values[1][2] - new Complex(0, -4)).Magnitude < 1e-9);
            Assert.True((values[1][0] - 8).Magnitude < 1e-9);
            Assert.Equal(new double[6], magnitude[0]);

            double[][] y = Enumerable.Range(0, 8).Select(i => new double[6]).ToArray();
            // Eight ref rows, one per channel; row 1 must match the magnitude view, and row 0
            // stays zero because channel 0 is off.
            Assert.Equal(4, tdr.APIReadS21Values(ref f, ref y[0], ref y[1], ref y[2], ref y[3], ref y[4], ref y[5], ref y[6], ref y[7]));
            Assert.Equal(magnitude[1], y[1]);
            Assert.Equal(new double[6], y[0]);
        }

        [Fact]
        public void CalibrationForChannelsThatAreOn()
        {
            var tdr = new TDRWrapper(34);
            double a = 0, b = 1, t = 1, tx = 1;
            Assert.True(tdr.APIConnect("localhost", false));
            Assert.True(Configure(tdr, new[] { 1, 0 }));
            // Channel 0 is on, so the call succeeds and overwrites all four values with 1, 0, 0,
            // 0; channel 1 is off and fails.
            Assert.True(tdr.APIReadCalibration("localhost", 0, 10e9, ref a, ref b, ref t, ref tx));
            Assert.Equal(new double[] { 1, 0, 0, 0 }, new[] { a, b, t, tx });
            Assert.False(tdr.APIReadCalibration("localhost", 1, 10e9, ref a, ref b, ref t, ref tx));

            Assert.True(tdr.APIChangeIP("tdr-2"));
            // After the IP change only the new address matches.
            Assert.False(tdr.APIReadCalibration("localhost", 0, 10e9, ref a, ref b, ref t, ref tx));
            Assert.True(tdr.APIReadCalibration("tdr-2", 0, 10e9, ref a, ref b, ref t, ref tx));
        }

        [Fact]
        public void BoardRegisters()
        {
            // Without a connection every register access fails.
            TDRWrapper.BoardState failed = new TDRWrapper(35).GetBoardState();
            Assert.Equal(-1, failed.BoardId);
            Assert.False(failed.LOS_Clk);

            var tdr = new TDRWrapper(35);
            Assert.True(tdr.APIConnect("localhost", false));
            // 198306130531 = 0x2E_2BF7_6A63 is reported as 0.
            Write(tdr, 0, 13, 0x6A63);
            Write(tdr, 1, 13, 0x2BF7);
            Write(tdr, 2, 13, 0x002E);
            Assert.Equal("0", tdr.APIReadSerialNumber());
            Write(tdr, 2, 13, 0x002F);
            // The three words are printed high to low as lower-case hex without leading zeros.
            Assert.Equal("2f2bf76a63", tdr.APIReadSerialNumber());

            int id = 0, model = 0;
            bool newSiLab = true;
            Write(tdr, 0, 20, 0x2A05);
            Write(tdr, 0, 12, 7);
            // Register 20 holds the id and register 12 the model; this id value must report
            // newSiLab as false.
            tdr.GetBoardInfo(ref id, ref model, ref newSiLab);
            Assert.Equal(new[] { 4205, 7 }, new[] { id, model });
            Assert.False(newSiLab);

            Write(tdr, 0, 20, 42);
            Write(tdr, 0, 9, 15);
            for (ushort sensor = 0; sensor < 4; sensor++)
                Write(tdr, sensor, 16, (ushort)(30 + sensor));
            // Register 0x108 at index 2 set to 1 must show up as both LOL_SiLab and LOS_Clk, and
            // register 9 = 15 as firmware revision 1.5.
            Write(tdr, 2, 0x108, 1);
            TDRWrapper.BoardState state = tdr.GetBoardState();
            Assert.Equal(42, state.BoardId);
            Assert.True(state.IsUsingNewSiLab);
            Assert.Equal(new[] { 30, 31, 32, 33 }, new[] { state.Temperature_sensor0, state.Temperature_sensor1, state.Temperature_sensor2, state.Temperature_sensor3 });
            Assert.True(state.LOL_SiLab);
            Assert.True(state.LOS_Clk);
            Assert.Equal(1.5, state.FirmwareRev);

            // Within 3 s the cached state is returned.
            Write(tdr, 3, 16, 50);
            Assert.Equal(33, tdr.GetBoardState().Temperature_sensor3);
            // GetTemperature reads the register again and sees the new 50.
            Assert.Equal(50, tdr.GetTemperature(3));

            TDRWrapper.BoardSettings settings = tdr.GetBoardSettings();
            Assert.Equal(42, settings.BoardId);
            Assert.Equal(7, settings.board_Model_Number);
            // The settings carry sensor 0's temperature, 30.
            Assert.Equal(30, settings.Temperature_sensor);
            Assert.Equal("2f2bf76a63", settings.serialNumber);

            ushort data = 77, address = 0;
            // The daughter-card write at address 5 must leave 5 in board register 32 at index 0,
            // and the read must return the 77 written.
            tdr.AccessDaughterCardRegister(Operation.Write, 5, ref data);
            data = 0;
            tdr.AccessDaughterCardRegister(Operation.Read, 5, ref data);
            TDRWrapperX64.AccessBoardRegister(35, (ushort)Operation.Read, 0, 32, ref address);
            Assert.Equal(77, data);
            Assert.Equal(5, address);

            // A second instance blocks in APIGetMeasurementData on the FIFO, and a daughter-card
            // read on instance 35 must wait until the FIFO is written.
            string fifo = TorvavikTests.Fifo();
            var measuring = new TDRWrapper(36);
            Assert.True(measuring.APIConnect("localhost", false));
            Assert.True(Configure(measuring, new[] { 1 }));
            TorvavikTests.WaitsForNativeRead(fifo, () => measuring.APIGetMeasurementData(new[] { fifo }),
                () => tdr.AccessDaughterCardRegister(Operation.Read, 5, ref data));
        }
    }
}
