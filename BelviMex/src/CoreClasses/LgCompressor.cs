using System;
using System.Text;

using LgCLZF2;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Wrapper for CLZF2 compression library.
    /// </summary>
    public class LgCompressor : LgBaseClass
    {
        /// <summary>
        /// Used to identify compression in return strings.
        /// </summary>
        public const string _LGCOMPRESSIONPREFIX = "LGCOMPRESSED";

        //internal prefix tags.
        public const string _CLZF2PREFIX = "LGCOMPRESSED_CLZF2[";
        public const string _CLZF2SUFFIX = "]";

        public static bool IsCompressedString(string str)
        {
            bool result = false;
            if (!String.IsNullOrEmpty(str))
            {
                // True only when the trimmed text has both the prefix and the suffix. Null or
                // empty text is false.
                if (str.Trim().StartsWith(_CLZF2PREFIX) && str.Trim().EndsWith(_CLZF2SUFFIX))
                {
                    result = true;
                }
                else if (str.Trim().StartsWith(_LGCOMPRESSIONPREFIX))
                {
                    LogWarning("clf: " + str.StartsWith(_CLZF2PREFIX) + ", " + str);
                    DebugAssert(false, "Unknown Dradavik Compression: " + str.Substring(0, Math.Min(str.Length, _CLZF2PREFIX.Length)), 2);
                }
            }
            return result;
        }

        /// <summary>
        /// String aware compression method.
        /// </summary>
        /// <param name="inputUncompressed">Actual string data to compress</param>
        /// <param name="outputCompressed">Compressed string data (if feasible)</param>
        public static void CompressString(string inputUncompressed, out string outputCompressed)
        {
            UTF8Encoding enc = new UTF8Encoding();
            byte[] uncompressedData = enc.GetBytes(inputUncompressed);

            byte[] compressedData = null;
            CompressData(uncompressedData, out compressedData);

            // The output is 20 characters longer than the Base64 body (19 for the prefix, 1 for
            // the suffix). Ten compressed bytes give 16 Base64 characters, so 36 in all.
            outputCompressed = _CLZF2PREFIX + Convert.ToBase64String(compressedData) + _CLZF2SUFFIX;
        }

        /// <summary>
        /// String data decompression method.
        /// </summary>
        /// <param name="inputCompressed">Compressed string data</param>
        /// <param name="outputUncompressed">Uncompressed string data</param>
        public static void DecompressString(string inputCompressed, out string outputUncompressed)
        {
            // Untagged input is passed through unchanged, so callers may hand in either form.
            if (IsCompressedString(inputCompressed))
            {
                // Trimming here keeps the offsets in line with the trimmed text that
                // IsCompressedString checked.
                inputCompressed = inputCompressed.Trim();
                // A 24-character input keeps the 4 characters that start at index 19.
                inputCompressed = inputCompressed.Substring(_CLZF2PREFIX.Length, inputCompressed.Length - _CLZF2PREFIX.Length - _CLZF2SUFFIX.Length);
                UTF8Encoding enc = new UTF8Encoding();

                //decompress data.
                byte[] uncompressedData = null;
                // A malformed body throws FormatException, which is not caught here.
                byte[] inByteData = Convert.FromBase64String(inputCompressed);
                DecompressData(inByteData, out uncompressedData);

                outputUncompressed = enc.GetString(uncompressedData);
            }
            else
            {
                outputUncompressed = inputCompressed;
            }
        }

        /// <summary>
        /// Compression method not tied to strings.
        /// </summary>
        /// <param name="inData">Uncompressed byte data stream</param>
        /// <param name="outData">Compressed byte data stream</param>
        public static void CompressData(byte[] inData, out byte[] outData)
        {
            outData = CLZF2.Compress(inData);
        }

        /// <summary>
        /// Decompression method not tied to strings.
        /// </summary>
        /// <param name="inData">Compressed byte data stream</param>
        /// <param name="outData">Uncompressed byte data stream</param>
        public static void DecompressData(byte[] inData, out byte[] outData)
        {
            outData = CLZF2.Decompress(inData);
        }

        /// <summary>
        /// Base64 string data decoding method.
        /// </summary>
        /// <param name="encodedData">Encoded Base64 string data</param>
        /// <param name="regularString">Decoded string data.</param>
        public static bool DecodeBase64(string encodedData, out string regularString)
        {
            bool success = false;
            // Any exception, including Trim on a null input, returns false with the input echoed
            // back.
            try
            {
                byte[] data = System.Convert.FromBase64String(encodedData.Trim());
                DebugAssert(encodedData != null, "Failed to base64 decode string", 2);
                regularString = System.Text.Encoding.ASCII.GetString(data);
                success = true;
            }
            catch
            {
                regularString = encodedData;
            }

            return success;
        }

        /// <summary>
        /// Base64 string data encoding method.
        /// </summary>
        /// <param name="toEncode">Raw string data.</param>
        /// <param name="encodedString">String data encoded by Base64 routines.</param>
        public static void EncodeBase64(string toEncode, out string encodedString)
        {
            // Null or empty input gives null, not an empty string.
            encodedString = null;
            if (!String.IsNullOrEmpty(toEncode))
            {
                // Leading and trailing whitespace is dropped before encoding, so decoding does not
                // restore it.
                byte[] data = System.Text.Encoding.ASCII.GetBytes(toEncode.Trim());
                encodedString = System.Convert.ToBase64String(data);
            }
        }
    }

}
