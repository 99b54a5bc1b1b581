/*
 * Writes oscilloscope-style waveforms to HDF5 files and reads them back through the HDF5DotNet
 * wrapper. On the write path, WriteCmprssH5 creates a file with a "/Waveforms" group and hands it
 * to CreateWaveformsGroup, which stores one compressed one-dimensional sample dataset and attaches
 * scalar attributes through the CreateAttributes overloads. On the read path, ReadH5 opens the
 * file read-only and GetWfmPropertiesMethod locates each source's subgroup and dataset, detects
 * the stored element type and reads the raw samples. ReadWaveformProperties then reads the
 * attributes, scales the samples to doubles and estimates a rate with FindClkEdge. The DataType
 * field carries the detected type code from detection into each WfmProperties, and FileLogger
 * records every error that is caught and skipped. OpenH5 and CloseH5 wrap the library's H5.Open
 * and H5.Close and bracket the other calls.
 */
using HDF5DotNet;
using HDF5RWLibrary.Waveform;
using Logger;
using Logger.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HDF5RWLibrary
{
    /// <summary>
    /// The same numeric codes are used on both paths: 0 float, 1 Int16, 2 Int64 and 3 UInt16. They
    /// choose the stored type in CreateWaveformsGroup, are set during type detection in
    /// GetWfmPropertiesMethod, and pick the cast and scaling in ReadWaveformProperties.
    /// </summary>
    public class Functions
    {
        /// <summary>
        /// Every caught failure in this class ends up here as its exception message at
        /// LogType.INFOR. Reading then carries on instead of stopping, so the log is the only
        /// record that an attribute or dataset was skipped.
        /// </summary>
        private FileLogger FileLogger = new FileLogger();
        /// <summary>
        /// Type code of the dataset most recently examined by GetWfmPropertiesMethod, which copies
        /// it into WfmProperties.DataType. It is instance state, so successive calls on the same
        /// Functions object share it.
        /// </summary>
        private int DataType;

        /// <summary>
        /// Create a new H5 File.
        /// </summary>
        /// <param name="FilePath">Full file path.</param>
        /// <returns></returns>
        private H5FileId CreateFileID(string FilePath)
        {
            //Create file.
            H5FileId FileId = H5F.create(FilePath, H5F.CreateMode.ACC_TRUNC,
                new H5PropertyListId(H5P.Template.DEFAULT), new H5PropertyListId(H5P.Template.DEFAULT));
            // The file is created with ACC_TRUNC, so an existing file at FilePath is replaced
            // without warning. The caller owns the returned id and must close it with H5F.close
            // after all groups and datasets under it are done.
            return FileId;
        }

        /// <summary>
        /// Create the file type group in H5 file.
        /// </summary>
        /// <param name="RANK">RANK</param>
        /// <param name="FileTypeGroupId">Group id of file type.</param>
        /// <param name="FileTypeDataSetName">File type dataset name.</param>
        private void CreateFileTypeGroup(int RANK, H5GroupId FileTypeGroupId, string FileTypeDataSetName)
        {
            //Set the values to store.
            byte[] data = System.Text.Encoding.ASCII.GetBytes("Agilent Waveform");

            //Create the dataspace for the array.
            H5DataSpaceId DataSpaceId = H5S.create(H5S.H5SClass.SCALAR);

            //Create the dataset creation and transfer property lists.
            H5PropertyListId CreatePropertyListId = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
            // The default list fills the transfer-property slot of H5D.write below; the scalar
            // dataspace serves as both memory and file space, so exactly one string element is
            // written.
            H5PropertyListId TransferPropertyListId = new H5PropertyListId(H5P.Template.DEFAULT);

            //Create the data type for storage.
            H5DataTypeId DataTypeId = H5T.copy(H5T.H5Type.C_S1);
            // Copying C_S1 and resizing it to 40 bytes gives a fixed-length string type. The
            // dataset stores exactly one 40-byte string.
            H5T.setSize(DataTypeId, 40);

            //Create the dataset.
            H5DataSetId FileTypeDataSetId = H5D.create(FileTypeGroupId, FileTypeDataSetName, DataTypeId, DataSpaceId);

            //Write the sample raw data to the dataset.
            H5D.write<byte>(FileTypeDataSetId, DataTypeId, DataSpaceId, DataSpaceId, TransferPropertyListId, new H5Array<byte>(data));

            //Close the dataspace and dataset.
            H5S.close(DataSpaceId);
            // The type and dataset ids created here are released before returning. FileTypeGroupId
            // stays open because it belongs to the caller.
            H5T.close(DataTypeId);
            H5D.close(FileTypeDataSetId);
        }

        /// <summary>
        /// Builds one 46-byte record from three text fields: model and serial are padded with
        /// spaces to 12 characters and date to 22. That makes 12 + 12 + 22 = 46 bytes, matching the
        /// compound type with members at offsets 0, 12 and 24. Values longer than their field are
        /// not cut, so they push the later fields out of place.
        /// </summary>
        private void CreateFrameGroup(int RANK, H5GroupId FrameGroupId, string FrameDataSetName, string model, string serial, string date)
        {
            //Set the values to store.
            if (model.Length < 12)
            {
                // Quotient is the number of spaces still missing. For example, a 5-character model
                // gets 12 - 5 = 7 spaces and ends up exactly 12 characters long.
                int Quotient = 12 - model.Length;
                for (int i = 0; i < Quotient; i++)
                {
                    model += " ";
                }
            }
            // Same padding rule as for model: a serial of 8 characters gets 4 spaces.
            if (serial.Length < 12)
            {
                int Quotient = 12 - serial.Length;
                for (int i = 0; i < Quotient; i++)
                {
                    serial += " ";
                }
            }
            // The date field is wider: a 19-character date gets 22 - 19 = 3 spaces.
            if (date.Length < 22)
            {
                int Quotient = 22 - date.Length;
                for (int i = 0; i < Quotient; i++)
                {
                    date += " ";
                }
            }
            // ASCII encodes one byte per character, so with in-range inputs the array is exactly
            // 46 bytes and lines up with the compound layout.
            byte[] data = System.Text.Encoding.ASCII.GetBytes(model + serial + date);

            //Create the dataspace for the array.
            H5DataSpaceId DataSpaceId = H5S.create(H5S.H5SClass.SCALAR);

            //Create data type.
            H5DataTypeId DataTypeId = H5T.create(H5T.CreateClass.COMPOUND, 46);
            // Each member is its own fixed-length string type, sized below as 12, 12 and 22 bytes
            // to match the padded fields.
            H5DataTypeId MemberTypeId1 = H5T.copy(H5T.H5Type.C_S1);
            H5DataTypeId MemberTypeId2 = H5T.copy(H5T.H5Type.C_S1);
            H5DataTypeId MemberTypeId3 = H5T.copy(H5T.H5Type.C_S1);
            H5T.setSize(MemberTypeId1, 12);
            H5T.setSize(MemberTypeId2, 12);
            H5T.setSize(MemberTypeId3, 22);

            H5T.insert(DataTypeId, model, 0, MemberTypeId1);
            H5T.insert(DataTypeId, serial, 12, MemberTypeId2);
            H5T.insert(DataTypeId, date, 12 + 12, MemberTypeId3);

            // This is the type the dataset is created and written with. Its members Model (offset
            // 0, 12 bytes), Serial (offset 12, 12 bytes) and Date (offset 24, 22 bytes) fill the
            // 46-byte compound exactly, which is also the buffer size ReadFrameInfo reads back.
            H5DataTypeId DataTypeId2 = H5T.create(H5T.CreateClass.COMPOUND, 46);
            H5T.insert(DataTypeId2, "Model", 0, MemberTypeId1);
            H5T.insert(DataTypeId2, "Serial", 12, MemberTypeId2);
            H5T.insert(DataTypeId2, "Date", 12 + 12, MemberTypeId3);

            //Create the dataset.
            H5DataSetId AgilentWaveformDataSetId 
                = H5D.create(FrameGroupId, FrameDataSetName, DataTypeId2, DataSpaceId);

            //Write the sample raw data to the dataset.
            H5D.write<byte>(AgilentWaveformDataSetId, DataTypeId2, new H5Array<byte>(data));

            //Close the data space and dataset.
            H5S.close(DataSpaceId);
            // Both compound types and all three member types are separate ids, and each is closed
            // individually along with the dataset. FrameGroupId stays with the caller.
            H5T.close(DataTypeId);
            H5T.close(DataTypeId2);
            H5T.close(MemberTypeId1);
            H5T.close(MemberTypeId2);
            H5T.close(MemberTypeId3);
            H5D.close(AgilentWaveformDataSetId);
        }

        /// <summary>
        /// Create waveform subgroup in H5 file.
        /// </summary>
        /// <param name="RANK">RANK.</param>
        /// <param name="WaveformsGroupId">Group id of waveform.</param>
        /// <param name="WaveformSubGroupName">Waveform subgroup name.</param>
        /// <param name="WaveformSubGroupDataSetName">Waveform subgroup dataset name.</param>
        /// <param name="WfmAttr">Waveform attributes.</param>
        private void CreateWaveformsGroup(int RANK, H5GroupId WaveformsGroupId, string WaveformSubGroupName, string WaveformSubGroupDataSetName, WaveformAttr WfmAttr)
        {
            //Create number of waveform attribute.
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, WaveformsGroupId, "NumWaveforms", WfmAttr.WfmObj.NumWaveforms);

            //Create waveform subgroup.
            H5GroupId SubGroupId = H5G.create(WaveformsGroupId, WaveformSubGroupName);

            //List the dimensions of the array to store.
            long[] dims = new long[RANK];
            // The stored length comes from DoubleData, while the samples written further down come
            // from the typed array selected by DataType. Both arrays must therefore be set and
            // have the same length. Only dims[0] is filled, so RANK is expected to be 1, as
            // WriteCmprssH5 passes.
            dims[0] = WfmAttr.DoubleData.Length;
            // A maximum of -1 is HDF5's unlimited extent. An unlimited dimension requires chunked
            // layout, which is why setChunk is called on the creation list before the dataset is
            // created.
            long[] MaxDims = new long[] { -1 };

            //Create the dataspace for the array.
            H5DataSpaceId DataSpaceId = H5S.create_simple(RANK, dims, MaxDims);

            //Create the dataset creation property list, add the deflate filter,
            //and set the chunk size.
            H5PropertyListId CreatePropertyListId = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
            // The default list is passed in every slot of H5D.create and H5D.write that is not the
            // creation list, meaning default link, access and transfer behaviour.
            H5PropertyListId TransferPropertyListId = new H5PropertyListId(H5P.Template.DEFAULT);

            //Create the data type for storage.
            H5DataTypeId DataTypeId = H5T.copy(H5T.H5Type.C_S1);
            H5T.setSize(DataTypeId, 40);

            // The chunk size equals the whole waveform length, so the dataset is stored as a
            // single chunk, and that one chunk is what the deflate filter compresses.
            H5P.setChunk(CreatePropertyListId, dims);
            // Deflate level 6 on HDF5's 0–9 scale, which trades some compression ratio for speed.
            H5P.setDeflate(CreatePropertyListId, 6);

            //Create the dataset.
            H5DataSetId WaveformsDataSetId = null;
            // The stored element type follows WfmSourceData.DataType: 0 float, 1 short, 2 Int64, 3
            // ushort. Any other value leaves WaveformsDataSetId null. WriteCmprssH5 passes an
            // absolute path ending in the subgroup created just above, so that subgroup must exist
            // before this call.
            if (WfmAttr.WfmSourceData.DataType == 0)
            {
                // Arguments after the dataspace are the link-creation list, the creation list
                // (chunking and deflate) and the access list, in that order.
                WaveformsDataSetId = H5D.create(WaveformsGroupId, WaveformSubGroupDataSetName, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT),
                    DataSpaceId, TransferPropertyListId, CreatePropertyListId, TransferPropertyListId);
            }
            else if (WfmAttr.WfmSourceData.DataType == 1)
            {
                WaveformsDataSetId = H5D.create(WaveformsGroupId, WaveformSubGroupDataSetName, new H5DataTypeId(H5T.H5Type.NATIVE_SHORT), 
                    DataSpaceId, TransferPropertyListId, CreatePropertyListId, TransferPropertyListId);
            }
            else if (WfmAttr.WfmSourceData.DataType == 2)
            {
                WaveformsDataSetId = H5D.create(WaveformsGroupId, WaveformSubGroupDataSetName, new H5DataTypeId(H5T.H5Type.NATIVE_LLONG),
                    DataSpaceId, TransferPropertyListId, CreatePropertyListId, TransferPropertyListId);
            }
            else if (WfmAttr.WfmSourceData.DataType == 3)
            {
                WaveformsDataSetId = H5D.create(WaveformsGroupId, WaveformSubGroupDataSetName, new H5DataTypeId(H5T.H5Type.NATIVE_USHORT),
                    DataSpaceId, TransferPropertyListId, CreatePropertyListId, TransferPropertyListId);
            }

            #region =============Create waveform subgroup attributes...
            //Create waveform subgroup attributes...
            CreateAttributes<int>(H5T.copy(WfmAttr.WfmSource.eWfmType), new long[] { 1 }, SubGroupId, "WaveformType", WfmAttr.WfmSource.WaveformType);
            // Every attribute gets a fresh H5T.copy because CreateAttributes closes the type id it
            // receives. Reusing one id across calls would hand a closed id to the second call.
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, SubGroupId, "Start", WfmAttr.WfmSource.Start);
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, SubGroupId, "NumPoints", WfmAttr.WfmSource.NumPoints);
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, SubGroupId, "NumSegments", WfmAttr.WfmSource.NumSegments);
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, SubGroupId, "Count", WfmAttr.WfmSource.Count);
            // Numeric values travel to CreateAttributes as text through ToString and are parsed
            // back by their generic type. For example, a XDispRange of 2.5 becomes "2.5" and then
            // the float 2.5.
            CreateAttributes<float>(H5T.copy(H5T.H5Type.NATIVE_FLOAT), new long[] { 1 }, SubGroupId, "XDispRange", WfmAttr.WfmSource.XDispRange);
            CreateAttributes<double>(H5T.copy(H5T.H5Type.NATIVE_DOUBLE), new long[] { 1 }, SubGroupId,
                "XDispOrigin", WfmAttr.WfmSource.XDispOrigin);
            CreateAttributes<double>(H5T.copy(H5T.H5Type.NATIVE_DOUBLE), new long[] { 1 }, SubGroupId, "XInc", WfmAttr.WfmSource.XInc);
            CreateAttributes<double>(H5T.copy(H5T.H5Type.NATIVE_DOUBLE), new long[] { 1 }, SubGroupId, "XOrg", WfmAttr.WfmSource.XOrg);
            // String attributes become 40-byte fixed strings padded with NUL characters inside
            // CreateAttributes.
            CreateAttributes<string>(H5T.copy(H5T.H5Type.C_S1), new long[] { 1 }, SubGroupId, "XUnits", WfmAttr.WfmSource.XUnits);
            CreateAttributes<float>(H5T.copy(H5T.H5Type.NATIVE_FLOAT), new long[] { 1 }, SubGroupId, "YDispRange", WfmAttr.WfmSource.YDispRange);
            CreateAttributes<double>(H5T.copy(H5T.H5Type.NATIVE_DOUBLE), new long[] { 1 }, SubGroupId,
                "YDispOrigin", WfmAttr.WfmSource.YDispOrigin);
            CreateAttributes<double>(H5T.copy(H5T.H5Type.NATIVE_DOUBLE), new long[] { 1 }, SubGroupId, "YInc", WfmAttr.WfmSource.YInc);
            CreateAttributes<double>(H5T.copy(H5T.H5Type.NATIVE_DOUBLE), new long[] { 1 }, SubGroupId, "YOrg", WfmAttr.WfmSource.YOrg);
            CreateAttributes<string>(H5T.copy(H5T.H5Type.C_S1), new long[] { 1 }, SubGroupId, "YUnits", WfmAttr.WfmSource.YUnits);
            CreateAttributes<double>(H5T.copy(H5T.H5Type.NATIVE_DOUBLE), new long[] { 1 }, SubGroupId,
                "MinBandwidth", WfmAttr.WfmSource.MinBandwidth);
            CreateAttributes<double>(H5T.copy(H5T.H5Type.NATIVE_DOUBLE), new long[] { 1 }, SubGroupId,
                "MaxBandwidth", WfmAttr.WfmSource.MaxBandwidth);
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, SubGroupId,
                "SavedInterpFactor", WfmAttr.WfmSource.SavedInterpFactor);
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, SubGroupId,
                "DisplnterpFactor", WfmAttr.WfmSource.DisplnterpFactor);
            // InterpSetting is written with a copy of the enum type held in eInterpSettingType
            // rather than a native int, just as WaveformType is above.
            CreateAttributes<int>(H5T.copy(WfmAttr.WfmSource.eInterpSettingType), new long[] { 1 },
                SubGroupId, "InterpSetting", WfmAttr.WfmSource.InterpSetting);
            // Stored under the name "WavAttr", the same name the reader asks for through
            // WfmSourceAttrType.WavAttr.
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, SubGroupId,
                "WavAttr", WfmAttr.WfmSource.WaveAttr);
            #endregion

            #region =============Create waveform dataset attributes...
            //Create waveform dataset attributes...
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, WaveformsDataSetId,
                "DataType", WfmAttr.WfmSourceData.DataType);
            // This second group of attributes goes on the dataset itself, not on the subgroup. The
            // reader looks for it there through its DataSetId overloads.
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, WaveformsDataSetId,
                "DecMode", WfmAttr.WfmSourceData.DecMode);
            // Booleans are stored as a native int holding 1 or 0.
            CreateAttributes<bool>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, WaveformsDataSetId,
                "InfoValid", WfmAttr.WfmSourceData.InfoValid);
            // Unsigned values keep a NATIVE_UINT type so that a value above int.MaxValue still
            // fits.
            CreateAttributes<uint>(H5T.copy(H5T.H5Type.NATIVE_UINT), new long[] { 1 }, WaveformsDataSetId,
                "LfdSeed", WfmAttr.WfmSourceData.LfdSeed);
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, WaveformsDataSetId,
                "MemConIntlvMode", WfmAttr.WfmSourceData.MemConIntlvMode);
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, WaveformsDataSetId,
                "PktSize", WfmAttr.WfmSourceData.PktSize);
            CreateAttributes<int>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, WaveformsDataSetId,
                "RawNumPts", WfmAttr.WfmSourceData.RawNumPts);
            CreateAttributes<bool>(H5T.copy(H5T.H5Type.NATIVE_INT), new long[] { 1 }, WaveformsDataSetId,
                "ReductionAllowed", WfmAttr.WfmSourceData.ReductionAllowed);
            CreateAttributes<uint>(H5T.copy(H5T.H5Type.NATIVE_UINT), new long[] { 1 }, WaveformsDataSetId,
                "StartIndex", WfmAttr.WfmSourceData.StartIndex);
            #endregion

            //Create wanted selected range, hyperslab.
            long[] offset = new long[dims.Length];
            // An offset of 0 with a count equal to the full length selects the whole file extent.
            offset[0] = 0;
            H5S.selectHyperslab(DataSpaceId, H5S.SelectOperator.SET, offset, dims);
            // The memory dataspace has the same shape as the selection, so the entire array is
            // written in one call.
            H5DataSpaceId MemSpaceId = H5S.create_simple(RANK, dims);

            //Write the fileformat data into dataset.
            if (WfmAttr.WfmSourceData.DataType == 0)
            {
                // Each branch writes the typed array that matches DataType: Data for 0, i16Data
                // for 1, i64Data for 2, ui16Data for 3. These arrays are not derived from
                // DoubleData here, so the caller fills the matching one.
                H5D.write<float>(WaveformsDataSetId, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT), MemSpaceId, DataSpaceId,
                    TransferPropertyListId, new H5Array<float>(WfmAttr.Data));
            }
            else if (WfmAttr.WfmSourceData.DataType == 1)
            {
                H5D.write<Int16>(WaveformsDataSetId, new H5DataTypeId(H5T.H5Type.NATIVE_SHORT), MemSpaceId, DataSpaceId,
                  TransferPropertyListId, new H5Array<Int16>(WfmAttr.i16Data));
            }
            else if (WfmAttr.WfmSourceData.DataType == 2)
            {
                H5D.write<Int64>(WaveformsDataSetId, new H5DataTypeId(H5T.H5Type.NATIVE_LLONG), MemSpaceId, DataSpaceId,
                  TransferPropertyListId, new H5Array<Int64>(WfmAttr.i64Data));
            }
            else if (WfmAttr.WfmSourceData.DataType == 3)
            {
                H5D.write<UInt16>(WaveformsDataSetId, new H5DataTypeId(H5T.H5Type.NATIVE_USHORT), MemSpaceId, DataSpaceId,
                  TransferPropertyListId, new H5Array<UInt16>(WfmAttr.ui16Data));
            }

            //Close the data spaces, data type, dataset and subgroup.
            H5S.close(DataSpaceId);
            // Both dataspaces, the string type, the dataset, the subgroup and both property lists
            // are closed here. WaveformsGroupId is left open for WriteCmprssH5 to close.
            H5S.close(MemSpaceId);
            H5T.close(DataTypeId);
            H5D.close(WaveformsDataSetId);
            H5G.close(SubGroupId);
            H5P.close(CreatePropertyListId);
            H5P.close(TransferPropertyListId);
        }

        /// <summary>
        /// Create attributes.
        /// </summary>
        /// <typeparam name="T">Data type.</typeparam>
        /// <param name="AttributeTypeId">Attribute type id.</param>
        /// <param name="AttributeDims">Attribute dimensions.</param>
        /// <param name="GroupId">Group id to create attribute.</param>
        /// <param name="AttributeName">Attribute name.</param>
        /// <param name="Value">Value.</param>
        /// <returns>Value.</returns>
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5GroupId GroupId, string AttributeName, int Value)
        {
            // The typed overloads for group targets turn the value into text and forward it to the
            // string overload, which parses it back according to T. So T decides how the attribute
            // is stored, while the overload only decides how the value arrives. For example, int 5
            // with T = int goes "5" then 5. A bool passed with T = int fails in int.Parse("True").
            return CreateAttributes<T>(AttributeTypeId, AttributeDims, GroupId, AttributeName, Value.ToString());
        }
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5GroupId GroupId, string AttributeName, uint Value)
        {
            return CreateAttributes<T>(AttributeTypeId, AttributeDims, GroupId, AttributeName, Value.ToString());
        }
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5GroupId GroupId, string AttributeName, float Value)
        {
            return CreateAttributes<T>(AttributeTypeId, AttributeDims, GroupId, AttributeName, Value.ToString());
        }
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5GroupId GroupId, string AttributeName, double Value)
        {
            return CreateAttributes<T>(AttributeTypeId, AttributeDims, GroupId, AttributeName, Value.ToString());
        }
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5GroupId GroupId, string AttributeName, bool Value)
        {
            return CreateAttributes<T>(AttributeTypeId, AttributeDims, GroupId, AttributeName, Value.ToString());
        }
        /// <summary>
        /// Handles T of bool, int, uint, float, double or string. The attribute is always scalar.
        /// The type id is closed here, and the parsed value is returned.
        /// </summary>
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5GroupId GroupId, string AttributeName, string Value)
        {
            // AttributeDims is overwritten in the caller's array and not used for the dataspace,
            // which is scalar. Passing a larger dims array therefore never makes an array
            // attribute.
            AttributeDims[0] = 1;

            bool[] bool_val = null;
            int[] int32_val = null;
            uint[] uint32_val = null;
            float[] float_val = null;
            double[] dbl_val = null;
            byte[] str_val = null;

            if (typeof(T) == typeof(bool))
            {
                // bool.Parse accepts the "True" and "False" that bool.ToString produces, and
                // throws on anything else.
                bool_val = new bool[] { bool.Parse(Value) };
            }
            else if (typeof(T) == typeof(int))
            {
                int32_val = new int[] { int.Parse(Value) };
            }
            else if (typeof(T) == typeof(uint))
            {
                uint32_val = new uint[] { uint.Parse(Value) };
            }
            else if (typeof(T) == typeof(float))
            {
                float_val = new float[] { float.Parse(Value) };
            }
            else if (typeof(T) == typeof(double))
            {
                dbl_val = new double[] { double.Parse(Value) };
            }
            else if (typeof(T) == typeof(string))
            {
                // The string type is fixed at 40 bytes and the text is NUL-padded to 40
                // characters. For example, "second" becomes six letters plus 34 NULs. A longer
                // value is not padded and only its first 40 bytes fit the type.
                H5T.setSize(AttributeTypeId, 40);
                str_val = System.Text.Encoding.ASCII.GetBytes(Value.PadRight(40, (char)0));
            }

            //Create a scalar attribute.
            H5DataSpaceId AttributeDataSpaceId = H5S.create(H5S.H5SClass.SCALAR);
            // The attribute is created on the group passed in. HDF5 refuses to create an attribute
            // whose name already exists on that object, so each name can be written once per
            // object.
            H5AttributeId AttributeId = H5A.create(GroupId, AttributeName, AttributeTypeId, AttributeDataSpaceId);

            if (typeof(T) == typeof(bool))
            {
                // The bool was parsed into bool_val above and is written as int 1 or 0, matching
                // the NATIVE_INT type the call sites pass for booleans.
                H5A.write<int>(AttributeId, AttributeTypeId, new H5Array<int>(new int[] { bool_val[0] ? 1 : 0 }));
            }
            else if (typeof(T) == typeof(int))
            {
                H5A.write<int>(AttributeId, AttributeTypeId, new H5Array<int>(int32_val));
            }
            else if (typeof(T) == typeof(uint))
            {
                H5A.write<uint>(AttributeId, AttributeTypeId, new H5Array<uint>(uint32_val));
            }
            else if (typeof(T) == typeof(float))
            {
                H5A.write<float>(AttributeId, AttributeTypeId, new H5Array<float>(float_val));
            }
            else if (typeof(T) == typeof(double))
            {
                H5A.write<double>(AttributeId, AttributeTypeId, new H5Array<double>(dbl_val));
            }
            else if (typeof(T) == typeof(string))
            {
                H5A.write<byte>(AttributeId, AttributeTypeId, new H5Array<byte>(str_val));
            }

            // The caller's type id is closed here, so ownership of AttributeTypeId passes to this
            // method. Every call site therefore hands in a new H5T.copy.
            H5T.close(AttributeTypeId);
            H5S.close(AttributeDataSpaceId);
            H5A.close(AttributeId);

            // The returned value is the parsed one, not a read-back from the file. For strings it
            // is the 40-character NUL-padded text rather than the original.
            object returnVal = null;
            if (typeof(T) == typeof(bool))
            {
                returnVal = bool_val[0];
            }
            else if (typeof(T) == typeof(int))
            {
                returnVal = int32_val[0];
            }
            else if (typeof(T) == typeof(uint))
            {
                returnVal = uint32_val[0];
            }
            else if (typeof(T) == typeof(float))
            {
                returnVal = float_val[0];
            }
            else if (typeof(T) == typeof(double))
            {
                returnVal = dbl_val[0];
            }
            else if (typeof(T) == typeof(string))
            {
                returnVal = System.Text.Encoding.ASCII.GetString(str_val);
            }

            return (T)returnVal;
        }
        /// <summary>
        /// Same forwarding as the group overloads above, but attributes are attached to a dataset,
        /// as CreateWaveformsGroup does for DataType, DecMode and the rest.
        /// </summary>
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5DataSetId DataSetId, string AttributeName, int Value)
        {
            return CreateAttributes<T>(AttributeTypeId, AttributeDims, DataSetId, AttributeName, Value.ToString());
        }
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5DataSetId DataSetId, string AttributeName, uint Value)
        {
            return CreateAttributes<T>(AttributeTypeId, AttributeDims, DataSetId, AttributeName, Value.ToString());
        }
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5DataSetId DataSetId, string AttributeName, float Value)
        {
            return CreateAttributes<T>(AttributeTypeId, AttributeDims, DataSetId, AttributeName, Value.ToString());
        }
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5DataSetId DataSetId, string AttributeName, double Value)
        {
            return CreateAttributes<T>(AttributeTypeId, AttributeDims, DataSetId, AttributeName, Value.ToString());
        }
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5DataSetId DataSetId, string AttributeName, bool Value)
        {
            return CreateAttributes<T>(AttributeTypeId, AttributeDims, DataSetId, AttributeName, Value.ToString());
        }
        /// <summary>
        /// Mirrors the group string overload step for step; only the object the attribute is
        /// created on differs.
        /// </summary>
        private T CreateAttributes<T>(H5DataTypeId AttributeTypeId, long[] AttributeDims, H5DataSetId DataSetId, string AttributeName, string Value)
        {
            AttributeDims[0] = 1;

            bool[] bool_val = null;
            int[] int32_val = null;
            uint[] uint32_val = null;
            float[] float_val = null;
            double[] dbl_val = null;
            byte[] str_val = null;

            if (typeof(T) == typeof(bool))
            {
                bool_val = new bool[] { bool.Parse(Value) };
            }
            else if (typeof(T) == typeof(int))
            {
                int32_val = new int[] { int.Parse(Value) };
            }
            else if (typeof(T) == typeof(uint))
            {
                uint32_val = new uint[] { uint.Parse(Value) };
            }
            else if (typeof(T) == typeof(float))
            {
                float_val = new float[] { float.Parse(Value) };
            }
            else if (typeof(T) == typeof(double))
            {
                dbl_val = new double[] { double.Parse(Value) };
            }
            else if (typeof(T) == typeof(string))
            {
                H5T.setSize(AttributeTypeId, 40);
                str_val = System.Text.Encoding.ASCII.GetBytes(Value.PadRight(40, (char)0));
            }

            //Create a scalar attribute.
            H5DataSpaceId AttributeDataSpaceId = H5S.create(H5S.H5SClass.SCALAR);
            // The dataset id is the attribute's owner. As with groups, a duplicate name on the
            // same dataset fails in H5A.create.
            H5AttributeId AttributeId = H5A.create(DataSetId, AttributeName, AttributeTypeId, AttributeDataSpaceId);

            if (typeof(T) == typeof(bool))
            {
                H5A.write<int>(AttributeId, AttributeTypeId, new H5Array<int>(new int[] { bool_val[0] ? 1 : 0 }));
            }
            else if (typeof(T) == typeof(int))
            {
                H5A.write<int>(AttributeId, AttributeTypeId, new H5Array<int>(int32_val));
            }
            else if (typeof(T) == typeof(uint))
            {
                H5A.write<uint>(AttributeId, AttributeTypeId, new H5Array<uint>(uint32_val));
            }
            else if (typeof(T) == typeof(float))
            {
                H5A.write<float>(AttributeId, AttributeTypeId, new H5Array<float>(float_val));
            }
            else if (typeof(T) == typeof(double))
            {
                H5A.write<double>(AttributeId, AttributeTypeId, new H5Array<double>(dbl_val));
            }
            else if (typeof(T) == typeof(string))
            {
                H5A.write<byte>(AttributeId, AttributeTypeId, new H5Array<byte>(str_val));
            }

            // The caller's type id is closed here as well, so dataset call sites also pass fresh
            // copies.
            H5T.close(AttributeTypeId);
            H5S.close(AttributeDataSpaceId);
            H5A.close(AttributeId);

            object returnVal = null;
            if (typeof(T) == typeof(bool))
            {
                returnVal = bool_val[0];
            }
            else if (typeof(T) == typeof(int))
            {
                returnVal = int32_val[0];
            }
            else if (typeof(T) == typeof(uint))
            {
                returnVal = uint32_val[0];
            }
            else if (typeof(T) == typeof(float))
            {
                returnVal = float_val[0];
            }
            else if (typeof(T) == typeof(double))
            {
                returnVal = dbl_val[0];
            }
            else if (typeof(T) == typeof(string))
            {
                returnVal = System.Text.Encoding.ASCII.GetString(str_val);
            }

            return (T)returnVal;
        }

        /// <summary>
        /// Read properties and attributes.
        /// </summary>
        /// <param name="WfmProperties">Properties of the waveform.</param>
        /// <returns></returns>
        private WaveformAttr ReadWaveformProperties(WfmProperties WfmProperties)
        {
            // Combines the attributes read from the file with the raw samples already held in
            // WfmProperties. The result is a WaveformAttr whose DoubleData holds the samples in
            // physical units.
            WaveformAttr WfmData = new WaveformAttr();

            //Read attributes for waveform, waveform source, waveform source data and acquisition parameter.
            ReadWaveformGroup(WfmProperties.WfmGroupId, WfmProperties.WfmDataGroupId, WfmProperties.DataSetId, out WfmData);
            // The source name, such as "Channel 1", becomes DataName. WriteCmprssH5 uses it as the
            // subgroup name, so a read result can be written straight back.
            WfmData.DataName = WfmProperties.DataName;

            //Attempt to typecast to double.
            switch (WfmProperties.DataType)
            {
                case 0:
                    // The cast must match the code: DataType 0 requires a float[] in Data, or an
                    // InvalidCastException is thrown. A null Data casts without error and simply
                    // leaves DoubleData null.
                    WfmData.Data = (float[])WfmProperties.Data;
                    if (WfmProperties.Data != null)
                    {
                        WfmData.DoubleData = new double[WfmData.Data.Length];
                        for (int i = 0; i < WfmData.DoubleData.Length; i++)
                        {
                            // Float samples are copied to double unscaled, since they are taken as
                            // already holding physical values.
                            WfmData.DoubleData[i] = WfmData.Data[i];
                        }
                    }
                    // DataType is overwritten with the code detected from the stored type,
                    // replacing the value read from the DataType attribute.
                    WfmData.WfmSourceData.DataType = 0;                    
                    break;
                case 1:
                    WfmData.i16Data = (short[])WfmProperties.Data;
                    if (WfmProperties.Data != null)
                    {
                        WfmData.DoubleData = new double[WfmData.i16Data.Length];

                        for (int i = 0; i < WfmData.DoubleData.Length; i++)
                        {
                            WfmData.DoubleData[i] = WfmData.i16Data[i];
                            // Integer samples are scaled with the attributes just read: value =
                            // raw × YInc + YOrg. For example, a raw 100 with YInc 0.001 and YOrg
                            // -0.05 gives 0.1 - 0.05 = 0.05. If YInc was missing it defaulted to
                            // 0, and every sample becomes YOrg.
                            WfmData.DoubleData[i] = ((WfmData.DoubleData[i] - 0) * WfmData.WfmSource.YInc) + WfmData.WfmSource.YOrg;
                        }
                    }
                    WfmData.WfmSourceData.DataType = 1;
                    break;
                case 2:
                    WfmData.i64Data = (long[])WfmProperties.Data;
                    if (WfmProperties.Data != null)
                    {
                        WfmData.DoubleData = new double[WfmData.i64Data.Length];

                        for (int i = 0; i < WfmData.DoubleData.Length; i++)
                        {
                            WfmData.DoubleData[i] = WfmData.i64Data[i];
                            // Same scaling for Int64 samples. Each value goes through double, so
                            // magnitudes beyond 2^53 lose their lowest digits.
                            WfmData.DoubleData[i] = ((WfmData.DoubleData[i] - 0) * WfmData.WfmSource.YInc) + WfmData.WfmSource.YOrg;
                        }
                    }
                    WfmData.WfmSourceData.DataType = 2;
                    break;
                case 3:
                    WfmData.ui16Data = (ushort[])WfmProperties.Data;
                    if (WfmProperties.Data != null)
                    {
                        WfmData.DoubleData = new double[WfmData.ui16Data.Length];

                        for (int i = 0; i < WfmData.DoubleData.Length; i++)
                        {
                            WfmData.DoubleData[i] = WfmData.ui16Data[i];
                            // Same scaling for unsigned 16-bit samples: raw 65535 with YInc 0.0001
                            // and YOrg 0 gives 6.5535.
                            WfmData.DoubleData[i] = ((WfmData.DoubleData[i] - 0) * WfmData.WfmSource.YInc) + WfmData.WfmSource.YOrg;
                        }
                    }
                    WfmData.WfmSourceData.DataType = 3;
                    break;
            }

            //Attempt to find clock data rate of Open H5 file.
            try
            {
                // XInc is taken as the time between samples. The estimate is only attempted when
                // there are samples. Any exception, such as Average on an empty list inside
                // FindClkEdge, is logged and leaves ClockDataRate unset.
                if (WfmData.DoubleData != null)
                {
                    WfmData.WfmSource.ClockDataRate = FindClkEdge(WfmData.DoubleData, WfmData.WfmSource.XInc);
                }
            }
            catch (Exception exc)
            {
                FileLogger.Write(exc.Message, LogType.INFOR);
            }

            return WfmData;
        }      

        /// <summary>
        /// Read waveform group. 
        /// </summary>
        /// <param name="WaveformsGroupId">Waveform Group Id.</param>
        /// <param name="WaveformSubGroupId">Waveform Subgroup Id.</param>
        /// <param name="DataSetId">Data set id.</param>
        /// <param name="WFMAttr">Out properties attributes of waveform.</param>
        private void ReadWaveformGroup(H5GroupId WaveformsGroupId, H5GroupId WaveformSubGroupId, H5DataSetId DataSetId, out WaveformAttr WFMAttr)
        {
            // Attributes come from three places: the waveforms group (NumWaveforms), the source
            // subgroup (source settings) and the sample dataset (source-data settings). The groups
            // are read in that order.
            WaveformAttr WfmAttr = new WaveformAttr();

            #region =================Read attributes...
            //Read waveform attributes...
            try
            {
                FileLogger.Write("Start reading all attributes.", LogType.INFOR);

                #region =============Read Waveform attributes...
                // ReadAttributeOrDefault wraps each read, so a missing attribute becomes 0, false
                // or null and the remaining reads still run. The catch blocks below only see
                // failures that happen outside those wrappers.
                WfmAttr.WfmObj.NumWaveforms = ReadAttributeOrDefault(() => ReadAttributes<int>(WaveformsGroupId, WaveformsObj.WfmObjAttrType.NumWaveforms, H5T.copy(H5T.H5Type.NATIVE_INT)));
                #endregion

                #region =============Read Waveform source attributes...
                // WaveformType is not read from the file; it is always reported as 1.
                WfmAttr.WfmSource.WaveformType = 1;
                WfmAttr.WfmSource.Start = ReadAttributeOrDefault(() => ReadAttributes<int>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.Start, H5T.copy(H5T.H5Type.NATIVE_INT)));
                WfmAttr.WfmSource.NumSegments = ReadAttributeOrDefault(() => ReadAttributes<int>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.NumSegments, H5T.copy(H5T.H5Type.NATIVE_INT)));
                WfmAttr.WfmSource.NumPoints = ReadAttributeOrDefault(() => ReadAttributes<int>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.NumPoints, H5T.copy(H5T.H5Type.NATIVE_INT)));
                WfmAttr.WfmSource.XDispRange = ReadAttributeOrDefault(() => ReadAttributes<float>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.XDispRange, H5T.copy(H5T.H5Type.NATIVE_FLOAT)));
                WfmAttr.WfmSource.XDispOrigin = ReadAttributeOrDefault(() => ReadAttributes<double>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.XDispOrigin, H5T.copy(H5T.H5Type.NATIVE_DOUBLE)));
                WfmAttr.WfmSource.XInc = ReadAttributeOrDefault(() => ReadAttributes<double>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.XInc, H5T.copy(H5T.H5Type.NATIVE_DOUBLE)));
                WfmAttr.WfmSource.XOrg = ReadAttributeOrDefault(() => ReadAttributes<double>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.XOrg, H5T.copy(H5T.H5Type.NATIVE_DOUBLE)));
                // The units are fixed text rather than read: "second" for X here and "Volt" for Y
                // below.
                WfmAttr.WfmSource.XUnits = "second";
                WfmAttr.WfmSource.YDispRange = ReadAttributeOrDefault(() => ReadAttributes<float>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.YDispRange, H5T.copy(H5T.H5Type.NATIVE_FLOAT)));
                WfmAttr.WfmSource.YDispOrigin = ReadAttributeOrDefault(() => ReadAttributes<double>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.YDispOrigin, H5T.copy(H5T.H5Type.NATIVE_DOUBLE)));
                WfmAttr.WfmSource.YInc = ReadAttributeOrDefault(() => ReadAttributes<double>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.YInc, H5T.copy(H5T.H5Type.NATIVE_DOUBLE)));
                WfmAttr.WfmSource.YOrg = ReadAttributeOrDefault(() => ReadAttributes<double>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.YOrg, H5T.copy(H5T.H5Type.NATIVE_DOUBLE)));
                WfmAttr.WfmSource.YUnits = "Volt";
                WfmAttr.WfmSource.MinBandwidth = ReadAttributeOrDefault(() => ReadAttributes<double>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.MinBandwidth, H5T.copy(H5T.H5Type.NATIVE_DOUBLE)));
                WfmAttr.WfmSource.MaxBandwidth = ReadAttributeOrDefault(() => ReadAttributes<double>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.MaxBandwidth, H5T.copy(H5T.H5Type.NATIVE_DOUBLE)));
                WfmAttr.WfmSource.WaveAttr = ReadAttributeOrDefault(() => ReadAttributes<int>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.WavAttr, H5T.copy(H5T.H5Type.NATIVE_INT)));
                WfmAttr.WfmSource.Count = ReadAttributeOrDefault(() => ReadAttributes<int>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.Count, H5T.copy(H5T.H5Type.NATIVE_INT)));
                #endregion
            }
            catch (H5AopenException exc)
            {
                FileLogger.Write(exc.Message, LogType.INFOR);
            }
            catch (H5AreadException exc)
            {
                FileLogger.Write(exc.Message, LogType.INFOR);
            }
            catch (Exception exc)
            {
                FileLogger.Write(exc.Message, LogType.INFOR);
            }

            // These two reads are not wrapped. If either one fails to open or read, both factors
            // are set to 1, even when the first read had already succeeded. Exceptions of any
            // other type leave this method uncaught.
            try
            {
                WfmAttr.WfmSource.SavedInterpFactor = ReadAttributes<int>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.SavedInterpFactor, H5T.copy(H5T.H5Type.NATIVE_INT));
                WfmAttr.WfmSource.DisplnterpFactor = ReadAttributes<int>(WaveformSubGroupId, WaveformSource.WfmSourceAttrType.DisplnterpFactor, H5T.copy(H5T.H5Type.NATIVE_INT));
            }
            catch (H5AopenException exc)
            {
                // A factor of 1 stands in when the attribute is absent; the same fallback is
                // applied in both catch blocks.
                WfmAttr.WfmSource.SavedInterpFactor = 1;
                WfmAttr.WfmSource.DisplnterpFactor = 1;
                FileLogger.Write(exc.Message, LogType.INFOR);
            }
            catch (H5AreadException exc)
            {
                WfmAttr.WfmSource.SavedInterpFactor = 1;
                WfmAttr.WfmSource.DisplnterpFactor = 1;
                FileLogger.Write(exc.Message, LogType.INFOR);
            }

            try
            {
                #region =============Read Waveform source data attributes...
                // Source-data attributes live on the dataset, so the DataSetId overloads of
                // ReadAttributes are used.
                WfmAttr.WfmSourceData.LfdSeed = ReadAttributeOrDefault(() => ReadAttributes<uint>(DataSetId, WaveformSourceData.WfmSourceDataType.LfdSeed, H5T.copy(H5T.H5Type.NATIVE_UINT)));
                WfmAttr.WfmSourceData.StartIndex = ReadAttributeOrDefault(() => ReadAttributes<uint>(DataSetId, WaveformSourceData.WfmSourceDataType.StartIndex, H5T.copy(H5T.H5Type.NATIVE_UINT)));
                WfmAttr.WfmSourceData.DataType = ReadAttributeOrDefault(() => ReadAttributes<int>(DataSetId, WaveformSourceData.WfmSourceDataType.DataType, H5T.copy(H5T.H5Type.NATIVE_INT)));
                WfmAttr.WfmSourceData.DecMode = ReadAttributeOrDefault(() => ReadAttributes<int>(DataSetId, WaveformSourceData.WfmSourceDataType.DecMode, H5T.copy(H5T.H5Type.NATIVE_INT)));
                WfmAttr.WfmSourceData.PktSize = ReadAttributeOrDefault(() => ReadAttributes<int>(DataSetId, WaveformSourceData.WfmSourceDataType.PktSize, H5T.copy(H5T.H5Type.NATIVE_INT)));
                WfmAttr.WfmSourceData.RawNumPts = ReadAttributeOrDefault(() => ReadAttributes<int>(DataSetId, WaveformSourceData.WfmSourceDataType.RawNumPts, H5T.copy(H5T.H5Type.NATIVE_INT)));
                // Booleans are read through NATIVE_HBOOL, whereas CreateAttributes writes them as
                // NATIVE_INT 1 or 0, so HDF5 converts between the two types on read.
                WfmAttr.WfmSourceData.ReductionAllowed = ReadAttributeOrDefault(() => ReadAttributes<bool>(DataSetId, WaveformSourceData.WfmSourceDataType.ReductionAllowed, H5T.copy(H5T.H5Type.NATIVE_HBOOL)));
                WfmAttr.WfmSourceData.MemConIntlvMode = ReadAttributeOrDefault(() => ReadAttributes<int>(DataSetId, WaveformSourceData.WfmSourceDataType.MemConIntlvMode, H5T.copy(H5T.H5Type.NATIVE_INT)));
                WfmAttr.WfmSourceData.InfoValid = ReadAttributeOrDefault(() => ReadAttributes<bool>(DataSetId, WaveformSourceData.WfmSourceDataType.InfoValid, H5T.copy(H5T.H5Type.NATIVE_HBOOL)));
                #endregion
            }
            catch (H5AopenException exc)
            {
                FileLogger.Write(exc.Message, LogType.INFOR);
            }
            catch (H5AreadException exc)
            {
                FileLogger.Write(exc.Message, LogType.INFOR);
            }
            catch (Exception exc)
            {
                FileLogger.Write(exc.Message, LogType.INFOR);
            }

            #region =================Read frame information...
            // FrameInfo always comes back from this method with empty Model, Serial and Date.
            string Model = "";
            string Serial = "";
            string Date = "";

            WfmAttr.FrameInfo.Model = Model;
            WfmAttr.FrameInfo.Serial = Serial;
            WfmAttr.FrameInfo.Date = Date;
            #endregion
            #endregion
            // The out value is assigned only here, after all reads, so callers never see a partly
            // built object unless an exception escapes the unwrapped block above.
            WFMAttr = WfmAttr;
        }

        /// <summary>
        /// Read one attribute; a missing or unreadable one is logged and keeps its default value,
        /// so that the attributes after it are still read.
        /// </summary>
        /// <typeparam name="T">Completed data type.</typeparam>
        /// <param name="Read">Reads the attribute.</param>
        /// <returns>Attribute data, or the default value.</returns>
        private T ReadAttributeOrDefault<T>(Func<T> Read)
        {
            // default(T) is 0 for the numeric types, false for bool and null for string. A missing
            // value therefore cannot be told apart from a stored zero except through the log.
            try
            {
                return Read();
            }
            catch (Exception exc)
            {
                FileLogger.Write(exc.Message, LogType.INFOR);
                return default(T);
            }
        }

        /// <summary>
        /// Reads the 46-byte frame record and splits it on NUL characters. The first piece of 1–12
        /// characters becomes the model, the next piece of 1–9 characters becomes the serial, and
        /// any piece of 13–22 characters becomes the date, with the last one winning. For example,
        /// pieces "DSO1", "", "ABC123" and a 20-character piece give model "DSO1", serial "ABC123"
        /// and that 20-character date.
        /// </summary>
        private void ReadFrameInfo(H5GroupId WaveformsGroupId, out string Model, out string Serial, out string Date)
        {
            // The path is absolute, so it resolves from the file root whatever group id is passed.
            H5DataSetId DatasetId = H5D.open(WaveformsGroupId, "/Frame/TheFrame");
            H5DataTypeId DatatypeId = H5D.getType(DatasetId);
            H5DataSpaceId DataspaceId = H5D.getSpace(DatasetId);
            long[] Dims = H5S.getSimpleExtentDims(DataspaceId);
            byte[] ByteArray = new byte[46];
            // The read uses the dataset's own stored type and fills exactly the 46 bytes of the
            // compound record written by CreateFrameGroup.
            H5D.read(DatasetId, DatatypeId, new H5Array<byte>(ByteArray));

            string Str = System.Text.Encoding.ASCII.GetString(ByteArray);
            string[] SplitStr = Str.Split('\0');
            string modelNo = "";
            string serialNo = "";
            string date = "";
            int index = 0;
            foreach (string substr in SplitStr)
            {
                // Empty pieces match no branch, and neither does a 10–12 character piece seen
                // after the model. Both are skipped.
                if (substr.Length > 0 && substr.Length <= 12 && index == 0)
                {
                    modelNo = substr;
                    index++;
                }
                else if (substr.Length > 0 && substr.Length <= 9 && index == 1)
                {
                    serialNo = substr;
                    index++;
                }
                else if (substr.Length > 12 && substr.Length <= 22)
                {
                    date = substr;
                }
            }
            Model = modelNo;
            Serial = serialNo;
            Date = date;
        }

        /// <summary>
        /// Read attributes of the H5 file.
        /// </summary>
        /// <typeparam name="T">Completed data type.</typeparam>
        /// <param name="GroupId">Group Id.</param>
        /// <param name="AttributeName">Defined format of attribute.</param>
        /// <param name="AttributeTypeId">Attribute type id.</param>
        /// <returns>Attribute data</returns>
        private T ReadAttributes<T>(H5GroupId GroupId, WaveformsObj.WfmObjAttrType AttributeName, H5DataTypeId AttributeTypeId)
        {
            // The enum overloads pass the member's name as the attribute name. The enum member
            // names therefore have to match the names used when the file was written.
            return ReadAttributes<T>(GroupId, AttributeName.ToString(), AttributeTypeId);
        }
        private T ReadAttributes<T>(H5GroupId GroupId, WaveformSource.WfmSourceAttrType AttributeName, H5DataTypeId AttributeTypeId)
        {
            return ReadAttributes<T>(GroupId, AttributeName.ToString(), AttributeTypeId);
        }
        private T ReadAttributes<T>(H5GroupId GroupId, WaveformSourceData.WfmSourceDataType AttributeName, H5DataTypeId AttributeTypeId)
        {
            return ReadAttributes<T>(GroupId, AttributeName.ToString(), AttributeTypeId);
        }
        /// <summary>
        /// Reads one scalar attribute from a group into a one-element buffer of type T, closes the
        /// attribute and the given type id, and returns the value. T must be bool, int, uint,
        /// float, double or string.
        /// </summary>
        private T ReadAttributes<T>(H5GroupId GroupId, string AttributeName, H5DataTypeId AttributeTypeId)
        {
            bool[] bool_val = null;
            int[] int32_val = null;
            uint[] uint32_val = null;
            float[] float_val = null;
            double[] dbl_val = null;
            byte[] str_val = null;

            if (typeof(T) == typeof(bool))
            {
                bool_val = new bool[1];
            }
            else if (typeof(T) == typeof(int))
            {
                int32_val = new int[1];
            }
            else if (typeof(T) == typeof(uint))
            {
                uint32_val = new uint[1];
            }
            else if (typeof(T) == typeof(float))
            {
                float_val = new float[1];
            }
            else if (typeof(T) == typeof(double))
            {
                dbl_val = new double[1];
            }
            else if (typeof(T) == typeof(string))
            {
                str_val = new byte[15];
                H5T.setSize(AttributeTypeId, 40);
            }

            H5PropertyListId AccessPropertyListId = H5P.create(H5P.PropertyListClass.ATTRIBUTE_ACCESS);
            // The attribute is opened by name. A missing name throws the H5AopenException that
            // ReadWaveformGroup catches or ReadAttributeOrDefault logs.
            H5AttributeId AttributeId = H5A.open(GroupId, AttributeName, AccessPropertyListId);
            // The access list is needed only for the open call and is released straight away.
            H5P.close(AccessPropertyListId);
            if (typeof(T) == typeof(bool))
            {
                H5A.read<bool>(AttributeId, AttributeTypeId, new H5Array<bool>(bool_val));
            }
            else if (typeof(T) == typeof(int))
            {
                // The value is converted from the stored type to the type id passed in, so an int
                // read from a stored float gets HDF5's numeric conversion.
                H5A.read<int>(AttributeId, AttributeTypeId, new H5Array<int>(int32_val));
            }
            else if (typeof(T) == typeof(uint))
            {
                H5A.read<uint>(AttributeId, AttributeTypeId, new H5Array<uint>(uint32_val));
            }
            else if (typeof(T) == typeof(float))
            {
                H5A.read<float>(AttributeId, AttributeTypeId, new H5Array<float>(float_val));
            }
            else if (typeof(T) == typeof(double))
            {
                H5A.read<double>(AttributeId, AttributeTypeId, new H5Array<double>(dbl_val));
            }
            else if (typeof(T) == typeof(string))
            {
                H5A.read<byte>(AttributeId, AttributeTypeId, new H5Array<byte>(str_val));
            }
            H5A.close(AttributeId);
            // Closing the caller's type id here is why every call site wraps the type in H5T.copy.
            H5T.close(AttributeTypeId);

            // Each branch unboxes element 0 of the buffer allocated above for T, then casts it
            // back to T.
            object returnVal = null;
            if (typeof(T) == typeof(bool))
            {
                returnVal = bool_val[0];
            }
            else if (typeof(T) == typeof(int))
            {
                returnVal = int32_val[0];
            }
            else if (typeof(T) == typeof(uint))
            {
                returnVal = uint32_val[0];
            }
            else if (typeof(T) == typeof(float))
            {
                returnVal = float_val[0];
            }
            else if (typeof(T) == typeof(double))
            {
                returnVal = dbl_val[0];
            }
            else if (typeof(T) == typeof(string))
            {
                returnVal = System.Text.Encoding.ASCII.GetString(str_val);
            }

            return (T)returnVal;
        }
        private T ReadAttributes<T>(H5DataSetId DataSetId, WaveformsObj.WfmObjAttrType AttributeName, H5DataTypeId AttributeTypeId)
        {
            return ReadAttributes<T>(DataSetId, AttributeName.ToString(), AttributeTypeId);
        }
        private T ReadAttributes<T>(H5DataSetId DataSetId, WaveformSource.WfmSourceAttrType AttributeName, H5DataTypeId AttributeTypeId)
        {
            return ReadAttributes<T>(DataSetId, AttributeName.ToString(), AttributeTypeId);
        }
        private T ReadAttributes<T>(H5DataSetId DataSetId, WaveformSourceData.WfmSourceDataType AttributeName, H5DataTypeId AttributeTypeId)
        {
            return ReadAttributes<T>(DataSetId, AttributeName.ToString(), AttributeTypeId);
        }
        /// <summary>
        /// Same as the group version, but the attribute is opened on a dataset and without an
        /// explicit access property list.
        /// </summary>
        private T ReadAttributes<T>(H5DataSetId DataSetId, string AttributeName, H5DataTypeId AttributeTypeId)
        {
            bool[] bool_val = null;
            int[] int32_val = null;
            uint[] uint32_val = null;
            float[] float_val = null;
            double[] dbl_val = null;
            byte[] str_val = null;

            if (typeof(T) == typeof(bool))
            {
                bool_val = new bool[1];
            }
            else if (typeof(T) == typeof(int))
            {
                int32_val = new int[1];
            }
            else if (typeof(T) == typeof(uint))
            {
                uint32_val = new uint[1];
            }
            else if (typeof(T) == typeof(float))
            {
                float_val = new float[1];
            }
            else if (typeof(T) == typeof(double))
            {
                dbl_val = new double[1];
            }
            else if (typeof(T) == typeof(string))
            {
                str_val = new byte[15];
                H5T.setSize(AttributeTypeId, 40);
            }

            // A missing attribute throws here, before anything is read, and the type id passed in
            // stays open in that case.
            H5AttributeId AttributeId = H5A.open(DataSetId, AttributeName);
            if (typeof(T) == typeof(bool))
            {
                H5A.read<bool>(AttributeId, AttributeTypeId, new H5Array<bool>(bool_val));
            }
            else if (typeof(T) == typeof(int))
            {
                H5A.read<int>(AttributeId, AttributeTypeId, new H5Array<int>(int32_val));
            }
            else if (typeof(T) == typeof(uint))
            {
                H5A.read<uint>(AttributeId, AttributeTypeId, new H5Array<uint>(uint32_val));
            }
            else if (typeof(T) == typeof(float))
            {
                H5A.read<float>(AttributeId, AttributeTypeId, new H5Array<float>(float_val));
            }
            else if (typeof(T) == typeof(double))
            {
                H5A.read<double>(AttributeId, AttributeTypeId, new H5Array<double>(dbl_val));
            }
            else if (typeof(T) == typeof(string))
            {
                H5A.read<byte>(AttributeId, AttributeTypeId, new H5Array<byte>(str_val));
            }
            H5A.close(AttributeId);
            H5T.close(AttributeTypeId);

            object returnVal = null;
            if (typeof(T) == typeof(bool))
            {
                returnVal = bool_val[0];
            }
            else if (typeof(T) == typeof(int))
            {
                returnVal = int32_val[0];
            }
            else if (typeof(T) == typeof(uint))
            {
                returnVal = uint32_val[0];
            }
            else if (typeof(T) == typeof(float))
            {
                returnVal = float_val[0];
            }
            else if (typeof(T) == typeof(double))
            {
                returnVal = dbl_val[0];
            }
            else if (typeof(T) == typeof(string))
            {
                returnVal = System.Text.Encoding.ASCII.GetString(str_val);
            }

            return (T)returnVal;
        }

        /// <summary>
        /// Open the waveform subgroup of a source.
        /// </summary>
        /// <param name="Source">Source to find e.g. memory 1.</param>
        /// <param name="WAVEFORMS_GP">Waveforms group path.</param>
        /// <param name="WaveformsGroupId">Waveforms group id.</param>
        private H5GroupId GetGroupId(string Source, string WAVEFORMS_GP, H5GroupId WaveformsGroupId)
        {
            //Open waveform subgroup.
            H5GroupId SubGroupId = null;
            // Returns null when the source subgroup does not exist, and the open failure is not
            // logged. HDF5 names are case-sensitive, which is why GetValidWfmProperties probes
            // "Memory n" and "memory n" separately.
            try
            {
                SubGroupId = H5G.open(WaveformsGroupId, Source);
            }
            catch (H5GopenException)
            {
            }
            return SubGroupId;
        }

        private H5DataSetId GetDataSetId(string Source, string WAVEFORMS_GP, H5GroupId WaveformsGroupId, H5GroupId SubGroupIdSource)
        {
            //Open waveform subgroup data set.
            H5DataSetId DataSetId = null;
            // The dataset is looked up only when the subgroup was found. The path is built as
            // WAVEFORMS_GP/Source/SourceData, for example "/Waveforms/Channel 1/Channel 1Data",
            // the same layout WriteCmprssH5 writes.
            if (SubGroupIdSource != null)
            {
                try
                {
                    string WAVEFORM_GP = string.Format("{0}/{1}/{1}Data", WAVEFORMS_GP, Source);
                    DataSetId = H5D.open(WaveformsGroupId, WAVEFORM_GP);
                }
                catch (H5DopenException)
                {
                }
            }
            return DataSetId;
        }

        private void GetDataSpaceNDataTypeId(H5DataSetId DataSetId, out H5DataSpaceId DataSpaceId, out H5DataTypeId DataTypeId)
        {
            //Get DataSpaceId and DataTypeId.
            H5DataSpaceId DataSpaceId1 = null;
            H5DataTypeId DataTypeId1 = null;
            // Both outputs start as null. If getSpace succeeds and getType throws, the space id
            // comes back set while the type id stays null. GetWfmPropertiesMethod checks both
            // before using either.
            if (DataSetId != null)
            {
                try
                {
                    DataSpaceId1 = H5D.getSpace(DataSetId);
                    DataTypeId1 = H5D.getType(DataSetId);
                }
                catch (H5DgetSpaceException)
                {
                }
                catch (H5DgetTypeException)
                {
                }
            }
            DataSpaceId = DataSpaceId1;
            DataTypeId = DataTypeId1;
        }

        /// <summary>
        /// Allocates a T array sized to the first dimension of the dataspace and wraps it in an
        /// H5Array. T must be float, Int16, Int64 or UInt16; any other T, or a null dataspace,
        /// yields null arrays. Size is null only when the dataspace is null or its extent could not
        /// be read.
        /// </summary>
        private void InitArrayData<T>(H5DataSpaceId DataSpaceId, out long[] Size, out T[] DataArray, out H5Array<T> ArrayData)
        {
            long[] HSize = null;
            float[] FloatData = null;
            Int16[] i16Data = null;
            Int64[] i64Data = null;
            UInt16[] ui16Data = null;
            H5Array<float> FloatArrayData = null;
            H5Array<Int16> i16ArrayData = null;
            H5Array<Int64> i64ArrayData = null;
            H5Array<UInt16> ui16ArrayData = null;

            if (DataSpaceId != null)
            {
                try
                {
                    // Only HSize[0] sizes the buffer, so a multi-dimensional dataset would get a
                    // buffer for its first dimension alone.
                    HSize = H5S.getSimpleExtentDims(DataSpaceId);
                    if (typeof(T) == typeof(float))
                    {
                        FloatData = new float[HSize[0]];
                        FloatArrayData = new H5Array<float>(FloatData);
                    }
                    else if (typeof(T) == typeof(Int16))
                    {
                        i16Data = new short[HSize[0]];
                        i16ArrayData = new H5Array<Int16>(i16Data);
                    }
                    else if (typeof(T) == typeof(Int64))
                    {
                        i64Data = new Int64[HSize[0]];
                        i64ArrayData = new H5Array<Int64>(i64Data);
                    }
                    else if (typeof(T) == typeof(UInt16))
                    {
                        ui16Data = new UInt16[HSize[0]];
                        ui16ArrayData = new H5Array<UInt16>(ui16Data);
                    }
                }
                catch (H5SgetSimpleExtentDimsException)
                {
                }
            }
            Size = HSize;

            object TypedData = null;
            object TypedArrayData = null;
            if (typeof(T) == typeof(float))
            {
                TypedData = FloatData;
                TypedArrayData = FloatArrayData;
            }
            else if (typeof(T) == typeof(Int16))
            {
                TypedData = i16Data;
                TypedArrayData = i16ArrayData;
            }
            else if (typeof(T) == typeof(Int64))
            {
                TypedData = i64Data;
                TypedArrayData = i64ArrayData;
            }
            else if (typeof(T) == typeof(UInt16))
            {
                TypedData = ui16Data;
                TypedArrayData = ui16ArrayData;
            }
            // Casting null to T[] and H5Array<T> is allowed, so an unsupported T returns nulls
            // rather than throwing.
            DataArray = (T[])TypedData;
            ArrayData = (H5Array<T>)TypedArrayData;
        }

        /// <summary>
        /// Reads the whole dataset into the buffer behind ArrayData, using the dataset's own stored
        /// type as the memory type, and returns the same H5Array. If any input is null, nothing is
        /// read and ArrayData comes back as it was.
        /// </summary>
        private H5Array<T> ReadData<T>(H5DataSetId DataSetId, H5DataTypeId DataTypeId, H5Array<T> ArrayData)
        {
            //Read dataset values.
            if (DataSetId != null && DataTypeId != null && ArrayData != null)
            {
                H5D.read(DataSetId, DataTypeId, ArrayData);
            }
            return ArrayData;
        }

        /// <summary>
        /// Returns null unless the subgroup, dataset, dataspace and type ids can all be obtained.
        /// Otherwise it returns a WfmProperties holding those ids (for ReadH5 to close later), the
        /// source name, and the samples read in whichever of the four supported types matches the
        /// stored one.
        /// </summary>
        private WfmProperties GetWfmPropertiesMethod(string Source, string WAVEFORMS_GP, H5GroupId WaveformsGroupId)
        {
            WfmProperties WfmProperties = null;

            H5GroupId SubGroupIdSource = null;
            H5DataSetId DataSetId = null;
            H5DataSpaceId DataSpaceId = null;
            H5DataTypeId DataTypeId = null;

            //Open waveform subgroup, data set, read data type and data space.
            SubGroupIdSource = GetGroupId(Source, WAVEFORMS_GP, WaveformsGroupId);
            DataSetId = GetDataSetId(Source, WAVEFORMS_GP, WaveformsGroupId, SubGroupIdSource);
            GetDataSpaceNDataTypeId(DataSetId, out DataSpaceId, out DataTypeId);

            long[] Size;
            bool isfloatCheck = false;
            bool isShortCheck = false;
            bool isLongCheck = false;
            bool isUShortCheck = false;

            //Find dataset that wanted filter.
            if (SubGroupIdSource != null && DataSetId != null && DataSpaceId != null && DataTypeId != null)
            {
                //Send read files to wfmProperties
                WfmProperties = new WfmProperties();
                WfmProperties.WfmGroupId = WaveformsGroupId;
                WfmProperties.WfmDataGroupId = SubGroupIdSource;
                WfmProperties.DataSetId = DataSetId;
                WfmProperties.DataSpaceId = DataSpaceId;
                WfmProperties.DataTypeId = DataTypeId;
                WfmProperties.DataName = Source;

                //Whether try to read as float, short, long and ushort data types.
                H5DataTypeId type_id = H5T.copy(DataSetId);
                H5DataTypeId FloatTypeId = H5T.copy(H5T.H5Type.NATIVE_FLOAT);
                H5DataTypeId ShortTypeId = H5T.copy(H5T.H5Type.NATIVE_SHORT);
                H5DataTypeId LongTypeId = H5T.copy(H5T.H5Type.NATIVE_LLONG);
                H5DataTypeId UShortTypeId = H5T.copy(H5T.H5Type.NATIVE_USHORT);
                isfloatCheck = H5T.equal(type_id, FloatTypeId);
                isShortCheck = H5T.equal(type_id, ShortTypeId);
                isLongCheck = H5T.equal(type_id, LongTypeId);
                isUShortCheck = H5T.equal(type_id, UShortTypeId);
                // All five temporary type ids are closed once the comparison flags have been
                // captured.
                H5T.close(type_id);
                H5T.close(FloatTypeId);
                H5T.close(ShortTypeId);
                H5T.close(LongTypeId);
                H5T.close(UShortTypeId);
            }

            if (WfmProperties != null)
            {
                // The code assigned here follows the same float, short, long, ushort order as the
                // reading switch below.
                if (isfloatCheck)
                {
                    DataType = 0;
                }
                else if (isShortCheck)
                {
                    DataType = 1;
                }
                else if (isLongCheck)
                {
                    DataType = 2;
                }
                else if (isUShortCheck)
                {
                    DataType = 3;
                }

                //Copy values.
                switch (isfloatCheck)
                {
                    // The nested switches test float, short, long and ushort in that order, and
                    // only the first match is read. A failed read is logged and leaves Size,
                    // ArrayData and Data unset, while the properties object is still returned with
                    // its ids.
                    case true:
                        try
                        {
                            float[] FloatData;
                            H5Array<float> FloatArrayData;

                            InitArrayData<float>(DataSpaceId, out Size, out FloatData, out FloatArrayData);
                            // Data is set to FloatData, the plain array InitArrayData allocated
                            // and ReadData filled through FloatArrayData, so it carries the
                            // samples read from the file.
                            FloatArrayData = ReadData<float>(DataSetId, DataTypeId, FloatArrayData);
                            WfmProperties.Size = Size;
                            WfmProperties.ArrayData = FloatArrayData;
                            WfmProperties.Data = FloatData;
                            DataType = 0;
                        }
                        catch (Exception exc)
                        {
                            FileLogger.Write(exc.Message, LogType.INFOR);
                        }
                        break;
                    case false:
                        switch (isShortCheck)
                        {
                            case true:
                                try
                                {
                                    Int16[] Int16Data;
                                    H5Array<Int16> Int16ArrayData;

                                    InitArrayData<Int16>(DataSpaceId, out Size, out Int16Data, out Int16ArrayData);
                                    Int16ArrayData = ReadData<Int16>(DataSetId, DataTypeId, Int16ArrayData);
                                    DataType = 1;

                                    WfmProperties.Size = Size;
                                    WfmProperties.ArrayData = Int16ArrayData;
                                    WfmProperties.Data = Int16Data;
                                }
                                catch (Exception exc)
                                {
                                    FileLogger.Write(exc.Message, LogType.INFOR);
                                }
                                break;
                            case false:
                                switch (isLongCheck)
                                {
                                    case true:
                                        try
                                        {
                                            Int64[] Int64Data;
                                            H5Array<Int64> Int64ArrayData;

                                            InitArrayData<Int64>(DataSpaceId, out Size, out Int64Data, out Int64ArrayData);
                                            Int64ArrayData = ReadData<Int64>(DataSetId, DataTypeId, Int64ArrayData);
                                            WfmProperties.Size = Size;
                                            WfmProperties.ArrayData = Int64ArrayData;
                                            WfmProperties.Data = Int64Data;
                                            DataType = 2;
                                        }
                                        catch (Exception exc)
                                        {
                                            FileLogger.Write(exc.Message, LogType.INFOR);
                                        }
                                        break;
                                    case false:
                                        switch (isUShortCheck)
                                        {
                                            case true:
                                                try
                                                {
                                                    UInt16[] UInt16Data;
                                                    H5Array<UInt16> UInt16ArrayData;

                                                    InitArrayData<UInt16>(DataSpaceId, out Size, out UInt16Data, out UInt16ArrayData);
                                                    UInt16ArrayData = ReadData<UInt16>(DataSetId, DataTypeId, UInt16ArrayData);
                                                    WfmProperties.Size = Size;
                                                    WfmProperties.ArrayData = UInt16ArrayData;
                                                    WfmProperties.Data = UInt16Data;
                                                    DataType = 3;
                                                }
                                                catch (Exception exc)
                                                {
                                                    FileLogger.Write(exc.Message, LogType.INFOR);
                                                }
                                                break;
                                        }
                                        break;
                                }
                                break;
                        }
                        break;
                }
                // The code is copied in here, and ReadWaveformProperties uses it to choose the
                // cast for Data.
                WfmProperties.DataType = DataType;
            }
            return WfmProperties;
        }

        /// <summary>
        /// Builds a new list containing the non-null entries in their original order; the input
        /// list is not modified.
        /// </summary>
        private List<WfmProperties> CheckNull(List<WfmProperties> listOfWfmProperties)
        {
            List<WfmProperties> listOfWfmPropertiesReturn = new List<WfmProperties>();
            foreach (var value in listOfWfmProperties)
            {
                if (value != null)
                {
                    listOfWfmPropertiesReturn.Add(value);
                }
            }
            return listOfWfmPropertiesReturn;
        }

        /// <summary>
        /// Probes a fixed set of sixteen source names. Sources that are absent come back null and
        /// are removed by CheckNull. The returned order is channels 1–4, "Memory" 1–4, "memory"
        /// 1–4, then functions 1–4.
        /// </summary>
        private List<WfmProperties> GetValidWfmProperties(string WAVEFORMS_GP, H5GroupId WaveformsGroupId)
        {
            WfmProperties WfmProperties1 = GetWfmPropertiesMethod("Channel 1", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties2 = GetWfmPropertiesMethod("Channel 2", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties3 = GetWfmPropertiesMethod("Channel 3", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties4 = GetWfmPropertiesMethod("Channel 4", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties5 = GetWfmPropertiesMethod("Memory 1", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties6 = GetWfmPropertiesMethod("Memory 2", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties7 = GetWfmPropertiesMethod("Memory 3", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties8 = GetWfmPropertiesMethod("Memory 4", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties9 = GetWfmPropertiesMethod("Function 1", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties10 = GetWfmPropertiesMethod("Function 2", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties11 = GetWfmPropertiesMethod("Function 3", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties12 = GetWfmPropertiesMethod("Function 4", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties13 = GetWfmPropertiesMethod("memory 1", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties14 = GetWfmPropertiesMethod("memory 2", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties15 = GetWfmPropertiesMethod("memory 3", WAVEFORMS_GP, WaveformsGroupId);
            WfmProperties WfmProperties16 = GetWfmPropertiesMethod("memory 4", WAVEFORMS_GP, WaveformsGroupId);

            List<WfmProperties> listOfWfmProperties = new List<WfmProperties>();
            listOfWfmProperties.Add(WfmProperties1);
            listOfWfmProperties.Add(WfmProperties2);
            listOfWfmProperties.Add(WfmProperties3);
            listOfWfmProperties.Add(WfmProperties4);
            listOfWfmProperties.Add(WfmProperties5);
            listOfWfmProperties.Add(WfmProperties6);
            listOfWfmProperties.Add(WfmProperties7);
            listOfWfmProperties.Add(WfmProperties8);
            listOfWfmProperties.Add(WfmProperties13);
            listOfWfmProperties.Add(WfmProperties14);
            listOfWfmProperties.Add(WfmProperties15);
            listOfWfmProperties.Add(WfmProperties16);
            listOfWfmProperties.Add(WfmProperties9);
            listOfWfmProperties.Add(WfmProperties10);
            listOfWfmProperties.Add(WfmProperties11);
            listOfWfmProperties.Add(WfmProperties12);
            return CheckNull(listOfWfmProperties);
        }

        /// <summary>
        /// Read H5 file.
        /// </summary>
        /// <param name="FilePath">Full file path.</param>
        /// <param name="Source">Source to read; all known sources when empty.</param>
        public List<WaveformAttr> ReadH5(string FilePath, string Source)
        {
            //Open file.
            H5FileId FileId = H5F.open(FilePath, H5F.OpenMode.ACC_RDONLY);
            // The file opens read-only before the try block. If the open fails, nothing has been
            // acquired and nothing needs closing.
            FileLogger.Write("File path opened.", LogType.INFOR);

            //Waveforms group path.
            string WAVEFORMS_GP = "/Waveforms";

            //Returns all valid list of source to read h5.
            List<WfmProperties> listOfWfmProperties = new List<WfmProperties>();
            H5GroupId WaveformsGroupId = null;
            try
            {
                //Open waveforms group.
                WaveformsGroupId = H5G.open(FileId, WAVEFORMS_GP);
                FileLogger.Write("Waveform group opened.", LogType.INFOR);

                //Get waveful source to read.
                WfmProperties WfmProperties = new WfmProperties();
                // A null or empty Source reads every known source name. Any other value reads only
                // that exact name, and a name that is not found gives an empty result list instead
                // of an error.
                if (string.IsNullOrEmpty(Source))
                {
                    //Get all valid waveform source to read.
                    listOfWfmProperties = GetValidWfmProperties(WAVEFORMS_GP, WaveformsGroupId);
                }
                else
                {
                    //Get the method source only that wanted.
                    WfmProperties = GetWfmPropertiesMethod(Source, WAVEFORMS_GP, WaveformsGroupId);
                    if (WfmProperties != null)
                    {
                        listOfWfmProperties.Add(WfmProperties);
                    }
                }

                List<WaveformAttr> WfmData = new List<WaveformAttr>();
                //Read values.
                #region =========Read values.
                foreach (WfmProperties item in listOfWfmProperties)
                {
                    // Each source is converted in list order, so the results follow the order
                    // built by GetValidWfmProperties.
                    WfmData.Add(ReadWaveformProperties(item));
                    FileLogger.Write("Waveform property retrieved completed.", LogType.INFOR);
                }
                #endregion

                return WfmData;
            }
            finally
            {
                //Close all process.
                foreach (WfmProperties item in listOfWfmProperties)
                {
                    // Ids for every located source are released even when reading throws. If the
                    // failure happened while the list was being built, the list is still empty and
                    // only the file and group get closed.
                    H5T.close(item.DataTypeId);
                    H5S.close(item.DataSpaceId);
                    H5D.close(item.DataSetId);
                    H5G.close(item.WfmDataGroupId);
                }
                H5F.close(FileId);
                if (WaveformsGroupId != null)
                {
                    H5G.close(WaveformsGroupId);
                }
            }
        }

        /// <summary>
        /// Create h5 file.
        /// </summary>
        /// <param name="Path">File directory path.</param>
        /// <param name="Filename">Filename to save.</param>
        /// <param name="Source">Source to write.</param>
        private void WriteH5(string Path, string Filename, string Source)
        {
            // Writes a fixed test layout: empty "/FileType" and "/Frame" groups, a Source subgroup
            // under "/Waveforms", and a 12-element float dataset. Data[i] = 12 - i, so the values
            // run 12, 11, ..., 1. Path and Filename are joined by plain concatenation, so Path
            // needs its trailing separator.
            int NumofSegment = 12;
            string WAVEFORMS_GP = "/Waveforms";
            string WAVEFORM_GP = string.Format("{0}/{1}/{1}Data", WAVEFORMS_GP, Source);

            //Create file.
            H5FileId FileId = H5F.create(Path + Filename, H5F.CreateMode.ACC_TRUNC);

            //Create file type group.
            H5GroupId FileTypeId = H5G.create(FileId, "/FileType");

            //Create frame type group.
            H5GroupId FrameGroupId = H5G.create(FileId, "/Frame");

            //Create waveform group.
            H5GroupId WaveformsGroupId = H5G.create(FileId, "/Waveforms");

            //Create waveform subgroup.
            H5GroupId SubGroupId = H5G.create(WaveformsGroupId, Source);
            // The subgroup id is closed right after creation; the dataset is still placed inside
            // it below because the absolute path names the subgroup.
            H5G.close(SubGroupId);

            //Create dataset ChSegment.
            long[] dims = new long[1];
            dims[0] = NumofSegment;
            H5DataSpaceId DataSpaceId = H5S.create_simple(1, dims);
            H5DataTypeId DataTypeId = H5T.copy(H5T.H5Type.NATIVE_FLOAT);
            H5DataSetId DataSetId = H5D.create(WaveformsGroupId, WAVEFORM_GP, DataTypeId, DataSpaceId);
            float[] Data = new float[NumofSegment];
            for (int i = 0; i < NumofSegment; i++)
            {
                Data[i] = NumofSegment - i;
            }
            H5D.write<float>(DataSetId, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT), new H5Array<float>(Data));

            //close.
            H5D.close(DataSetId);
        }

        
        /// <summary>
        /// Creates or truncates FilePath and writes a single waveform under "/Waveforms/DataName".
        /// For example, DataName "Channel 1" gives the dataset "/Waveforms/Channel 1/Channel
        /// 1Data", which GetDataSetId finds when the file is read back.
        /// </summary>
        public void WriteCmprssH5(string FilePath, WaveformAttr WfmAttr)
        {
            string WAVEFORMS_GP = "/Waveforms";
            string WaveformSubGroupName = WfmAttr.DataName;
            string WAVEFORM_GP = string.Format("{0}/{1}/{1}Data", WAVEFORMS_GP, WaveformSubGroupName);

            H5FileId FileId = CreateFileID(FilePath);
            H5GroupId WaveformsGroupId = H5G.create(FileId, WAVEFORMS_GP);
            CreateWaveformsGroup(1, WaveformsGroupId, WaveformSubGroupName, WAVEFORM_GP, WfmAttr);
            // The file id is closed here, and the waveforms group id is closed after it on the
            // next line.
            H5F.close(FileId);
            H5G.close(WaveformsGroupId);
        }

        /// <summary>
        /// Open H5 DLL.
        /// </summary>
        public void OpenH5()
        {                
            // Initializes the HDF5 library. The other public methods call into it, so this runs
            // first.
            H5.Open();
        }

        /// <summary>
        /// Close H5 DLL.
        /// </summary>
        public void CloseH5()
        {            
            // Shuts the library down. Ids still open at this point are no longer usable
            // afterwards.
            H5.Close();
        }        

        /// <summary>
        /// Estimates a rate in Hz from the spacing of mean crossings. Samples [1,1,-1,-1,1,1,-1,-1]
        /// have mean 0, and the neighbour products are negative at indices 1, 3 and 5. With
        /// SampleInterval 0.001 those become times 0.001, 0.003 and 0.005, each 0.002 apart, so
        /// 1/0.002 = 500 Hz. An empty array, or a single crossing, throws in Average.
        /// </summary>
        private double FindClkEdge(double[] DigitalSignalData, double SampleInterval)
        {
            //Mean of the data.
            double Mean = DigitalSignalData.Average();

            //Normalize the digital data to the mean of 0.
            List<double> DigitalSignalDataNorm = new List<double>();
            // Subtracting the mean centres the signal on zero, so crossings are counted about its
            // average level rather than about 0 V.
            for (int i = 0; i < DigitalSignalData.Length; i++)
            {
                DigitalSignalDataNorm.Add(DigitalSignalData[i] - Mean);
            }

            //Find zero crossing idx locations.
            List<double> SignSum = new List<double>();
            for (int i = 0; i < DigitalSignalDataNorm.Count - 1; i++)
            {
                // A product of neighbours is negative across a sign change, and zero when either
                // sample sits exactly on the mean.
                SignSum.Add((DigitalSignalDataNorm[i] * DigitalSignalDataNorm[i + 1]));
            }            
            List<double> ZeroCrossingIdxLoc = new List<double>();
            for (int i = 0; i < SignSum.Count; i++)
            {
                if (SignSum[i] <= 0) //Idx at the sample instant at or before each zero crossing.
                {
                    ZeroCrossingIdxLoc.Add(i);
                }
            }

            //Convert the zero crossing idx locations to units of time.
            List<double> ZeroCrossingTime = null;
            double HalfCycleRate = 0;
            if (ZeroCrossingIdxLoc.Count > 0)
            {
                for (int i = 0; i < ZeroCrossingIdxLoc.Count; i++)
                {
                    // Index i becomes time i × SampleInterval. Index 3 at 0.001 s gives 0.003 s.
                    ZeroCrossingIdxLoc[i] = (ZeroCrossingIdxLoc[i] - 0) * SampleInterval;
                }

                //Find the half cycle rate of the signal (in Hz).
                ZeroCrossingTime = new List<double>();
                for (int i = 0; i < ZeroCrossingIdxLoc.Count - 1; i++)
                {
                    // Each term is the reciprocal of the time between successive crossings. A
                    // constant signal marks every index, so every spacing equals SampleInterval
                    // and the result is 1/SampleInterval, for example 1000 at 0.001 s.
                    ZeroCrossingTime.Add(1 / (ZeroCrossingIdxLoc[i + 1] - ZeroCrossingIdxLoc[i]));
                }
                // The mean of those per-gap rates is rounded to the nearest whole Hz. It stays 0
                // when no crossing was found.
                HalfCycleRate = System.Math.Round(ZeroCrossingTime.Average());
            }

            ZeroCrossingTime = null;
            DigitalSignalDataNorm = null;
            SignSum = null;
            ZeroCrossingIdxLoc = null;
            // The local lists are dropped and a full garbage collection is forced on every call,
            // which blocks until that collection finishes.
            System.GC.Collect();

            return HalfCycleRate;
        }
    }
}
