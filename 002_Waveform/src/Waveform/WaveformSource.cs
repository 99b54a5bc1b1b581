/*
 * Defines plain data holders for a waveform: its source metadata, the acquisition details of its
 * samples, frame identification strings and sample arrays, all gathered by WaveformAttr. Building
 * a WaveformAttr builds one of each metadata object. Every WaveformSource constructor first builds
 * two HDF5 enumeration datatypes through the HDF5DotNet H5T API. The nested enums list attribute
 * names in the same order as the matching properties, so their implicit integer values follow
 * declaration order.
 */
using System;
using System.Linq;
using HDF5DotNet;

namespace HDF5RWLibrary.Waveform
{
    /// <summary>
    /// This class is defined as a Waveform object that has attributes intented to describe a Waveform.
    /// The attributes describe the Waveform acquired from the oscilloscope
    /// </summary>
    public class WaveformSource
    {
        public int Count { get; set; }
        public int DisplnterpFactor { get; set; }
        public int InterpSetting { get; set; }
        public double MaxBandwidth { get; set; }
        public double MinBandwidth { get; set; } 
        public int NumPoints { get; set; }
        public int NumSegments { get; set; }
        public int SavedInterpFactor { get; set; }
        public int Start { get; set; }
        public int WaveAttr { get; set; }
        public int WaveformType { get; set; }
        public double XDispOrigin { get; set; }
        public float XDispRange { get; set; } 
        public double XInc { get; set; }
        public double XOrg { get; set; }
        public string XUnits { get; set; }
        public double YDispOrigin { get; set; }
        public float YDispRange { get; set; }
        public double YInc { get; set; }
        public double YOrg { get; set; }
        public string YUnits { get; set; }
        public double ClockDataRate { get; set; }

        /// <summary>
        /// Handle to the enumeration datatype built in Init, mapping UNKNOWN, NORMAL, PEAK_DETECT
        /// and AVERAGE to 0 through 3; WaveformType is a plain int and nothing here ties the two
        /// together.
        /// </summary>
        public H5DataTypeId eWfmType { get; set; }
        /// <summary>
        /// Handle to the interpolation enumeration from Init, mapping INTERP_OFF to 0, INTERP_AUTO
        /// to 1 and INTERP_1 through INTERP_16 to 2 through 6.
        /// </summary>
        public H5DataTypeId eInterpSettingType { get; set; }

        /// <summary>
        /// Both constructors call this first, so each new instance creates two new HDF5 datatypes
        /// through H5T.create, both enumerations with a 2-byte base.
        /// </summary>
        private void Init()
        {
            // Declared short so each inserted value matches the 2-byte size given to H5T.create;
            // the one variable is reassigned before every enumInsert call, which takes it by ref.
            short value;

            // Initialize Waveform Type
            eWfmType = H5T.create(H5T.CreateClass.ENUM, 2);
            value = 0; H5T.enumInsert(eWfmType, "UNKNOWN", ref value);
            value = 1; H5T.enumInsert(eWfmType, "NORMAL", ref value);
            value = 2; H5T.enumInsert(eWfmType, "PEAK_DETECT", ref value);
            value = 3; H5T.enumInsert(eWfmType, "AVERAGE", ref value);

            // Initialize Interpolation Type
            eInterpSettingType = H5T.create(H5T.CreateClass.ENUM, 2);
            value = 0; H5T.enumInsert(eInterpSettingType, "INTERP_OFF", ref value);
            value = 1; H5T.enumInsert(eInterpSettingType, "INTERP_AUTO", ref value);
            value = 2; H5T.enumInsert(eInterpSettingType, "INTERP_1", ref value);
            value = 3; H5T.enumInsert(eInterpSettingType, "INTERP_2", ref value);
            value = 4; H5T.enumInsert(eInterpSettingType, "INTERP_4", ref value);
            value = 5; H5T.enumInsert(eInterpSettingType, "INTERP_8", ref value);
            value = 6; H5T.enumInsert(eInterpSettingType, "INTERP_16", ref value);
        }

        public WaveformSource()
        {
            Init();

            // Every numeric property starts at zero, while the units strings get String.Empty
            // rather than null.
            Count = 0;
            DisplnterpFactor = 0;
            InterpSetting = 0;
            MaxBandwidth = 0;
            MinBandwidth = 0;
            NumPoints = 0;
            NumSegments = 0;
            SavedInterpFactor = 0;
            Start = 0;
            WaveAttr = 0;
            WaveformType = 0;
            XDispOrigin = 0;
            XDispRange = 0;
            XInc = 0;
            XOrg = 0;
            XUnits = String.Empty;
            YDispOrigin = 0;
            YDispRange = 0;
            YInc = 0;
            YOrg = 0;
            YUnits = String.Empty;
            ClockDataRate = 0;
        }
        /// <summary>
        /// After Init, assigns each argument to the property in the same position; xUnits and
        /// yUnits are stored as passed, null included, and CLKDataRate fills ClockDataRate.
        /// </summary>
        public WaveformSource(int count, int displnterpFactor, int interpSetting, double maxBandwidth, double minBandwidth,
                              int numPoints, int numSegments, int savedInterpFactor, int start, int waveAttr, int waveformType, 
                              double xDispOrigin, float xDispRange, double xInc, double xOrg, string xUnits,
                              double yDispOrigin, float yDispRange, double yInc, double yOrg, string yUnits,
                              double CLKDataRate)
        {
            Init();

            Count = count;
            DisplnterpFactor = displnterpFactor;
            InterpSetting = interpSetting;
            MaxBandwidth = maxBandwidth;
            MinBandwidth = minBandwidth;
            NumPoints = numPoints;
            NumSegments = numSegments;
            SavedInterpFactor = savedInterpFactor;
            Start = start;
            WaveAttr = waveAttr;
            WaveformType = waveformType;
            XDispOrigin = xDispOrigin;
            XDispRange = xDispRange;
            XInc = xInc;
            XOrg = xOrg;
            XUnits = xUnits;
            YDispOrigin = yDispOrigin;
            YDispRange = yDispRange;
            YInc = yInc;
            YOrg = yOrg;
            YUnits = yUnits;
            ClockDataRate = CLKDataRate;
        }

        /// <summary>
        /// Members take implicit values 0 to 20 in declaration order, so inserting or reordering a
        /// member shifts every later value; ClockDataRate has no member, and WavAttr stands for the
        /// WaveAttr property.
        /// </summary>
        public enum WfmSourceAttrType
        {
            Count,
            DisplnterpFactor,
            InterpSetting,
            MaxBandwidth,
            MinBandwidth,
            NumPoints,
            NumSegments,
            SavedInterpFactor,
            Start,
            WavAttr,
            WaveformType,
            XDispOrigin,
            XDispRange,
            XInc,
            XOrg,
            XUnits,
            YDispOrigin,
            YDispRange,
            YInc,
            YOrg,
            YUnits
        }
    }

    public class WaveformSourceData
    {
        public int DataType { get; set; }
        public int DecMode { get; set; }
        public bool InfoValid { get; set; }
        public uint LfdSeed { get; set; }
        public int MemConIntlvMode { get; set; }
        public int PktSize { get; set; }
        public int RawNumPts { get; set; }
        public bool ReductionAllowed { get; set; }
        public uint StartIndex { get; set; }

        /// <summary>
        /// Sets every numeric property to zero and both flags to false.
        /// </summary>
        public WaveformSourceData()
        {
            DataType = 0;
            DecMode = 0;
            InfoValid = false;
            LfdSeed = 0;
            MemConIntlvMode = 0;
            PktSize = 0;
            RawNumPts = 0;
            ReductionAllowed = false;
            StartIndex = 0;
        }
        public WaveformSourceData(int dataType, int decMode, bool infoValid, uint lfdSeed, int memConIntlvlMode, int pktSize, int rawNumPts, bool reductionAllowed, uint startIndex)
        {
            DataType = dataType;
            DecMode = decMode;
            InfoValid = infoValid;
            LfdSeed = lfdSeed;
            MemConIntlvMode = memConIntlvlMode;
            PktSize = pktSize;
            RawNumPts = rawNumPts;
            ReductionAllowed = reductionAllowed;
            StartIndex = startIndex;
        }

        /// <summary>
        /// Lists the nine WaveformSourceData properties in the same order, with implicit values 0
        /// to 8.
        /// </summary>
        public enum WfmSourceDataType
        {
            DataType,
            DecMode,
            InfoValid,
            LfdSeed,
            MemConIntlvMode,
            PktSize,
            RawNumPts,
            ReductionAllowed,
            StartIndex
        }
    }

    /// <summary>
    /// Has no constructor, so Model, Serial and Date stay null until assigned, even inside a newly
    /// built WaveformAttr.
    /// </summary>
    public class FrameInfo
    {
        public string Model { get; set; }
        public string Serial { get; set; }
        public string Date { get; set; }
    }

    public class WaveformAttr
    {
        public WaveformsObj WfmObj { get; set; }
        public WaveformSource WfmSource { get; set; }
        public WaveformSourceData WfmSourceData { get; set; }
        public FrameInfo FrameInfo { get; set; }
        public string DataName { get; set; }
        public double[] DoubleData { get; set; }
        public float[] Data { get; set; }
        public short[] i16Data { get; set; }
        public Int64[] i64Data { get; set; }
        public UInt16[] ui16Data { get; set; }
        /// <summary>
        /// Creates default instances of all four metadata objects so their properties can be set
        /// directly; DataName starts empty while the five sample arrays stay null.
        /// </summary>
        public WaveformAttr()
        {
            WfmObj = new WaveformsObj();
            WfmSource = new WaveformSource();
            WfmSourceData = new WaveformSourceData();
            FrameInfo = new Waveform.FrameInfo(); 
            DataName = "";
        }
    }

    /// <summary>
    /// Implicit values: Channel is 0, memory is 1, function is 2.
    /// </summary>
    public enum SourceName
    {
        Channel,
        memory,
        function
    }
}
