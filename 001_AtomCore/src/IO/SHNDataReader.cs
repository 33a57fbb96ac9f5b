/*
 * BinaryReader over an SHN stream that adds fixed-width string reads and seeking on the base
 * stream. ReadPaddedString reads length bytes but decodes only up to the first zero byte as UTF-8,
 * so a 48-byte field holding "Name" followed by zeros yields "Name".
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace Atom.Core.IO
{
    public class SHNDataReader : BinaryReader
    {
        public SHNDataReader(Stream input) : base(input)
        {

        }

        public string ReadPaddedString(int length)
        {
            string value = string.Empty;
            int index = 0;
            byte[] bytes = ReadBytes(length);
            // Stops at the first zero byte, or at length when the field has no zero byte.
            while (index < length && bytes[index] != 0)
                index++;

            if (length > 0)
                value = Encoding.UTF8.GetString(bytes, 0, index);

            return value;
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            return BaseStream.Seek(offset, origin);
        }

        /// <summary>
        /// Skip moves relative to the current position, so a negative offset moves back.
        /// </summary>
        public long Skip(Int64 offset)
        {
            return Seek(offset, SeekOrigin.Current);
        }
    }
}
