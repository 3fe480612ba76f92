/*
 * Serializes a DataSet as XML with its schema, compressed with GZip, and reverses it, so the
 * receiver gets column types as well as rows.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;

namespace CompressData
{
    /// <summary>
    /// DataSet scambiati con i web service: XML con lo schema (XmlWriteMode.WriteSchema), compresso in GZip.
    /// </summary>
    public static class CompressData
    {
        public static byte[] CompressDataset(DataSet ds)
        {
            MemoryStream ms = new MemoryStream();
            // leaveOpen true keeps ms usable after the GZipStream is disposed. Disposing it
            // flushes the gzip trailer, so ToArray must run after the using block.
            using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
            {
                ds.WriteXml(zip, XmlWriteMode.WriteSchema);
            }
            return ms.ToArray();
        }

        public static DataSet DecompressData(byte[] data)
        {
            DataSet ds = new DataSet();
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                // ReadSchema rebuilds the tables from the schema that CompressDataset embeds.
                ds.ReadXml(zip, XmlReadMode.ReadSchema);
            }
            return ds;
        }
    }
}
