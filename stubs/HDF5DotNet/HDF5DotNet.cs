// Stand-in for HDF5DotNet, the Windows-only C++/CLI wrapper of the HDF5 library, which no registry serves.
// It holds only the members that HDF5RWLibrary calls; each is a thin P/Invoke call into the real HDF5 C
// library from Debian (libhdf5-103-1, libhdf5_serial.so.103) and throws that call's exception on a
// negative return. Native type and property list class ids are the library's exported globals.
using System;
using System.Runtime.InteropServices;

namespace HDF5DotNet
{
    public abstract class H5Id
    {
        public long Id { get; }

        protected H5Id(long id)
        {
            Id = id;
        }
    }

    public class H5FileId : H5Id { public H5FileId(long id) : base(id) { } }

    public class H5GroupId : H5Id { public H5GroupId(long id) : base(id) { } }

    public class H5DataSetId : H5Id { public H5DataSetId(long id) : base(id) { } }

    public class H5DataSpaceId : H5Id { public H5DataSpaceId(long id) : base(id) { } }

    public class H5AttributeId : H5Id { public H5AttributeId(long id) : base(id) { } }

    public class H5DataTypeId : H5Id
    {
        public H5DataTypeId(long id) : base(id) { }

        public H5DataTypeId(H5T.H5Type type) : base(H5T.NativeId(type)) { }
    }

    public class H5PropertyListId : H5Id
    {
        public H5PropertyListId(long id) : base(id) { }

        /// <summary>
        /// The template argument is ignored and the id is always 0, the value of H5P_DEFAULT in the
        /// HDF5 C library, which is what HDF5DotNet passes for H5P.Template.DEFAULT as well.
        /// </summary>
        public H5PropertyListId(H5P.Template template) : base(0) { }
    }

    /// <summary>A managed array handed to HDF5 as the buffer of a read or write.</summary>
    public class H5Array<T>
    {
        internal T[] Data { get; }

        public H5Array(T[] data)
        {
            Data = data;
        }
    }

    public class H5Exception : Exception { public H5Exception(string message) : base(message) { } }

    public class H5GopenException : H5Exception { public H5GopenException(string message) : base(message) { } }

    public class H5DopenException : H5Exception { public H5DopenException(string message) : base(message) { } }

    public class H5AopenException : H5Exception { public H5AopenException(string message) : base(message) { } }

    public class H5AreadException : H5Exception { public H5AreadException(string message) : base(message) { } }

    public class H5DgetSpaceException : H5Exception { public H5DgetSpaceException(string message) : base(message) { } }

    public class H5DgetTypeException : H5Exception { public H5DgetTypeException(string message) : base(message) { } }

    public class H5SgetSimpleExtentDimsException : H5Exception { public H5SgetSimpleExtentDimsException(string message) : base(message) { } }

    internal static class Native
    {
        internal const string Library = "libhdf5_serial.so.103";
        private static readonly IntPtr handle = NativeLibrary.Load(Library);

        /// <summary>Returns the id when it is not negative, else throws the call's exception.</summary>
        internal static long Check(long result, string call, Func<string, H5Exception> exception = null)
        {
            if (result < 0)
            {
                var message = call + " failed";
                throw exception == null ? new H5Exception(message) : exception(message);
            }
            return result;
        }

        internal static long Global(string name)
        {
            H5.H5open();
            return Marshal.ReadInt64(NativeLibrary.GetExport(handle, name));
        }

        internal static int WithBuffer<T>(H5Array<T> buffer, Func<IntPtr, int> call)
        {
            var handle = GCHandle.Alloc(buffer.Data, GCHandleType.Pinned);
            try
            {
                return call(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }
    }

    public static class H5
    {
        [DllImport(Native.Library)] internal static extern int H5open();
        [DllImport(Native.Library)] private static extern int H5close();
        [DllImport(Native.Library)] private static extern int H5Eset_auto2(long stack, IntPtr func, IntPtr data);

        /// <summary>Opens the library; failures are reported by the exceptions, not printed.</summary>
        public static void Open()
        {
            Native.Check(H5open(), "H5open");
            Native.Check(H5Eset_auto2(0, IntPtr.Zero, IntPtr.Zero), "H5Eset_auto2");
        }

        public static void Close()
        {
            Native.Check(H5close(), "H5close");
        }
    }

    public static class H5F
    {
        public enum CreateMode : uint { ACC_TRUNC = 2 }

        public enum OpenMode : uint { ACC_RDONLY = 0 }

        [DllImport(Native.Library)] private static extern long H5Fcreate(string name, uint flags, long createList, long accessList);
        [DllImport(Native.Library)] private static extern long H5Fopen(string name, uint flags, long accessList);
        [DllImport(Native.Library)] private static extern int H5Fclose(long file);

        public static H5FileId create(string filename, CreateMode mode, H5PropertyListId createList = null, H5PropertyListId accessList = null)
        {
            return new H5FileId(Native.Check(H5Fcreate(filename, (uint)mode, createList?.Id ?? 0, accessList?.Id ?? 0), "H5Fcreate " + filename));
        }

        public static H5FileId open(string filename, OpenMode mode)
        {
            return new H5FileId(Native.Check(H5Fopen(filename, (uint)mode, 0), "H5Fopen " + filename));
        }

        public static void close(H5FileId file)
        {
            Native.Check(H5Fclose(file.Id), "H5Fclose");
        }
    }

    public static class H5G
    {
        [DllImport(Native.Library)] private static extern long H5Gcreate2(long location, string name, long linkList, long createList, long accessList);
        [DllImport(Native.Library)] private static extern long H5Gopen2(long location, string name, long accessList);
        [DllImport(Native.Library)] private static extern int H5Gclose(long group);

        public static H5GroupId create(H5Id location, string name)
        {
            return new H5GroupId(Native.Check(H5Gcreate2(location.Id, name, 0, 0, 0), "H5Gcreate " + name));
        }

        public static H5GroupId open(H5Id location, string name)
        {
            return new H5GroupId(Native.Check(H5Gopen2(location.Id, name, 0), "H5Gopen " + name, m => new H5GopenException(m)));
        }

        public static void close(H5GroupId group)
        {
            Native.Check(H5Gclose(group.Id), "H5Gclose");
        }
    }

    public static class H5D
    {
        [DllImport(Native.Library)] private static extern long H5Dcreate2(long location, string name, long type, long space, long linkList, long createList, long accessList);
        [DllImport(Native.Library)] private static extern long H5Dopen2(long location, string name, long accessList);
        [DllImport(Native.Library)] private static extern int H5Dclose(long dataSet);
        [DllImport(Native.Library)] private static extern long H5Dget_space(long dataSet);
        [DllImport(Native.Library)] private static extern long H5Dget_type(long dataSet);
        [DllImport(Native.Library)] private static extern int H5Dwrite(long dataSet, long memoryType, long memorySpace, long fileSpace, long transferList, IntPtr buffer);
        [DllImport(Native.Library)] private static extern int H5Dread(long dataSet, long memoryType, long memorySpace, long fileSpace, long transferList, IntPtr buffer);

        public static H5DataSetId create(H5Id location, string name, H5DataTypeId type, H5DataSpaceId space,
            H5PropertyListId linkList = null, H5PropertyListId createList = null, H5PropertyListId accessList = null)
        {
            return new H5DataSetId(Native.Check(H5Dcreate2(location.Id, name, type.Id, space.Id, linkList?.Id ?? 0, createList?.Id ?? 0, accessList?.Id ?? 0), "H5Dcreate " + name));
        }

        public static H5DataSetId open(H5Id location, string name)
        {
            return new H5DataSetId(Native.Check(H5Dopen2(location.Id, name, 0), "H5Dopen " + name, m => new H5DopenException(m)));
        }

        public static void close(H5DataSetId dataSet)
        {
            Native.Check(H5Dclose(dataSet.Id), "H5Dclose");
        }

        public static H5DataSpaceId getSpace(H5DataSetId dataSet)
        {
            return new H5DataSpaceId(Native.Check(H5Dget_space(dataSet.Id), "H5Dget_space", m => new H5DgetSpaceException(m)));
        }

        public static H5DataTypeId getType(H5DataSetId dataSet)
        {
            return new H5DataTypeId(Native.Check(H5Dget_type(dataSet.Id), "H5Dget_type", m => new H5DgetTypeException(m)));
        }

        public static void write<T>(H5DataSetId dataSet, H5DataTypeId memoryType, H5Array<T> data)
        {
            Native.Check(Native.WithBuffer(data, buffer => H5Dwrite(dataSet.Id, memoryType.Id, 0, 0, 0, buffer)), "H5Dwrite");
        }

        public static void write<T>(H5DataSetId dataSet, H5DataTypeId memoryType, H5DataSpaceId memorySpace, H5DataSpaceId fileSpace,
            H5PropertyListId transferList, H5Array<T> data)
        {
            Native.Check(Native.WithBuffer(data, buffer => H5Dwrite(dataSet.Id, memoryType.Id, memorySpace.Id, fileSpace.Id, transferList.Id, buffer)), "H5Dwrite");
        }

        public static void read<T>(H5DataSetId dataSet, H5DataTypeId memoryType, H5Array<T> data)
        {
            Native.Check(Native.WithBuffer(data, buffer => H5Dread(dataSet.Id, memoryType.Id, 0, 0, 0, buffer)), "H5Dread");
        }
    }

    public static class H5S
    {
        public enum H5SClass { SCALAR = 0 }

        public enum SelectOperator { SET = 0 }

        [DllImport(Native.Library)] private static extern long H5Screate(H5SClass type);
        [DllImport(Native.Library)] private static extern long H5Screate_simple(int rank, ulong[] dims, ulong[] maxDims);
        [DllImport(Native.Library)] private static extern int H5Sclose(long space);
        [DllImport(Native.Library)] private static extern int H5Sselect_hyperslab(long space, SelectOperator op, ulong[] start, ulong[] stride, ulong[] count, ulong[] block);
        [DllImport(Native.Library)] private static extern int H5Sget_simple_extent_ndims(long space);
        [DllImport(Native.Library)] private static extern int H5Sget_simple_extent_dims(long space, ulong[] dims, ulong[] maxDims);

        private static ulong[] Sizes(long[] values)
        {
            return values == null ? null : Array.ConvertAll(values, v => (ulong)v);
        }

        public static H5DataSpaceId create(H5SClass type)
        {
            return new H5DataSpaceId(Native.Check(H5Screate(type), "H5Screate"));
        }

        /// <summary>A simple dataspace; a maximum dimension of -1 is unlimited.</summary>
        public static H5DataSpaceId create_simple(int rank, long[] dims, long[] maxDims = null)
        {
            return new H5DataSpaceId(Native.Check(H5Screate_simple(rank, Sizes(dims), Sizes(maxDims)), "H5Screate_simple"));
        }

        public static void close(H5DataSpaceId space)
        {
            Native.Check(H5Sclose(space.Id), "H5Sclose");
        }

        public static void selectHyperslab(H5DataSpaceId space, SelectOperator op, long[] start, long[] count)
        {
            Native.Check(H5Sselect_hyperslab(space.Id, op, Sizes(start), null, Sizes(count), null), "H5Sselect_hyperslab");
        }

        public static long[] getSimpleExtentDims(H5DataSpaceId space)
        {
            var dims = new ulong[Native.Check(H5Sget_simple_extent_ndims(space.Id), "H5Sget_simple_extent_ndims", m => new H5SgetSimpleExtentDimsException(m))];
            Native.Check(H5Sget_simple_extent_dims(space.Id, dims, null), "H5Sget_simple_extent_dims", m => new H5SgetSimpleExtentDimsException(m));
            return Array.ConvertAll(dims, d => (long)d);
        }
    }

    public static class H5P
    {
        public enum Template { DEFAULT }

        public enum PropertyListClass { DATASET_CREATE, ATTRIBUTE_ACCESS }

        [DllImport(Native.Library)] private static extern long H5Pcreate(long listClass);
        [DllImport(Native.Library)] private static extern int H5Pclose(long list);
        [DllImport(Native.Library)] private static extern int H5Pset_chunk(long list, int rank, ulong[] dims);
        [DllImport(Native.Library)] private static extern int H5Pset_deflate(long list, uint level);

        public static H5PropertyListId create(PropertyListClass listClass)
        {
            var classId = Native.Global(listClass == PropertyListClass.DATASET_CREATE ? "H5P_CLS_DATASET_CREATE_ID_g" : "H5P_CLS_ATTRIBUTE_ACCESS_ID_g");
            return new H5PropertyListId(Native.Check(H5Pcreate(classId), "H5Pcreate"));
        }

        /// <summary>Closes a property list; the default list (id 0) is not a list of its own and is left alone.</summary>
        public static void close(H5PropertyListId list)
        {
            if (list.Id != 0)
            {
                Native.Check(H5Pclose(list.Id), "H5Pclose");
            }
        }

        public static void setChunk(H5PropertyListId list, long[] dims)
        {
            Native.Check(H5Pset_chunk(list.Id, dims.Length, Array.ConvertAll(dims, d => (ulong)d)), "H5Pset_chunk");
        }

        public static void setDeflate(H5PropertyListId list, int level)
        {
            Native.Check(H5Pset_deflate(list.Id, (uint)level), "H5Pset_deflate");
        }
    }

    public static class H5T
    {
        public enum H5Type { C_S1, NATIVE_DOUBLE, NATIVE_FLOAT, NATIVE_HBOOL, NATIVE_INT, NATIVE_LLONG, NATIVE_SHORT, NATIVE_UINT, NATIVE_USHORT }

        public enum CreateClass { COMPOUND = 6, ENUM = 8 }

        [DllImport(Native.Library)] private static extern long H5Tcopy(long type);
        [DllImport(Native.Library)] private static extern int H5Tclose(long type);
        [DllImport(Native.Library)] private static extern long H5Tcreate(CreateClass typeClass, UIntPtr size);
        [DllImport(Native.Library)] private static extern unsafe int H5Tenum_insert(long type, string name, void* value);
        [DllImport(Native.Library)] private static extern int H5Tinsert(long type, string name, UIntPtr offset, long member);
        [DllImport(Native.Library)] private static extern int H5Tset_size(long type, UIntPtr size);
        [DllImport(Native.Library)] private static extern int H5Tequal(long first, long second);

        internal static long NativeId(H5Type type)
        {
            return Native.Global(type == H5Type.C_S1 ? "H5T_C_S1_g" : "H5T_" + type + "_g");
        }

        public static H5DataTypeId copy(H5Type type)
        {
            return new H5DataTypeId(Native.Check(H5Tcopy(NativeId(type)), "H5Tcopy " + type));
        }

        /// <summary>Copies a data type, or the data type of a dataset.</summary>
        public static H5DataTypeId copy(H5Id typeOrDataSet)
        {
            return new H5DataTypeId(Native.Check(H5Tcopy(typeOrDataSet.Id), "H5Tcopy"));
        }

        public static void close(H5DataTypeId type)
        {
            Native.Check(H5Tclose(type.Id), "H5Tclose");
        }

        public static H5DataTypeId create(CreateClass typeClass, int size)
        {
            return new H5DataTypeId(Native.Check(H5Tcreate(typeClass, (UIntPtr)size), "H5Tcreate"));
        }

        public static unsafe void enumInsert<T>(H5DataTypeId type, string name, ref T value) where T : unmanaged
        {
            fixed (T* pointer = &value)
            {
                Native.Check(H5Tenum_insert(type.Id, name, pointer), "H5Tenum_insert " + name);
            }
        }

        public static void insert(H5DataTypeId type, string name, int offset, H5DataTypeId member)
        {
            Native.Check(H5Tinsert(type.Id, name, (UIntPtr)offset, member.Id), "H5Tinsert " + name);
        }

        public static void setSize(H5DataTypeId type, int size)
        {
            Native.Check(H5Tset_size(type.Id, (UIntPtr)size), "H5Tset_size");
        }

        public static bool equal(H5DataTypeId first, H5DataTypeId second)
        {
            return Native.Check(H5Tequal(first.Id, second.Id), "H5Tequal") > 0;
        }
    }

    public static class H5A
    {
        [DllImport(Native.Library)] private static extern long H5Acreate2(long location, string name, long type, long space, long createList, long accessList);
        [DllImport(Native.Library)] private static extern long H5Aopen(long location, string name, long accessList);
        [DllImport(Native.Library)] private static extern int H5Aclose(long attribute);
        [DllImport(Native.Library)] private static extern int H5Awrite(long attribute, long memoryType, IntPtr buffer);
        [DllImport(Native.Library)] private static extern int H5Aread(long attribute, long memoryType, IntPtr buffer);

        public static H5AttributeId create(H5Id location, string name, H5DataTypeId type, H5DataSpaceId space)
        {
            return new H5AttributeId(Native.Check(H5Acreate2(location.Id, name, type.Id, space.Id, 0, 0), "H5Acreate " + name));
        }

        public static H5AttributeId open(H5Id location, string name, H5PropertyListId accessList = null)
        {
            return new H5AttributeId(Native.Check(H5Aopen(location.Id, name, accessList?.Id ?? 0), "H5Aopen " + name, m => new H5AopenException(m)));
        }

        public static void close(H5AttributeId attribute)
        {
            Native.Check(H5Aclose(attribute.Id), "H5Aclose");
        }

        public static void write<T>(H5AttributeId attribute, H5DataTypeId memoryType, H5Array<T> data)
        {
            Native.Check(Native.WithBuffer(data, buffer => H5Awrite(attribute.Id, memoryType.Id, buffer)), "H5Awrite");
        }

        public static void read<T>(H5AttributeId attribute, H5DataTypeId memoryType, H5Array<T> data)
        {
            Native.Check(Native.WithBuffer(data, buffer => H5Aread(attribute.Id, memoryType.Id, buffer)), "H5Aread", m => new H5AreadException(m));
        }
    }
}
