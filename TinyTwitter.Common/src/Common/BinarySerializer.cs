/*
 * Writes values to a stream in a tagged binary layout built on BinaryWriter, using the system's
 * default text encoding for strings and chars. Strings and values passed to WriteObject get an
 * ObjectType tag first. Arrays, collections and dictionaries get an int count first, where -1
 * marks null. Collections and dictionaries send each element through WriteObject, which picks the
 * tag from the runtime type name and falls back to IBinaryObject for the program's own types, so
 * nested values all pass through that one method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TinyTwitter.Common
{
    public class BinarySerializer : BinaryWriter
    {
        public BinarySerializer(Stream s)
            : base(s, Encoding.Default)
        {
        }

        /// <summary>
        /// A null string gets only the null tag; otherwise the string tag is followed by
        /// BinaryWriter's length-prefixed text.
        /// </summary>
        public override void Write(string str)
        {
            if (str == null)
                Write(ObjectType.nullType);
            else
            {
                Write(ObjectType.stringType);
                base.Write(str);
            }
        }

        public override void Write(byte[] b)
        {
            // The count is written through Write(int), so null becomes -1 and an empty array
            // becomes 0 with no bytes after it; unlike strings, no ObjectType tag is added here.
            if (b == null)
                Write(-1);
            else
            {
                int length = b.Length;
                Write(length);
                if (length > 0)
                    base.Write(b);
            }
        }

        public override void Write(char[] c)
        {
            if (c == null)
                Write(-1);
            else
            {
                int length = c.Length;
                Write(length);
                if (length > 0)
                    base.Write(c);
            }
        }

        /// <summary>
        /// Only the tick count is stored, as a long.
        /// </summary>
        public void Write(DateTime dt)
        {
            Write(dt.Ticks);
        }

        /// <summary>
        /// For example, a list holding 5 and 7 gives the int 2, then the Int32 tag and 5, then the
        /// Int32 tag and 7.
        /// </summary>
        public void Write<T>(ICollection<T> c)
        {
            if (c == null)
                Write(-1);
            else
            {
                Write(c.Count);
                foreach (T t in c)
                    WriteObject(t);
            }
        }

        /// <summary>
        /// Each entry is written key first, then value, both tagged by WriteObject, in the
        /// dictionary's enumeration order.
        /// </summary>
        public void Write<T, U>(IDictionary<T, U> d)
        {
            if (d == null)
                Write(-1);
            else
            {
                Write(d.Count);
                foreach (KeyValuePair<T, U> pair in d)
                {
                    WriteObject(pair.Key);
                    WriteObject(pair.Value);
                }
            }
        }

        public void WriteObject(object obj)
        {
            if (obj == null)
            {
                Write(ObjectType.nullType);
                return;
            }
            // The case is chosen by the short runtime type name, so an int boxed as object lands
            // in "Int32" and its value follows the Int32 tag.
            switch (obj.GetType().Name)
            {
                case "Boolean":
                    Write(ObjectType.boolType);
                    Write((bool) obj);
                    return;

                case "Byte":
                    Write(ObjectType.byteType);
                    Write((byte) obj);
                    return;

                case "UInt16":
                    Write(ObjectType.uint16Type);
                    Write((ushort) obj);
                    return;

                case "UInt32":
                    Write(ObjectType.uint32Type);
                    Write((uint) obj);
                    return;

                case "UInt64":
                    Write(ObjectType.uint64Type);
                    Write((ulong) obj);
                    return;

                case "SByte":
                    Write(ObjectType.sbyteType);
                    Write((sbyte) obj);
                    return;

                case "Int16":
                    Write(ObjectType.int16Type);
                    Write((short) obj);
                    return;

                case "Int32":
                    Write(ObjectType.int32Type);
                    Write((int) obj);
                    return;

                case "Int64":
                    Write(ObjectType.int64Type);
                    Write((long) obj);
                    return;

                case "Char":
                    Write(ObjectType.charType);
                    Write((char) obj);
                    return;

                case "String":
                    Write(ObjectType.stringType);
                    // Calls BinaryWriter directly because the overridden Write(string) would add a
                    // second string tag.
                    base.Write((string) obj);
                    return;

                case "Single":
                    Write(ObjectType.singleType);
                    Write((float) obj);
                    return;

                case "Double":
                    Write(ObjectType.doubleType);
                    Write((double) obj);
                    return;

                case "DateTime":
                    Write(ObjectType.dateTimeType);
                    Write((DateTime) obj);
                    return;

                case "Byte[]":
                    Write(ObjectType.byteArrayType);
                    // Through BinaryWriter, so the override with its length prefix is called and
                    // not Write<T>(ICollection<T>).
                    ((BinaryWriter) this).Write((byte[]) obj);
                    return;

                case "Char[]":
                    Write(ObjectType.charArrayType);
                    ((BinaryWriter) this).Write((char[]) obj);
                    return;

                // An object of any other type that doesn't implement IBinaryObject writes nothing,
                // not even a tag.
                default:
                    if (obj is IBinaryObject)
                    {
                        Write(ObjectType.iBinaryObject);
                        // The assembly-qualified name goes through the overridden Write(string),
                        // so it carries its own string tag before the object's own data.
                        Write(obj.GetType().AssemblyQualifiedName);
                        (obj as IBinaryObject).SerializeObjectData(this);
                    }
                    break;
            }
        }   
    }
}
