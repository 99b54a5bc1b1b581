using HDF5DotNet;
using HDF5RWLibrary;

namespace HDF5RWLibrary.Waveform
{
    /// <summary>
    /// This class is meant to describe the state and actions of the HDF5 & HDFView 1.8.17
    /// Waveform source object descriptions are also defined in WaveformSource.cs as well
    /// </summary>
    public class WaveformsObj
    {
        private int mNumWaveforms;
        public int NumWaveforms {
            get
            {
                return mNumWaveforms;
            }
            // Any int is stored unchanged, including zero or negative values; nothing here checks
            // the range.
            set
            {
                mNumWaveforms = value;
            }
        }

        public enum WfmObjAttrType
        {
            NumWaveforms
        }

        /// <summary>
        /// A new object reports zero waveforms until a count is assigned.
        /// </summary>
        public WaveformsObj()
        {
            mNumWaveforms = 0;
        }
        public WaveformsObj(int NumWaveforms)
        {
            mNumWaveforms = NumWaveforms;
        }
    }
}
