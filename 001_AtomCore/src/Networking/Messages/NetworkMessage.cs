using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Atom.Core.Diagnostics;
using Atom.Core.Commands;
using Atom.Core.Serialization;
using Atom.Core.Game.GameObjects.Characters;
using Atom.Core.Game.GameObjects.Items;
using Atom.Core.Extensions;
using Atom.Core.Local;
using Atom.Core.Networking.Messages;
using Atom.Core.Cryptography;

namespace Atom.Core.Networking.Messages
{
    /// <summary>
    /// A message is either read from received bytes (Reader only) or built for sending (Writer
    /// only). The constructor used decides which.
    /// </summary>
    public class NetworkMessage : IDisposable
    {
        /// <summary>
        /// Matches the largest length the two-byte prefix in ToArray can hold.
        /// </summary>
        public const int MaxMessageSize = 65535;

        public MessageProtocol Protocol { get; set; }

        /// <summary>
        /// Department and Command are derived from Protocol only in the constructors. Setting
        /// Protocol later leaves them unchanged.
        /// </summary>
        public ushort Department { get; set; }

        public ushort Command { get; set; }

        public Client Client { get; set; }

        private readonly MemoryStream Stream;
        private readonly BinaryReader Reader;
        private readonly BinaryWriter Writer;

        public NetworkMessage(byte[] bytes)
        {
            Stream = new MemoryStream(bytes);
            Reader = new BinaryReader(Stream);

            // The first two bytes (little-endian) are always the protocol, so every body read
            // starts at offset 2.
            Protocol = (MessageProtocol)this.ReadUInt16();
            // The top 6 bits give the department and the low 10 bits the command. For example,
            // 0x0C01 gives department 3 and command 1.
            Department = (ushort)((ushort)Protocol >> 10);
            Command = (ushort)((ushort)Protocol & 1023);
        }

        public NetworkMessage(MessageProtocol protocol)
            : this((ushort)protocol)
        {
        }

        public NetworkMessage(ushort protocol)
        {
            Stream = new MemoryStream();
            Writer = new BinaryWriter(Stream);

            this.Protocol = (MessageProtocol)protocol;
            this.Department = (ushort)(protocol >> 10);
            this.Command = (ushort)(protocol & 1023);

            // The protocol is written first, so Stream always holds the protocol followed by the
            // body.
            this.Write(protocol);
        }

        /// <summary>
        /// Sends without encryption and then disposes, so a message can be sent only once.
        /// </summary>
        public void Send(Client client)
        {
            client.SendBytes(ToArray());
            Log.Info($"Sent: {this}");
            this.Dispose();
        }

        /// <summary>
        /// Encrypts the protocol and body with the client's table; the length prefix stays plain.
        /// Disposes afterwards, like Send.
        /// </summary>
        public void SendLocal(Client client)
        {
            client.SendBytes(ToArray(client.EncryptionTable));
            Log.Info($"Sent: {this}");
            this.Dispose();
        }

        /// <summary>
        /// Reads a <see cref="bool"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="bool"/> read calling <see cref="BinaryReader.ReadBoolean"/>.</returns>
        public bool ReadBoolean()
        {
            return Reader.ReadBoolean();
        }

        /// <summary>
        /// Reads a <see cref="byte"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="byte"/> read calling <see cref="BinaryReader.ReadByte"/>.</returns>
        public byte ReadByte()
        {
            return Reader.ReadByte();
        }

        /// <summary>
        /// Reads bytes from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="count">The amount of bytes to read.</param>
        /// <returns>The bytes read.</returns>
        public byte[] ReadBytes(int count)
        {
            return Reader.ReadBytes(count);
        }

        /// <summary>
        /// Reads bytes from the <see cref="MemoryStream"/> with a size specified in the first byte. (i.e. for message structure of "XXXXXX", this read will
        /// read bytes "XXXXXX").
        /// </summary>
        /// <returns>The byte array read from <see cref="MemoryStream"/>.</returns>
        public byte[] ReadBytesAndSize()
        {
            // The one-byte size limits this field to 255 bytes.
            byte size = this.Reader.ReadByte();
            return this.Reader.ReadBytes(size);
        }

        /// <summary>
        /// Reads a <see cref="char"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="char"/> read calling <see cref="BinaryReader.ReadChar"/>.</returns>
        public char ReadChar()
        {
            return Reader.ReadChar();
        }

        /// <summary>
        /// Reads a <see cref="decimal"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="decimal"/> read calling <see cref="BinaryReader.ReadDecimal"/>.</returns>
        public decimal ReadDecimal()
        {
            return Reader.ReadDecimal();
        }

        /// <summary>
        /// Reads a <see cref="double"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="double"/> read calling <see cref="BinaryReader.ReadDouble"/>.</returns>
        public double ReadDouble()
        {
            return Reader.ReadDouble();
        }

        /// <summary>
        /// Reads a <see cref="short"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="short"/> read calling <see cref="BinaryReader.ReadInt16"/>.</returns>
        public short ReadInt16()
        {
            return Reader.ReadInt16();
        }

        /// <summary>
        /// Reads an <see cref="int"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="int"/> read calling <see cref="BinaryReader.ReadInt32"/>.</returns>
        public int ReadInt32()
        {
            return Reader.ReadInt32();
        }

        /// <summary>
        /// Reads a <see cref="long"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="long"/> read calling <see cref="BinaryReader.ReadInt64"/>.</returns>
        public long ReadInt64()
        {
            return Reader.ReadInt64();
        }

        /// <summary>
        /// Reads a <see cref="sbyte"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="sbyte"/> read calling <see cref="BinaryReader.ReadSByte"/>.</returns>
        public sbyte ReadSByte()
        {
            return Reader.ReadSByte();
        }

        /// <summary>
        /// Reads a <see cref="float"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="float"/> read calling <see cref="BinaryReader.ReadSingle"/>.</returns>
        public float ReadSingle()
        {
            return Reader.ReadSingle();
        }

        /// <summary>
        /// Reads a <see cref="string"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="string"/> read.</returns>
        public string ReadString()
        {
            // The one-byte prefix limits the text to 0..255 bytes.
            byte length = this.ReadByte();
            return this.ReadString(length);
        }

        /// <summary>
        /// Consumes the whole fixed-width field even when the text ends early at a zero byte, so
        /// the next field starts right after it. A length of zero or less returns an empty string
        /// and reads nothing.
        /// </summary>
        public string ReadString(int length)
        {
            string s = string.Empty;
            if (length <= 0)
            {
                return s;
            }

            byte[] buffer = new byte[length];
            int index = 0;

            this.Stream.Read(buffer, 0, buffer.Length);

            // If the last byte is non-zero, all length bytes count as text with no terminator.
            // Otherwise the text ends at the first zero byte, e.g. "AB\0\0" with length 4 gives
            // "AB".
            if (buffer[length - 1] != 0) // no \0 at the end
            {
                index = length;
            }
            else
            {
                // The last byte is zero on this path, so the scan always stops at or before length
                // - 1.
                while (buffer[index] != 0 && index < length)
                {
                    index++;
                }
            }

            // A zero in the first byte gives an empty string.
            if (index > 0)
            {
                s = Encoding.ASCII.GetString(buffer, 0, index);
            }

            return s;
        }

        /// <summary>
        /// Reads a <see cref="ushort"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="ushort"/> read calling <see cref="BinaryReader.ReadUInt16"/>.</returns>
        public ushort ReadUInt16()
        {
            return Reader.ReadUInt16();
        }

        /// <summary>
        /// Reads a <see cref="uint"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="uint"/> read calling <see cref="BinaryReader.ReadUInt32"/>.</returns>
        public uint ReadUInt32()
        {
            return Reader.ReadUInt32();
        }

        /// <summary>
        /// Reads a <see cref="ulong"/> from the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <returns>The <see cref="ulong"/> read calling <see cref="BinaryReader.ReadUInt64"/>.</returns>
        public ulong ReadUInt64()
        {
            return Reader.ReadUInt64();
        }

        // Write code

        /// <summary>
        /// Writes a <see cref="char"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="char"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(char value)
        {
            // Writer is null on a message built from received bytes, so every Write there does
            // nothing.
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes a <see cref="byte"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="byte"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(byte value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes an <see cref="sbyte"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="sbyte"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(sbyte value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes an <see cref="ushort"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="ushort"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(ushort value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes a <see cref="short"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="short"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(short value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes a <see cref="uint"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="uint"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(uint value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes a <see cref="int"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="int"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(int value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes a <see cref="ulong"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="ulong"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(ulong value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes a <see cref="long"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="long"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(long value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes a <see cref="float"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="float"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(float value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes a <see cref="double"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="double"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(double value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes a <see cref="decimal"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="decimal"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(decimal value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes a <see cref="bool"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="bool"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(bool value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes bytes to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="byte[]"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(byte[] value)
        {
            Writer?.Write(value);
        }

        /// <summary>
        /// Writes a <see cref="string"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="string"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(string value)
        {
            // Raw ASCII bytes with no length prefix or terminator. Characters outside ASCII are
            // encoded as '?'.
            Writer?.Write(Encoding.ASCII.GetBytes(value));
        }

        /// <summary>
        /// Writes a <see cref="string"/> to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="string"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(string value, int length)
        {
            // Fixed-width field: the text is followed by zeros up to length, e.g. "Bob" with 20
            // gives 3 bytes plus 17 zeros. Text longer than length is written whole, which moves
            // every later field.
            byte[] bytes = Encoding.ASCII.GetBytes(value);
            this.Write(bytes);

            for (int i = 0; i < length - bytes.Length; i++)
            {
                this.Write((byte)0);
            }
        }

        /// <summary>
        /// Writes a <see cref="string"/> with length of string written as a prefix to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="value">The <see cref="string"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(string value, bool writeLength)
        {
            if (writeLength)
            {
                // The prefix holds value.Length modulo 256.
                this.Write((byte)value.Length);
                this.Write(Encoding.ASCII.GetBytes(value));
            }
            else
            {
                this.Write(value);
            }
        }

        /// <summary>
        /// Writes a <see cref="string"/> with length of string written as a prefix to the underlying <see cref="MemoryStream"/>, and a null terminator.
        /// </summary>
        /// <param name="value">The <see cref="string"/> to write to the <see cref="MemoryStream"/>.</param>
        public void WriteTerminate(string value)
        {
            // The prefix counts the added zero byte: "abc" gives prefix 4 and then 'a', 'b', 'c',
            // 0.
            value += '\0';
            this.Write((byte)value.Length);
            this.Write(Encoding.ASCII.GetBytes(value));
        }

        /// <summary>
        /// Serializes login information to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="Character: ">The <see cref="SimpleCharacter"/> to serialize.</param>
        public void WriteLogin(SimpleCharacter character)
        {
            // The order and widths here form the character record layout, so every field must stay
            // at its position and size.
            this.Write(character.CharNo);
            this.Write(character.Name, 20);
            this.Write((ushort)character.Level);
            this.Write(character.Slot);
            this.Write(character.MapIndx, 12);
            this.WriteDeleteInfo(character);
            this.WriteShape(character);
            this.WriteEquipment(character);
            this.Write(character.KQHandle);
            this.Write(character.KQMapIndx, 12);
            this.Write(character.KQPosition.X);
            this.Write(character.KQPosition.Y);
            // Zero is written here when KQMapIndx is empty.
            this.Write(character.KQMapIndx != "" ? character.KQDate.Shift(false) : 0);
            this.WriteNameChangeData(character);
            this.Write((int)character.TutorialState);
            this.Write(character.TutorialStep);
            // A single zero byte closes each character record.
            this.Write((byte)0);
        }

        /// <summary>
        /// Serializes deletion information to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="Character: ">The <see cref="SimpleCharacter"/> to serialize.</param>
        public void WriteDeleteInfo(SimpleCharacter character)
        {
            // Always five bytes: zeros when not deleted, otherwise year, month, day, hour and
            // minute as single bytes. The year keeps only its low eight bits.
            if (!character.IsDeleted)
            {
                this.Fill(5, 0);
            }
            else
            {
                this.Write((byte)character.DeletedDate.Year);
                this.Write((byte)character.DeletedDate.Month);
                this.Write((byte)character.DeletedDate.Day);
                this.Write((byte)character.DeletedDate.Hour);
                this.Write((byte)character.DeletedDate.Minute);
            }
        }

        /// <summary>
        /// Serializes the shape of the character to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="Character: ">The <see cref="SimpleCharacter"/> to serialize.</param>
        public void WriteShape(SimpleCharacter character)
        {
            // Bit 0 is always set, the class sits from bit 2 up and the gender in bit 7. For
            // example, class 3 with gender 1 gives 1 | 12 | 128 = 141. Classes from 32 overlap the
            // gender bit, and from 64 Convert.ToByte throws OverflowException.
            this.Write(Convert.ToByte(1 | (byte)character.Class << 2 | (byte)character.Gender << 7));
            this.Write(character.Hair);
            this.Write(character.HairColor);
            this.Write(character.Face);
        }

        /// <summary>
        /// Serializes the visible equipment of the character to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="Character: ">The <see cref="SimpleCharacter"/> to serialize.</param>
        public void WriteEquipment(SimpleCharacter character)
        {
            // The slot order is part of the layout. Keep this exact sequence when adding or moving
            // slots.
            this.Write(character.GetEquippedItem(ItemSlot.HEAD));
            this.Write(character.GetEquippedItem(ItemSlot.MOUTH));
            this.Write(character.GetEquippedItem(ItemSlot.RIGHTHAND));
            this.Write(character.GetEquippedItem(ItemSlot.BODY));
            this.Write(character.GetEquippedItem(ItemSlot.LEFTHAND));
            this.Write(character.GetEquippedItem(ItemSlot.PANT));
            this.Write(character.GetEquippedItem(ItemSlot.BOOT));
            this.Write(character.GetEquippedItem(ItemSlot.ACCBOOT));
            this.Write(character.GetEquippedItem(ItemSlot.ACCPANT));
            this.Write(character.GetEquippedItem(ItemSlot.ACCBODY));
            this.Write(character.GetEquippedItem(ItemSlot.ACCHEAD));
            this.Write(character.GetEquippedItem(ItemSlot.MINIMON_R));
            this.Write(character.GetEquippedItem(ItemSlot.EYE));
            this.Write(character.GetEquippedItem(ItemSlot.ACCLEFTHAND));
            this.Write(character.GetEquippedItem(ItemSlot.ACCRIGHTHAND));
            this.Write(character.GetEquippedItem(ItemSlot.ACCBACK));
            this.Write(character.GetEquippedItem(ItemSlot.COSEFF));
            this.Write(character.GetEquippedItem(ItemSlot.ACCHIP));
            this.Write(character.GetEquippedItem(ItemSlot.MINIMON));
            this.Write(character.GetEquippedItem(ItemSlot.ACCSHIELD));
            // Three fixed bytes close the equipment block; their values and order are part of the
            // layout.
            this.Write((byte)160);
            this.Write((byte)0);
            this.Write((byte)240);

        }

        /// <summary>
        /// Serializes the name changing data of the character to the underlying <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="Character: ">The <see cref="SimpleCharacter"/> to serialize.</param>
        public void WriteNameChangeData(SimpleCharacter character)
        {
            // ShouldChangeName is called twice, so it must return the same answer both times for
            // the flag and the data after it to agree.
            this.Write(character.ShouldChangeName());
            if (!character.ShouldChangeName())
            {
                this.Fill(4, 0);
            }
            else
            {
                this.Write(0); // Time remaining
            }
        }

        /// <summary>
        /// Writes an <see cref="Iserializable"/> to the underlying <see cref="MemoryStream"/> with an <see cref="SerializeType"/>.
        /// </summary>
        /// <param name="value">The <see cref="Iserializable"/> to write to the <see cref="MemoryStream"/>.</param>
        public void Write(ISerializable value, SerializeType type = SerializeType.Default)
        {
            // The value's own Serialize decides the bytes; type selects which layout it writes.
            value.Serialize(this, type);
        }

        /// <summary>
        /// Fills the <see cref="MemoryStream"/> with the length and byte specified.
        /// </summary>
        /// <param name="length">The length of bytes to fill.</param>
        /// <param name="value">The value to write per byte.</param>
        public void Fill(int length, byte value)
        {
            // A length of zero or less writes nothing.
            for (int i = 0; i < length; i++)
            {
                this.Write(value);
            }
        }

        public override string ToString()
        {
            // Length leaves out the two protocol bytes.
            return $"Protocol=0x{Protocol:X} ({Protocol}), Length={Stream.Length - 2}";
        }

        /// <summary>
        /// Returns the contents of the underlying <see cref="MemoryStream"/>.
        /// </summary>
        public byte[] ToArray(EncryptionTable encryption = null)
        {
            // Adds a length prefix: one byte when the contents are at most 255 bytes, otherwise a
            // zero marker byte and a two-byte length in machine order. For example, 10 bytes gives
            // [10, ...] and 300 bytes gives [0, 0x2C, 0x01, ...] on little-endian hosts.
            byte[] finalArray;
            byte[] contents = this.Stream.ToArray();
            // Encryption sees only protocol and body. The prefix is added afterwards and is never
            // encrypted.
            encryption?.CryptBytes(contents, 0, contents.Length);

            // The ushort cast below keeps only the low 16 bits, so contents must stay within
            // MaxMessageSize.
            if (contents.Length <= 255)
            {
                finalArray = new byte[contents.Length + 1];

                Buffer.BlockCopy(contents, 0, finalArray, 1, contents.Length);
                // Built messages always hold at least the two protocol bytes, so a short prefix is
                // never 0. That keeps 0 free as the long-form marker.
                finalArray[0] = (byte)contents.Length;
            }
            else
            {
                finalArray = new byte[contents.Length + 3];

                Buffer.BlockCopy(contents, 0, finalArray, 3, contents.Length);
                Buffer.BlockCopy(BitConverter.GetBytes((ushort)contents.Length), 0, finalArray, 1, 2);
            }

            return finalArray;
        }

        /// <summary>
        /// Closes the underlying <see cref="MemoryStream"/>.
        /// </summary>
        public void Dispose()
        {
            // After the first close CanRead and CanWrite are false, so a second Dispose skips this
            // Close.
            if (Stream.CanRead || Stream.CanWrite)
                Stream.Close();

            Writer?.Close();
            Reader?.Close();

            Stream?.Dispose();
            Writer?.Dispose();
            Reader?.Dispose();
        }
    }
}
