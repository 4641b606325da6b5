/*
 * Converts UTF-8 text to and from gzip data with Ionic.Zlib's GZipStream, either in memory or in a
 * file on disk. Compress returns Base64 text, while Uncompress takes raw gzip bytes, so Compress
 * output must go through Convert.FromBase64String before Uncompress can read it. CompressToFile
 * and UncompressFromFile form the file-based pair.
 */
using UnityEngine;
using System.IO;
using System.Text;

using Ionic.Zlib;

namespace EVDENIX.Unity
{
    public class GzipUtil
    {
        public static string Compress(string p_string)
        {
            string l_compressedString = null;
            var l_bytes = Encoding.UTF8.GetBytes(p_string);
           
            using (var l_mso = new MemoryStream())
            {
                // The inner using must end before the bytes are read, because disposing the
                // GZipStream writes the last compressed block and the gzip trailer.
                // MemoryStream.ToArray still works if that disposal also closed the MemoryStream.
                using (var l_gs = new GZipStream(l_mso, CompressionMode.Compress))
                {
                    l_gs.Write(l_bytes, 0, l_bytes.Length);
                }
                // Compressed bytes are encoded as Base64 text, so the result decodes back to the
                // exact gzip bytes.
                l_compressedString = System.Convert.ToBase64String(l_mso.ToArray());
            }
            return l_compressedString;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file at p_path, so earlier contents are lost.
        /// </summary>
        public static void CompressToFile(string p_string, string p_path)
        {
            var l_bytes = Encoding.UTF8.GetBytes(p_string);

            using (var l_fileStream = new FileStream(p_path, FileMode.Create, FileAccess.ReadWrite))
            {
                using (var l_gs = new GZipStream(l_fileStream, CompressionMode.Compress))
                { 
                    l_gs.Write(l_bytes, 0, l_bytes.Length);
                }
            }
        }

        public static string UncompressFromFile(string p_path)
        {
            string l_uncompressedString = null;
            
            using (var l_mso = new MemoryStream())
            {
                using (var l_fileStream = new FileStream(p_path, FileMode.Open, FileAccess.Read))
                {
                    using (var l_gs = new GZipStream(l_fileStream, CompressionMode.Decompress))
                    {
                        byte[] l_buffer = new byte[4096];
                        int l_count = 0;
                        // Read returns 0 only at the end of the decompressed data, so the loop
                        // copies everything in chunks of up to 4096 bytes, whatever the total
                        // size.
                        while ((l_count = l_gs.Read(l_buffer, 0, l_buffer.Length)) > 0)
                        {
                            l_mso.Write(l_buffer, 0, l_count);
                        }
                        l_uncompressedString = Encoding.UTF8.GetString(l_mso.ToArray());
                    }
                }
            }
            return l_uncompressedString;
        }

        public static string Uncompress(byte[] p_data)
        {
            string l_uncompressedString = null;

            using (var l_mso = new MemoryStream())
            {
                // p_data must be raw gzip bytes, not the Base64 text that Compress returns. An
                // empty string compressed and then uncompressed comes back as "".
                using (var l_gs = new GZipStream(new MemoryStream(p_data), CompressionMode.Decompress))
                {
                    byte[] l_buffer = new byte[4096];
                    int l_count = 0;
                    while ((l_count = l_gs.Read(l_buffer, 0, l_buffer.Length)) > 0)
                    {
                        l_mso.Write(l_buffer, 0, l_count);
                    }
                }
                l_uncompressedString = Encoding.UTF8.GetString(l_mso.ToArray());
            }
            return l_uncompressedString;
        }
    }
}
