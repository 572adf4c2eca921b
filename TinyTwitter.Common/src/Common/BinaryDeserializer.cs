/*
 * Reads values back from a stream in a tagged binary layout. ReadObject reads a one-byte
 * ObjectType tag and calls the matching primitive read. For IBinaryObject tags it creates the
 * named type and hands this same reader to the instance, which reads its own fields. Arrays, lists
 * and dictionaries begin with an Int32 count: a negative count gives null and zero gives an empty
 * result. Elements of lists and dictionaries are read through ReadObject, so each one carries its
 * own tag. Values must be read in exactly the order they were written, since only the tags mark
 * what comes next.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace TinyTwitter.Common
{
    public class BinaryDeserializer : BinaryReader
    {
        /// <summary>
        /// Encoding.Default is used both for length-prefixed strings and for ReadChars, so text
        /// read here only matches bytes written with the same default code page.
        /// </summary>
        public BinaryDeserializer(Stream s)
            : base(s, (Encoding.Default))
        {
        }

        /// <summary>
        /// Expects a one-byte tag before the text. Any tag other than the string tag returns null
        /// and consumes only that byte, so a null string takes exactly one byte in the stream.
        /// </summary>
        public override string ReadString()
        {
            byte prefix = this.ReadByte();
            if (prefix == ObjectType.stringType)
            {
                // base.ReadString reads the 7-bit-encoded length and then the characters; calling
                // this.ReadString here would read a second tag byte instead.
                return base.ReadString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// For example, a count of 3 followed by three bytes gives a 3-element array, and -1 gives
        /// null. A count of 0 gives an empty array and reads nothing more. ReadBytes returns fewer
        /// bytes than asked if the stream ends early.
        /// </summary>
        public Byte[] ReadByteArray()
        {
            int nElements = ReadInt32();
            if (nElements > 0)
            {
                return ReadBytes(nElements);
            }
            else if (nElements < 0)
            {
                return null;
            }
            else
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// The count is in characters, not bytes; ReadChars decodes with the reader's encoding, so
        /// the bytes consumed can differ from the count.
        /// </summary>
        public char[] ReadCharArray()
        {
            int nElements = ReadInt32();
            if (nElements > 0)
            {
                return ReadChars(nElements);
            }
            else if (nElements < 0)
            {
                return null;
            }
            else
            {
                return new char[0];
            }
        }

        public DateTime ReadDateTime()
        {
            // Only the tick count is stored, so the Kind of the original value is not restored and
            // comes back as Unspecified.
            return new DateTime(this.ReadInt64());
        }

        public IList<T> ReadList<T>()
        {
            IList<T> list = new List<T>();
            int nElements = ReadInt32();
            if (nElements < 0)
            {
                return null;
            }

            // Each element is cast from a boxed object, so the tag must give exactly T: an element
            // tagged int32 read into a List<long> throws InvalidCastException on unboxing.
            for (int i = 0; i < nElements; i++)
            {
                list.Add((T)ReadObject());
            }

            return list;
        }

        public IDictionary<T, U> ReadDictionary<T, U>()
        {
            int nElements = ReadInt32();
            if (nElements < 0)
            {
                return null;
            }

            IDictionary<T, U> dictionary = new Dictionary<T, U>();

            for (int i = 0; i < nElements; i++)
            {
                // Keys and values alternate in the stream. The indexer lets a repeated key
                // overwrite the earlier value instead of throwing, and a key that reads as null
                // throws ArgumentNullException.
                dictionary[(T)ReadObject()] = (U)ReadObject();
            }

            return dictionary;
        }

        public object ReadObject()
        {
            byte type = ReadByte();
            switch (type)
            {
                case ObjectType.boolType:
                    return ReadBoolean();
                case ObjectType.byteType:
                    return ReadByte();
                case ObjectType.uint16Type:
                    return ReadUInt16();
                case ObjectType.uint32Type:
                    return ReadUInt32();
                case ObjectType.uint64Type:
                    return ReadUInt64();
                case ObjectType.sbyteType:
                    return ReadSByte();
                case ObjectType.int16Type:
                    return ReadInt16();
                case ObjectType.int32Type:
                    return ReadInt32();
                case ObjectType.int64Type:
                    return ReadInt64();
                case ObjectType.charType:
                    return ReadChar();
                case ObjectType.stringType:
                    // The tag byte was already consumed above, so the base reader is called
                    // directly for the length-prefixed text.
                    return base.ReadString();
                case ObjectType.singleType:
                    return ReadSingle();
                case ObjectType.doubleType:
                    return ReadDouble();
                case ObjectType.dateTimeType: // tag 14 does not exist
                    return ReadDateTime();
                case ObjectType.byteArrayType:
                    return ReadByteArray();
                case ObjectType.charArrayType:
                    return ReadCharArray();
                case ObjectType.iBinaryObject:
                    // The class name is itself a tagged string. Type.GetType resolves it only if
                    // it names a type findable from here, and Activator.CreateInstance needs a
                    // public parameterless constructor.
                    string className = ReadString();
                    Type objectType = Type.GetType(className);
                    IBinaryObject newObj = Activator.CreateInstance(objectType) as IBinaryObject;
                    newObj.DeserializeObjectData(this);
                    return newObj;
                default:
                    // An unrecognised tag returns null after consuming only the tag byte.
                    return null;
            }
        }
    }
}
