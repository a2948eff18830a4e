/*
 * Turns connection payloads into bytes and back. The sending side writes its greeting with
 * EncodeGreeting and each call with EncodeCall. The receiving side checks the greeting with
 * TryDecodeGreeting, then reads a call with ReadCallHeader followed by one ReadArgument per
 * argument, in order. All these methods share one BinaryReader, positioned over the whole message.
 * ReadArgument uses the receiving parameter's type to rebuild enums and to pick the converter, so
 * the receiver must know the target method's parameter types before it reads the arguments. The
 * Int32 length prefix is added by the connection, not here.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Branelor.ProcessCommunication.Utils;

namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// Layout of the messages exchanged by connections. On the wire every message is an Int32
    /// length followed by that many bytes; the first byte tells the kind.
    /// A greeting holds the application name and the sender's machine name (strings as written by
    /// BinaryWriter). A call holds the method name, the Int32 argument count and the arguments.
    /// Each argument is a tag byte and its value: null; a simple value (a code byte and the value:
    /// numbers, bool, char, string, Guid, DateTime, TimeSpan, or an enum as Int64); bytes of the
    /// type's own converter for [BranelorConvertableType] types; or BinaryFormatter bytes for
    /// other [Serializable] types. Converter and formatter bytes are preceded by their Int32 length.
    /// Numbers are written in the machine's byte order, so both sides must share it.
    /// </summary>
    internal static class MessageCodec
    {
        /// <summary>
        /// The kind byte opens every payload; TryDecodeGreeting and ReadCallHeader each check it
        /// before reading further.
        /// </summary>
        public const byte KindGreeting = 1;
        public const byte KindCall = 2;

        /// <summary>
        /// These tag bytes are part of the wire format shared with the peer: each one selects a
        /// branch in ReadArgument, so changing a value breaks talks with a peer that still uses the
        /// old value.
        /// </summary>
        private const byte TagNull = 0;
        private const byte TagSimple = 1;
        private const byte TagConverter = 2;
        private const byte TagSerialized = 3;

        /// <summary>
        /// Codes run from Boolean = 1 through Enum = 18 in declaration order, and the byte value
        /// travels on the wire, so inserting a member shifts every later code.
        /// </summary>
        private enum enSimple : byte
        {
            Boolean = 1, Byte, SByte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Single, Double, Decimal, Char, String,
            Guid, DateTime, TimeSpan, Enum
        }

        /// <summary>
        /// A null name is written as "", which matches a peer whose ApplicationName was also given
        /// as null. BinaryWriter writes each string as its byte length followed by the UTF-8 bytes.
        /// </summary>
        public static byte[] EncodeGreeting(string applicationName, string machineName)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(KindGreeting);
                writer.Write(applicationName ?? "");
                writer.Write(machineName ?? "");
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a greeting; false if the message is none.
        /// </summary>
        public static bool TryDecodeGreeting(byte[] message, out string applicationName, out string machineName)
        {
            applicationName = null;
            machineName = null;
            // A zero-length payload is possible (a frame with length 0), so the length is checked
            // before message[0] is read.
            if (message.Length == 0 || message[0] != KindGreeting)
                return false;
            try
            {
                // The stream starts at offset 1, so the reader begins just past the kind byte.
                using (var reader = new BinaryReader(new MemoryStream(message, 1, message.Length - 1)))
                {
                    applicationName = reader.ReadString();
                    machineName = reader.ReadString();
                    return true;
                }
            }
            catch (EndOfStreamException)
            {
                // A greeting cut short inside a string counts as no greeting, and the connection
                // treats the peer as rejected.
                return false;
            }
        }

        /// <exception cref="ArgumentException">An argument has a type that cannot be sent.</exception>
        public static byte[] EncodeCall(string method, object[] args)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(KindCall);
                writer.Write(method);
                // The count lets the receiver know how many ReadArgument calls follow the header.
                writer.Write(args.Length);
                foreach (object arg in args)
                    WriteArgument(writer, arg);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the method name and argument count of a call and leaves the reader at the first
        /// argument.
        /// </summary>
        public static void ReadCallHeader(BinaryReader reader, out string method, out int argumentCount)
        {
            // The reader must sit at the very start of the payload, because this method consumes
            // the kind byte itself.
            if (reader.ReadByte() != KindCall)
                throw new InvalidDataException("The message is no call.");
            method = reader.ReadString();
            argumentCount = reader.ReadInt32();
        }

        private static void WriteArgument(BinaryWriter writer, object arg)
        {
            if (arg == null)
            {
                writer.Write(TagNull);
                return;
            }

            // Encodings are tried in a fixed order: simple, then converter, then formatter. A type
            // that qualifies for more than one goes the first way; for example, string is
            // [Serializable] but is still sent as a simple value. An int 5 becomes tag 1, code 6,
            // then four bytes.
            Type type = arg.GetType();
            if (TryWriteSimple(writer, arg, type))
                return;

            if (TypeConverters.IsConvertable(type))
            {
                byte[] bytes = TypeConverters.Get(type).Encode(arg);
                writer.Write(TagConverter);
                writer.Write(bytes.Length);
                writer.Write(bytes);
                return;
            }

            // GetBuffer may return an array longer than the data, so only stream.Length bytes are
            // written, and that count is also what the length prefix records.
            if (type.IsSerializable)
            {
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, arg);
                    writer.Write(TagSerialized);
                    writer.Write((int)stream.Length);
                    writer.Write(stream.GetBuffer(), 0, (int)stream.Length);
                }
                return;
            }

            throw new ArgumentException(type.FullName + " cannot be sent: it is neither a simple type, nor [BranelorConvertableType], nor [Serializable].");
        }

        private static bool TryWriteSimple(BinaryWriter writer, object arg, Type type)
        {
            enSimple code;
            // The enum check must come first. Type.GetTypeCode reports an enum's underlying
            // integer type, so without this check an enum would go out as a plain number and the
            // receiver could not rebuild it. Guid and TimeSpan report TypeCode.Object, and
            // DateTime would fall to the default case, so all three are matched explicitly here.
            if (type.IsEnum)
                code = enSimple.Enum;
            else if (arg is Guid)
                code = enSimple.Guid;
            else if (arg is DateTime)
                code = enSimple.DateTime;
            else if (arg is TimeSpan)
                code = enSimple.TimeSpan;
            else
            {
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean: code = enSimple.Boolean; break;
                    case TypeCode.Byte: code = enSimple.Byte; break;
                    case TypeCode.SByte: code = enSimple.SByte; break;
                    case TypeCode.Int16: code = enSimple.Int16; break;
                    case TypeCode.UInt16: code = enSimple.UInt16; break;
                    case TypeCode.Int32: code = enSimple.Int32; break;
                    case TypeCode.UInt32: code = enSimple.UInt32; break;
                    case TypeCode.Int64: code = enSimple.Int64; break;
                    case TypeCode.UInt64: code = enSimple.UInt64; break;
                    case TypeCode.Single: code = enSimple.Single; break;
                    case TypeCode.Double: code = enSimple.Double; break;
                    case TypeCode.Decimal: code = enSimple.Decimal; break;
                    case TypeCode.Char: code = enSimple.Char; break;
                    case TypeCode.String: code = enSimple.String; break;
                    // When false is returned, nothing has been written yet, so WriteArgument can
                    // still try the other encodings on an untouched writer.
                    default: return false;
                }
            }

            writer.Write(TagSimple);
            writer.Write((byte)code);
            switch (code)
            {
                case enSimple.Boolean: writer.Write((bool)arg); break;
                case enSimple.Byte: writer.Write((byte)arg); break;
                case enSimple.SByte: writer.Write((sbyte)arg); break;
                case enSimple.Int16: writer.Write((short)arg); break;
                case enSimple.UInt16: writer.Write((ushort)arg); break;
                case enSimple.Int32: writer.Write((int)arg); break;
                case enSimple.UInt32: writer.Write((uint)arg); break;
                case enSimple.Int64: writer.Write((long)arg); break;
                case enSimple.UInt64: writer.Write((ulong)arg); break;
                case enSimple.Single: writer.Write((float)arg); break;
                case enSimple.Double: writer.Write((double)arg); break;
                case enSimple.Decimal: writer.Write((decimal)arg); break;
                case enSimple.Char: writer.Write((char)arg); break;
                case enSimple.String: writer.Write((string)arg); break;
                // A Guid is always 16 bytes; ReadSimple reads exactly 16 back.
                case enSimple.Guid: writer.Write(((Guid)arg).ToByteArray()); break;
                // ToBinary keeps the DateTime's Kind, and FromBinary on the reading side restores
                // it.
                case enSimple.DateTime: writer.Write(((DateTime)arg).ToBinary()); break;
                case enSimple.TimeSpan: writer.Write(((TimeSpan)arg).Ticks); break;
                case enSimple.Enum:
                    // For a ulong-based enum, values above long.MaxValue are reinterpreted without
                    // an overflow check; ulong.MaxValue, for example, is written as -1. Every
                    // other underlying type fits in Int64 directly.
                    writer.Write(Enum.GetUnderlyingType(type) == typeof(ulong)
                        ? unchecked((long)System.Convert.ToUInt64(arg))
                        : System.Convert.ToInt64(arg));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Reads one argument for a parameter of the given type.
        /// </summary>
        /// <param name="reader">Reader over the whole message array.</param>
        /// <param name="message">The message array (converters decode from it directly).</param>
        /// <param name="parameterType">Type of the parameter that receives the value.</param>
        public static object ReadArgument(BinaryReader reader, byte[] message, Type parameterType)
        {
            byte tag = reader.ReadByte();
            switch (tag)
            {
                case TagNull:
                    return null;
                case TagSimple:
                    return ReadSimple(reader, parameterType);
                case TagConverter:
                {
                    // Start is taken from the stream position, which equals an index into message
                    // only because the reader runs over the whole message array from offset 0. The
                    // length is checked against the bytes that remain.
                    int length = reader.ReadInt32();
                    int start = (int)reader.BaseStream.Position;
                    if (length < 0 || length > message.Length - start)
                        throw new InvalidDataException("Argument length exceeds the message.");
                    // For a nullable parameter such as int?, the converter is looked up for the
                    // underlying type.
                    Type type = Nullable.GetUnderlyingType(parameterType) ?? parameterType;
                    int offset = start;
                    object value = TypeConverters.Get(type).Decode(message, ref offset);
                    // The position is set from the declared length, not from how far Decode
                    // advanced offset. The next argument is therefore read from the right place
                    // even if the converter reads fewer bytes.
                    reader.BaseStream.Position = start + length;
                    return value;
                }
                case TagSerialized:
                {
                    int length = reader.ReadInt32();
                    int start = (int)reader.BaseStream.Position;
                    if (length < 0 || length > message.Length - start)
                        throw new InvalidDataException("Argument length exceeds the message.");
                    // The formatter sees only the declared slice, so it cannot read into the
                    // following arguments.
                    using (var stream = new MemoryStream(message, start, length))
                    {
                        object value = new BinaryFormatter().Deserialize(stream);
                        reader.BaseStream.Position = start + length;
                        return value;
                    }
                }
                default:
                    throw new InvalidDataException("Unknown argument tag " + tag + ".");
            }
        }

        private static object ReadSimple(BinaryReader reader, Type parameterType)
        {
            // The byte is cast without a range check; any value outside 1 to 18 reaches the
            // default case.
            var code = (enSimple)reader.ReadByte();
            switch (code)
            {
                // Each case returns the type that was sent, not the parameter's type. An Int32
                // sent for a long parameter comes back as a boxed int, and no conversion happens
                // here.
                case enSimple.Boolean: return reader.ReadBoolean();
                case enSimple.Byte: return reader.ReadByte();
                case enSimple.SByte: return reader.ReadSByte();
                case enSimple.Int16: return reader.ReadInt16();
                case enSimple.UInt16: return reader.ReadUInt16();
                case enSimple.Int32: return reader.ReadInt32();
                case enSimple.UInt32: return reader.ReadUInt32();
                case enSimple.Int64: return reader.ReadInt64();
                case enSimple.UInt64: return reader.ReadUInt64();
                case enSimple.Single: return reader.ReadSingle();
                case enSimple.Double: return reader.ReadDouble();
                case enSimple.Decimal: return reader.ReadDecimal();
                case enSimple.Char: return reader.ReadChar();
                case enSimple.String: return reader.ReadString();
                case enSimple.Guid: return new Guid(reader.ReadBytes(16));
                case enSimple.DateTime: return DateTime.FromBinary(reader.ReadInt64());
                case enSimple.TimeSpan: return new TimeSpan(reader.ReadInt64());
                case enSimple.Enum:
                {
                    long value = reader.ReadInt64();
                    // For a parameter such as MyEnum?, the value is rebuilt as MyEnum; for a
                    // non-enum parameter, reading fails.
                    Type type = Nullable.GetUnderlyingType(parameterType) ?? parameterType;
                    if (!type.IsEnum)
                        throw new InvalidDataException("An enum value was sent for a parameter of type " + parameterType.FullName + ".");
                    return Enum.ToObject(type, value);
                }
                default:
                    throw new InvalidDataException("Unknown value code " + (byte)code + ".");
            }
        }
    }
}
