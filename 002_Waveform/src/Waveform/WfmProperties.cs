/*
 * Bundles the HDF5 group, dataset, dataspace and datatype handles for one waveform dataset,
 * together with its size array and untyped data objects.
 */
using HDF5DotNet;

namespace HDF5RWLibrary.Waveform 
{
    public class WfmProperties
    {
        public H5GroupId WfmGroupId { get; set; }
        public H5GroupId WfmDataGroupId { get; set; }
        public H5DataSetId DataSetId { get; set; }
        public H5DataSpaceId DataSpaceId { get; set; }
        public H5DataTypeId DataTypeId{ get; set; }
        public long[] Size { get; set; }
        public object ArrayData { get; set; }
        public object Data { get; set; }
        public string DataName { get; set; }
        internal int DataType { get; set; }

        public WfmProperties() { }
        /// <summary>
        /// Fills six properties and stores the float H5Array as object; WfmDataGroupId, Data,
        /// DataName and DataType keep their defaults.
        /// </summary>
        public WfmProperties(H5GroupId groupId, H5DataSetId dataSetId, H5DataSpaceId dataSpaceId, H5DataTypeId dataTypeId, long[] size, H5Array<float> arrayData)
        {
            WfmGroupId = groupId;
            DataSetId = dataSetId;
            DataSpaceId = dataSpaceId;
            DataTypeId = dataTypeId;
            Size = size;
            ArrayData = arrayData;
        }
    }
}
