/*
 * Writes waveforms to a temporary HDF5 file with the library under test and reads them back. It
 * compares data, source attributes and the clock rate that the reader reports. xUnit builds a new
 * instance for each test, so each test opens the library and gets its own file name; disposal
 * closes the library and deletes the file. One test also writes a file straight through the HDF5
 * API to hold two sources of different data types.
 */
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
        /// <summary>
        /// A GUID name per instance keeps tests from sharing a file.
        /// </summary>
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
            // The sign flips every 50 samples, so the pattern repeats every 100; the doubles copy
            // the floats, and the integer tests below expect the 0.01 and -0.5 given here as scale
            // and offset.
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

            // Reading by name returns a list, and exactly one source matches Channel 1.
            var read = Assert.Single(_functions.ReadH5(_file, "Channel 1"));

            Assert.Equal("Channel 1", read.DataName);
            Assert.Equal(written.Data, read.Data);
            Assert.Equal(written.DoubleData, read.DoubleData);
            Assert.Equal(2, read.WfmObj.NumWaveforms);
            var (w, r) = (written.WfmSource, read.WfmSource);
            // Every written source attribute must come back unchanged; tuples let one assertion
            // cover each group of them.
            Assert.Equal((w.Count, w.DisplnterpFactor, w.MaxBandwidth, w.MinBandwidth, w.NumPoints, w.NumSegments, w.SavedInterpFactor, w.Start, w.WaveAttr),
                (r.Count, r.DisplnterpFactor, r.MaxBandwidth, r.MinBandwidth, r.NumPoints, r.NumSegments, r.SavedInterpFactor, r.Start, r.WaveAttr));
            Assert.Equal((w.XDispOrigin, w.XDispRange, w.XInc, w.XOrg, w.YDispOrigin, w.YDispRange, w.YInc, w.YOrg),
                (r.XDispOrigin, r.XDispRange, r.XInc, r.XOrg, r.YDispOrigin, r.YDispRange, r.YInc, r.YOrg));
            var (wd, rd) = (written.WfmSourceData, read.WfmSourceData);
            Assert.Equal((wd.DataType, wd.DecMode, wd.InfoValid, wd.LfdSeed, wd.MemConIntlvMode, wd.PktSize, wd.RawNumPts, wd.ReductionAllowed, wd.StartIndex),
                (rd.DataType, rd.DecMode, rd.InfoValid, rd.LfdSeed, rd.MemConIntlvMode, rd.PktSize, rd.RawNumPts, rd.ReductionAllowed, rd.StartIndex));
            Assert.Equal(2e6, r.ClockDataRate); // zero crossings every half period of 500 ns
            // The units are read straight from the file to check that the writer stored them on
            // the source's group under /Waveforms.
            Assert.Equal("second", StringAttribute("/Waveforms/Channel 1", "XUnits"));
            Assert.Equal("Volt", StringAttribute("/Waveforms/Channel 1", "YUnits"));

            // Reading and writing leave the file closed and the waveform whole, so it can be written there again.
            _functions.WriteCmprssH5(_file, written);
            Assert.Equal(written.Data, Assert.Single(_functions.ReadH5(_file, "Channel 1")).Data);
        }

        private string StringAttribute(string group, string name)
        {
            // Opens the file read-only, reads the attribute as a 40-byte C string, closes every
            // handle and drops the trailing zero bytes.
            var file = H5F.open(_file, H5F.OpenMode.ACC_RDONLY);
            var groupId = H5G.open(file, group);
            var attribute = H5A.open(groupId, name);
            var type = H5T.copy(H5T.H5Type.C_S1);
            H5T.setSize(type, 40);
            var bytes = new byte[40];
            H5A.read(attribute, type, new H5Array<byte>(bytes));
            H5T.close(type);
            H5A.close(attribute);
            H5G.close(groupId);
            H5F.close(file);
            return System.Text.Encoding.ASCII.GetString(bytes).TrimEnd('\0');
        }

        [Fact]
        public void ReadingAllSourcesFindsTheKnownSourcesOfTheFile()
        {
            _functions.WriteCmprssH5(_file, SquareWave("Memory 2", 300));

            // An empty source name reads every known source present; a name that was never written
            // gives an empty list.
            Assert.Equal(new[] { "Memory 2" }, _functions.ReadH5(_file, "").Select(w => w.DataName));
            Assert.Empty(_functions.ReadH5(_file, "Channel 3"));

            // A float and an int16 source in one file; the int16 one lacks the Start attribute but has its Y scaling.
            var file = H5F.create(_file, H5F.CreateMode.ACC_TRUNC);
            // ACC_TRUNC overwrites the file just written, so only the two sources below remain.
            var waveforms = H5G.create(file, "/Waveforms");
            var space = H5S.create_simple(1, new long[] { 2 });
            var (floatType, shortType, doubleType) = (new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT), new H5DataTypeId(H5T.H5Type.NATIVE_SHORT), new H5DataTypeId(H5T.H5Type.NATIVE_DOUBLE));
            H5G.close(H5G.create(waveforms, "Channel 1"));
            var channel2 = H5G.create(waveforms, "Channel 2");
            // Each dataset sits inside its group and is named as the group plus Data.
            var floats = H5D.create(waveforms, "Channel 1/Channel 1Data", floatType, space);
            var shorts = H5D.create(waveforms, "Channel 2/Channel 2Data", shortType, space);
            H5D.write(floats, floatType, new H5Array<float>(new[] { 0.5f, -0.5f }));
            H5D.write(shorts, shortType, new H5Array<short>(new short[] { 10, -10 }));
            var scalar = H5S.create(H5S.H5SClass.SCALAR);
            // Only Channel 2 gets YInc and YOrg, stored as scalar double attributes.
            foreach (var (name, value) in new[] { ("YInc", 0.25), ("YOrg", 1.0) })
            {
                var attribute = H5A.create(channel2, name, doubleType, scalar);
                H5A.write(attribute, doubleType, new H5Array<double>(new[] { value }));
                H5A.close(attribute);
            }
            H5D.close(floats);
            H5D.close(shorts);
            H5G.close(channel2);
            H5G.close(waveforms);
            H5S.close(space);
            H5S.close(scalar);
            H5F.close(file);

            var both = _functions.ReadH5(_file, "");
            // Float data is read unscaled.
            Assert.Equal(new[] { 0.5, -0.5 }, both[0].DoubleData);
            // The int16 values are scaled as value times YInc plus YOrg: 10 x 0.25 + 1 = 3.5 and
            // -10 x 0.25 + 1 = -1.5.
            Assert.Equal(new[] { 3.5, -1.5 }, both[1].DoubleData);
        }

        [Fact]
        public void IntegerDataIsScaledByYIncAndYOrg()
        {
            var written = SquareWave("Channel 2", 200);
            // With DataType 1 the int16 array is what round trips, and DoubleData is its scaled
            // copy.
            written.WfmSourceData.DataType = 1;
            written.i16Data = Enumerable.Range(0, 200).Select(i => (short)(i - 100)).ToArray();

            _functions.WriteCmprssH5(_file, written);
            var read = Assert.Single(_functions.ReadH5(_file, "Channel 2"));

            Assert.Equal(written.i16Data, read.i16Data);
            // Scale 0.01 and offset -0.5 come from SquareWave: sample -100 reads as -1.5 and
            // sample 99 as 0.49.
            Assert.Equal(written.i16Data.Select(v => v * 0.01 - 0.5), read.DoubleData);
            Assert.Equal(1, read.WfmSourceData.DataType);

            var wide = SquareWave("Channel 3", 200);
            wide.WfmSourceData.DataType = 2;
            // DataType 2 round trips int64 samples, scaled the same way: 199000 reads as 1989.5.
            wide.i64Data = Enumerable.Range(0, 200).Select(i => (long)i * 1000).ToArray();
            _functions.WriteCmprssH5(_file, wide);
            var readWide = Assert.Single(_functions.ReadH5(_file, "Channel 3"));
            Assert.Equal(wide.i64Data, readWide.i64Data);
            Assert.Equal(wide.i64Data.Select(v => v * 0.01 - 0.5), readWide.DoubleData);

            // Unsigned data from 0.5 V to 1.3 V: the clock rate comes from the crossings of its mean.
            var unsigned = SquareWave("Channel 4", 200);
            unsigned.WfmSourceData.DataType = 3;
            // 180 and 100 scale to the two levels; their mean of 140 is crossed every 50 samples,
            // just as zero is by the float wave, which gives the same 2e6.
            unsigned.ui16Data = Enumerable.Range(0, 200).Select(i => (ushort)(i % 100 < 50 ? 180 : 100)).ToArray();
            _functions.WriteCmprssH5(_file, unsigned);
            var readUnsigned = Assert.Single(_functions.ReadH5(_file, "Channel 4"));
            Assert.Equal(unsigned.ui16Data, readUnsigned.ui16Data);
            Assert.Equal(3, readUnsigned.WfmSourceData.DataType);
            Assert.Equal(2e6, readUnsigned.WfmSource.ClockDataRate);
        }
    }
}
