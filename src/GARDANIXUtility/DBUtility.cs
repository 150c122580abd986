using System;

namespace GARDANIXUtility
{
    /// <summary>The forms in which the database keeps times (Unix seconds) and arrays (packed bytes).</summary>
    public static class DBUtility
    {
        /// <summary>Unix seconds as a local time.</summary>
        public static DateTime SecondToDate(long secs)
        {
            return DateTimeOffset.FromUnixTimeSeconds(secs).LocalDateTime;
        }

        /// <summary>A time (UTC unless it says it is local) as Unix seconds.</summary>
        public static long DateToSecs(DateTime dt)
        {
            return new DateTimeOffset(dt.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(dt, DateTimeKind.Utc) : dt).ToUnixTimeSeconds();
        }

        /// <summary>The array of values packed in data.</summary>
        public static T[] ConvertByteArrayToArray<T>(byte[] data) where T : struct
        {
            var array = new T[data.Length / System.Runtime.InteropServices.Marshal.SizeOf(typeof(T))];
            Buffer.BlockCopy(data, 0, array, 0, array.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(T)));
            return array;
        }
    }
}
