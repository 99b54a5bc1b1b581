// 002: write a compressed waveform file and read it back.
using System;
using System.Linq;
using HDF5RWLibrary;
using HDF5RWLibrary.Waveform;

namespace Examples
{
    public static class WaveformExample
    {
        public static void Run(string file)
        {
            // A 1 MHz square wave of +-0.4 V sampled every 10 ns.
            var points = 4000;
            // Samples 0–49 of every 100 are +0.4 and samples 50–99 are −0.4, so one period is 100
            // × 10 ns = 1 µs, and 4000 points hold 40 periods.
            var data = Enumerable.Range(0, points).Select(i => i % 100 < 50 ? 0.4f : -0.4f).ToArray();
            // Data and DoubleData hold the same samples, once as float and once as double.
            var waveform = new WaveformAttr { DataName = "Channel 1", Data = data, DoubleData = data.Select(v => (double)v).ToArray() };
            waveform.WfmObj.NumWaveforms = 1;
            waveform.WfmSource = new WaveformSource(1, 1, 0, 1e9, 0, points, 0, 1, 0, 0, 1, 0, 40e-6f, 10e-9, 0, "second", 0, 1f, 0.01, 0, "Volt", 0);
            waveform.WfmSourceData = new WaveformSourceData(0, 0, true, 12345, 0, 0, points, false, 0);

            var functions = new Functions();
            // The library is opened before any write or read, and CloseH5 in finally runs even
            // when writing or reading throws.
            functions.OpenH5();
            try
            {
                functions.WriteCmprssH5(file, waveform);
                // Single() throws unless exactly one source named "Channel 1" is read back.
                var channel = functions.ReadH5(file, "Channel 1").Single();
                // Index 50 is the first sample of the low half, so the line shows the high level
                // three times and then the low level.
                Console.WriteLine($"{channel.DataName}: {channel.DoubleData.Length} points, first values {string.Join(", ", channel.DoubleData.Take(3))} ... {channel.DoubleData[50]}");
                var source = channel.WfmSource;
                Console.WriteLine($"XInc {source.XInc} s, XOrg {source.XOrg}, YInc {source.YInc}, YOrg {source.YOrg}, NumPoints {source.NumPoints}, MaxBandwidth {source.MaxBandwidth}");
                Console.WriteLine($"RawNumPts {channel.WfmSourceData.RawNumPts}, LfdSeed {channel.WfmSourceData.LfdSeed}, InfoValid {channel.WfmSourceData.InfoValid}");
                Console.WriteLine($"clock data rate: {source.ClockDataRate} Hz");
                Console.WriteLine("all sources in the file: " + string.Join(", ", functions.ReadH5(file, "").Select(w => w.DataName)));
            }
            finally
            {
                functions.CloseH5();
            }
        }
    }
}
