using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Keysight.SA.Ccl.Common;

namespace Keysight.SA.Ccl.ConfigFile
{
#region public
    /// <summary>
    /// General utility methods for working with file fields
    /// </summary>
    public static class FieldUtil
    {
        #region internal methods
        /// <summary>
        /// Writes a 4-byte length prefix, then the UTF-16 bytes. A length of -1 marks null and 0
        /// marks empty, and neither has a payload. For example, "ab" becomes the length 4 followed
        /// by 4 bytes, 8 bytes in all.
        /// </summary>
        internal static void AddStringToBytes(string value, List<byte> byteData)
        {
            // The prefix counts bytes, not characters, because TryGetString reads it back as a
            // byte count.
            int byteCnt = (value == null) ? -1 : Encoding.Unicode.GetByteCount(value);
            byteData.AddRange(BitConverter.GetBytes(byteCnt));
            if (byteCnt > 0)
            {
                byteData.AddRange(Encoding.Unicode.GetBytes(value));
            }
        }

        /// <summary>
        /// Reads the layout that AddStringToBytes writes and moves position past what it used. On
        /// failure it returns false with a null value, and position may already be past the length
        /// prefix.
        /// </summary>
        internal static bool TryGetString(byte[] data, string name, ref int position, out string value)
        {
            bool success = false;
            value = null;

            try
            {
                // Get the length of the string. A length of '-1' means it is null. A
                // length of '0' means it is an empty string.
                int dataLength = BitConverter.ToInt32(data, position);
                // Advanced before the null and empty checks, so those entries use exactly the
                // 4-byte prefix.
                position += sizeof(int);

                if (dataLength == -1)
                {
                    // no value
                    value = null;
                    return true;
                }
                if (dataLength == 0)
                {
                    // empty value
                    value = string.Empty;
                    return true;
                }

                // A length that runs past the end of data, or is negative other than -1, throws
                // here. The catch below reports it.
                value = Encoding.Unicode.GetString(data, position, dataLength);
                position += dataLength;
                success = true;
            }
            catch (Exception exc)
            {
                DiagUtils.ReportException("Error decoding field information", exc, "Field: " + name);
                success = false;
                value = null;
            }

            return success;
        }
        #endregion

        /// <summary>
        /// Returns a string that display <paramref name="value"/> for displays. 
        /// If the value is null, it returns '&lt;null&gt;'. If the value is an 
        /// empty string it returns '&lt;empty&gt;'. Otherwise, the value enclosed 
        /// in single quotes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The formatted string.</returns>
        public static string FieldToDisplayString(string value)
        {
            if (value == null)
            {
                return "<null>";
            }
            if (value == string.Empty)
            {
                return "<empty>";
            }
            return $"'{value}'";
        }

        /// <summary>
        /// Compares fields that implement 'IComparable'.
        /// </summary>
        /// <typeparam name="T">The field type.</typeparam>
        /// <param name="a">The left-side.</param>
        /// <param name="b">The right-side.</param>
        /// <returns>
        /// Less than zero (&lt;0) if <paramref name="a"/> is less than
        /// <paramref name="b"/>, zero if they are equal, and greater than zero 
        /// (&gt;0) if <paramref name="a"/> is greater than <paramref name="b"/>.
        /// </returns>
        public static int CompareFields<T>(T a, T b) where T : class, IComparable<T>
        {
            // Null sorts before any non-null value, and two nulls are equal.
            if (a == null && b == null)
            {
                return 0;
            }
            if (a == null)
            {
                return -1;
            }
            if (b == null)
            {
                return 1;
            }

            return a.CompareTo(b);
        }

        /// <summary>
        /// Compares two strings based on their binary values.
        /// </summary>
        /// <param name="a">The left-side.</param>
        /// <param name="b">The right-side.</param>
        /// <returns>
        /// Less than zero (&lt;0) if <paramref name="a"/> is less than
        /// <paramref name="b"/>, zero if they are equal, and greater than zero 
        /// (&gt;0) if <paramref name="a"/> is greater than <paramref name="b"/>.
        /// </returns>
        public static int CompareStrings(string a, string b)
        {
            return CompareFields(a, b);
        }

        /// <summary>
        /// Utility method to display a block of bytes as hex characters.
        /// </summary>
        /// <param name="data">The bytes to format.</param>
        /// <param name="name">A name to use for the data.</param>
        /// <param name="maxDisplayBytes">The maximum bytes to display.</param>
        /// <returns>A string containing the text of the data. Null if <paramref name="data"/> is null.</returns>
        /// <remarks>
        /// <para>A string in the form of <code>[&lt;name&gt;=[&lt;cnt&gt;]=&lt;value, as hex&gt;</code>.</para>
        /// </remarks>
        public static string ByteArrayToString(byte[] data, string name = "Data", int maxDisplayBytes = 15)
        {
            var bldr = new StringBuilder();
            bldr.Append(name);
            if (data == null)
            {
                bldr.Append("=<null>");
            }
            else if (data.Length == 0)
            {
                bldr.Append("=<empty>");
            }
            else
            {
                bldr.AppendFormat("[{0}]=", data.Length);
                // Only the first maxDisplayBytes bytes are printed, and "..." marks the cut. With
                // the default 15 and a 20-byte array this gives "Data[20]=", then 30 hex digits,
                // then "...".
                int maxByte = System.Math.Min(maxDisplayBytes, data.Length);
                for (int i = 0; i < maxByte; i++)
                {
                    bldr.Append(data[i].ToString("X2"));
                }

                if (data.Length > maxByte)
                {
                    bldr.Append("...");
                }
            }

            return bldr.ToString();
        }

        /// <summary>
        /// Compares two arrays. First checks if the values match, then checks the length.
        /// </summary>
        /// <param name="aBytes">The left-side.</param>
        /// <param name="bBytes">The right-side.</param>
        /// <returns>
        /// Less than zero (&lt;0) if <paramref name="aBytes"/> is less than
        /// <paramref name="bBytes"/>, zero if they are equal, and greater than zero 
        /// (&gt;0) if <paramref name="aBytes"/> is greater than <paramref name="bBytes"/>.
        /// </returns>
        public static int CompareArrays<T>(T[] aBytes, T[] bBytes) where T : IComparable<T>
        {
            // Null sorts first. Otherwise arrays are ordered element by element, and a shorter
            // array that is a prefix of the other sorts first: {1,2} is less than {1,2,3}.
            if (aBytes == null && bBytes == null)
            {
                return 0;
            }
            if (aBytes == null)
            {
                return -1;
            }
            if (bBytes == null)
            {
                return 1;
            }

            // First compare the values
            int delta = 0;
            int minLength = System.Math.Min(aBytes.Length, bBytes.Length);
            for (int i = 0; i < minLength; i++)
            {
                delta = aBytes[i].CompareTo(bBytes[i]);
                if (delta != 0)
                {
                    return delta;
                }
            }

            // Then compare lengths
            delta = aBytes.Length.CompareTo(bBytes.Length);
            if (delta != 0)
            {
                return delta;
            }

            return delta;
        }
    }
#endregion
}
