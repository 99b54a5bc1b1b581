using System;
using System.IO;
using System.Linq;
using HDF5DotNet;
using HDF5RWLibrary;
using HDF5RWLibrary.Waveform;
using Xunit;

namespace Tests.Waveform
{
    public sealed class WaveformTests : IDisposable
    {
        private readonly Functions _functions = new Functions();
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".h5");

        public WaveformTests()
        {
            _functions.OpenH5();
        }

        public void Dispose()
        {
            _functions.CloseH5();
            File.Delete(_file);
        }

        private static WaveformAttr SquareWave(string name, int points)
        {
            // A 1 MHz square wave of +-0.4 V sampled every 10 ns.
            var data = Enumerable.Range(0, points).Select(i => i % 100 < 50 ? 0.4f : -0.4f).ToArray();
            return new WaveformAttr
            {
                DataName = name, Data = data, DoubleData = data.Select(v => (double)v).ToArray(),
                WfmObj = new WaveformsObj(2),
                WfmSource = new WaveformSource(3, 4, 2, 1.5e9, 1e3, points, 5, 6, 7, 8, 1, -2.5, 40e-6f, 10e-9, -1e-6, "second", 0.25, 1.5f, 0.01, -0.5, "Volt", 0),
                WfmSourceData = new WaveformSourceData(0, 9, true, 4000000000, 10, 11, points, true, 3000000000)
            };
        }

        [Fact]
        public void WriteThenReadOneSourceKeepsDataAttributesAndFindsTheClockRate()
        {
            var written = SquareWave("Channel 1", 1000);
            _functions.WriteCmprssH5(_file, written);

            var read = Assert.Single(_functions.ReadH5(_file, "Channel 1"));

            Assert.Equal("Channel 1", read.DataName);
            Assert.Equal(written.Data, read.Data);
            Assert.Equal(written.DoubleData, read.DoubleData);
            Assert.Equal(2, read.WfmObj.NumWaveforms);
            var (w, r) = (written.WfmSource, read.WfmSource);
            Assert.Equal((w.Count, w.DisplnterpFactor, w.MaxBandwidth, w.MinBandwidth, w.NumPoints, w.NumSegments, w.SavedInterpFactor, w.Start, w.WaveAttr),
                (r.Count, r.DisplnterpFactor, r.MaxBandwidth, r.MinBandwidth, r.NumPoints, r.NumSegments, r.SavedInterpFactor, r.Start, r.WaveAttr));
            Assert.Equal((w.XDispOrigin, w.XDispRange, w.XInc, w.XOrg, w.YDispOrigin, w.YDispRange, w.YInc, w.YOrg),
                (r.XDispOrigin, r.XDispRange, r.XInc, r.XOrg, r.YDispOrigin, r.YDispRange, r.YInc, r.YOrg));
            var (wd, rd) = (written.WfmSourceData, read.WfmSourceData);
            Assert.Equal((wd.DataType, wd.DecMode, wd.InfoValid, wd.LfdSeed, wd.MemConIntlvMode, wd.PktSize, wd.RawNumPts, wd.ReductionAllowed, wd.StartIndex),
                (rd.DataType, rd.DecMode, rd.InfoValid, rd.LfdSeed, rd.MemConIntlvMode, rd.PktSize, rd.RawNumPts, rd.ReductionAllowed, rd.StartIndex));
            Assert.Equal(2e6, r.ClockDataRate); // zero crossings every half period of 500 ns
            Assert.Equal("second", StringAttribute("/Waveforms/Channel 1", "XUnits"));
            Assert.Equal("Volt", StringAttribute("/Waveforms/Channel 1", "YUnits"));
        }

        private string StringAttribute(string group, string name)
        {
            var file = H5F.open(_file, H5F.OpenMode.ACC_RDONLY);
            var type = H5T.copy(H5T.H5Type.C_S1);
            H5T.setSize(type, 40);
            var bytes = new byte[40];
            H5A.read(H5A.open(H5G.open(file, group), name), type, new H5Array<byte>(bytes));
            return System.Text.Encoding.ASCII.GetString(bytes).TrimEnd('\0');
        }

        [Fact]
        public void ReadingAllSourcesFindsTheKnownSourcesOfTheFile()
        {
            _functions.WriteCmprssH5(_file, SquareWave("Memory 2", 300));

            Assert.Equal(new[] { "Memory 2" }, _functions.ReadH5(_file, "").Select(w => w.DataName));
            Assert.Empty(_functions.ReadH5(_file, "Channel 3"));
        }

        [Fact]
        public void Int16DataIsScaledByYIncAndYOrg()
        {
            var written = SquareWave("Channel 2", 200);
            written.WfmSourceData.DataType = 1;
            written.i16Data = Enumerable.Range(0, 200).Select(i => (short)(i - 100)).ToArray();

            _functions.WriteCmprssH5(_file, written);
            var read = Assert.Single(_functions.ReadH5(_file, "Channel 2"));

            Assert.Equal(written.i16Data, read.i16Data);
            Assert.Equal(written.i16Data.Select(v => v * 0.01 - 0.5), read.DoubleData);
            Assert.Equal(1, read.WfmSourceData.DataType);
        }
    }
}
