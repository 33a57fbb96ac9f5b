/*
 * Describes one column of an SHN table as a DataColumn by reading its header from an SHNDataReader
 * in a fixed order: a 48-byte padded name, a four-byte type code, then a four-byte length. GetType
 * turns the type code into a CLR type, and any code not listed becomes object. A name shorter than
 * two characters after trimming is replaced with a generated one, and the counter passed by ref
 * numbers these in turn, for example UnkCol0 then UnkCol1.
 */
using System;
using System.Data;

namespace Atom.Core.IO
{
    public class SHNColumn : DataColumn
    {
        public int Length { get; }
        public byte Type { get; }

        public SHNColumn(SHNDataReader reader, ref int unkColumnCount)
        {
            string name = reader.ReadPaddedString(48);
            if (name.Trim().Length < 2) // We are not recognizing the control character
            {
                ColumnName = $"UnkCol{unkColumnCount}";
                unkColumnCount++;
            }
            else
                ColumnName = name;
            // The type code takes four bytes in the stream, but only its low byte is kept.
            Type = (byte)reader.ReadUInt32();
            DataType = GetType(Type);
            Length = reader.ReadInt32();
        }

        public static Type GetType(byte type)
        {
            switch (type)
            {
                case 1:
                case 12:
                    return typeof(byte);
                case 2:
                    return typeof(ushort);
                case 3:
                case 11:
                    return typeof(uint);
                case 5:
                    return typeof(float);
                case 13:
                case 21:
                    return typeof(short);
                case 16:
                    return typeof(byte);
                case 18:
                case 27:
                    return typeof(uint);
                case 20:
                    return typeof(sbyte);
                case 22:
                    return typeof(int);
                case 9:
                case 24:
                case 26:
                    return typeof(string);
                default:
                    return typeof(object);
            }
        }
    }
}
