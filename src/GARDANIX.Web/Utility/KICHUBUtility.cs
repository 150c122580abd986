namespace GARDANIX.Web.Utility
{
    public static class KICHUBUtility
    {
        /// <summary>
        /// One error manager serves every caller for the life of the process.
        /// </summary>
        private static readonly global::GARDANIXErrorManager.KICHUBError errorManager = new GARDANIXErrorManager.KICHUBError();

        public static global::GARDANIXErrorManager.KICHUBError GARDANIXErrorManager { get { return errorManager; } }

        /// <summary>Ends the folder with a separator, so file names can be appended.</summary>
        public static void CorrectPath(ref string folder)
        {
            // Null or empty folders are left as they are. Either separator counts, so "a\" stays
            // as it is and "a" becomes "a/".
            if (!string.IsNullOrEmpty(folder) && !folder.EndsWith("/") && !folder.EndsWith("\\"))
            {
                folder += "/";
            }
        }

        /// <summary>Whether this process can create the folder and write a file in it.</summary>
        public static bool CheckFolderAccessable(string folder)
        {
            try
            {
                // CreateDirectory does nothing when the folder exists. The probe file gets a fresh
                // GUID name and is deleted again. Any failure, including a null or invalid path,
                // gives false.
                System.IO.Directory.CreateDirectory(folder);
                var probe = System.IO.Path.Combine(folder, System.Guid.NewGuid().ToString("N") + ".tmp");
                System.IO.File.WriteAllText(probe, "");
                System.IO.File.Delete(probe);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>The number of pages of total records, pageSize a page.</summary>
        public static int CalculateTotalPage(int total, int pageSize = 50)
        {
            // total is widened to long so it cannot overflow before the division. 101 records at
            // 50 a page give 3 pages, and 0 records give 0. pageSize must not be zero.
            return (int)(((long)total + pageSize - 1) / pageSize);
        }

        /// <summary>The requested page (from 1), kept within the pages there are.</summary>
        public static int CalculatePageIndex(int pageIndex, int totalPage)
        {
            // Min is applied before Max, so zero pages still give page 1. Page 7 of 3 gives 3.
            return System.Math.Max(1, System.Math.Min(pageIndex, totalPage));
        }

        public static object CreatePagination(int pageIndex, int totalPage, int countInPage, int total)
        {
            return new { pageIndex, totalPage, countInPage, total };
        }

        /// <summary>The object a BinaryFormatter wrote into these bytes, when it is made of the uploaders' data types only.</summary>
        public static object ByteArrayToObject(byte[] data)
        {
            using (var stream = new System.IO.MemoryStream(data))
            {
                // Every type named in the stream passes through the binder before it is created.
                return new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new UploadDataBinder() }.Deserialize(stream);
            }
        }

        /// <summary>Binds the types of the profile and VP data structures, and the values and collections they are made of; refuses any other.</summary>
        private class UploadDataBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// The comparers are listed because a serialized Dictionary carries its comparer.
            /// </summary>
            private static readonly string[] Collections = { "System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2", "System.Collections.Generic.KeyValuePair`2",
                "System.Collections.Generic.GenericEqualityComparer`1", "System.Collections.Generic.ObjectEqualityComparer`1", "System.Collections.Generic.EnumEqualityComparer`1", "System.Nullable`1" };

            public override System.Type BindToType(string assemblyName, string typeName)
            {
                // A type that cannot be loaded throws here. A type that loads but is not a data
                // type throws below.
                var type = System.Type.GetType(typeName + ", " + assemblyName, true);
                if (!IsDataType(type))
                {
                    throw new System.Runtime.Serialization.SerializationException("Not a type of uploaded data: " + typeName);
                }
                return type;
            }

            private static bool IsDataType(System.Type type)
            {
                // Arrays and generic types pass only when every element type and type argument
                // passes in turn, all the way down.
                if (type.IsArray)
                    return IsDataType(type.GetElementType());
                if (type.IsGenericType)
                    return System.Array.IndexOf(Collections, type.GetGenericTypeDefinition().FullName) >= 0 && System.Linq.Enumerable.All(type.GetGenericArguments(), IsDataType);
                // Namespaces are matched by prefix, so nested namespaces count too. A type with no
                // namespace fails this part of the test.
                return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(System.DateTime) || type == typeof(System.TimeSpan) || type == typeof(System.Guid)
                    || type.Namespace != null && (type.Namespace.StartsWith("GARDANIXDataStructure") || type.Namespace.StartsWith("GARDANIXPredictionCrossPlatform"));
            }
        }
    }
}
