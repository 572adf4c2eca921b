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

        public override void Write(string str)
        {
            if (str == null)
                Write((byte) 0);
            else
            {
                Write((byte) 0x0B);
                base.Write(str);
            }
        }

        public override void Write(byte[] b)
        {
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

        public void Write(DateTime dt)
        {
            Write(dt.Ticks);
        }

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
                Write((byte) 0);
                return;
            }
            switch (obj.GetType().Name)
            {
                case "Boolean":
                    Write((byte) 1);
                    Write((bool) obj);
                    return;

                case "Byte":
                    Write((byte) 2);
                    Write((byte) obj);
                    return;

                case "UInt16":
                    Write((byte) 3);
                    Write((ushort) obj);
                    return;

                case "UInt32":
                    Write((byte) 4);
                    Write((uint) obj);
                    return;

                case "UInt64":
                    Write((byte) 5);
                    Write((ulong) obj);
                    return;

                case "SByte":
                    Write((byte) 6);
                    Write((sbyte) obj);
                    return;

                case "Int16":
                    Write((byte) 7);
                    Write((short) obj);
                    return;

                case "Int32":
                    Write((byte) 8);
                    Write((int) obj);
                    return;

                case "Int64":
                    Write((byte) 9);
                    Write((long) obj);
                    return;

                case "Char":
                    Write((byte) 10);
                    Write((char) obj);
                    return;

                case "String":
                    Write((byte) 11);
                    base.Write((string) obj);
                    return;

                case "Single":
                    Write((byte) 12);
                    Write((float) obj);
                    return;

                case "Double":
                    Write((byte) 13);
                    Write((double) obj);
                    return;

                case "DateTime":
                    Write((byte) 15);
                    Write((DateTime) obj);
                    return;

                case "Byte[]":
                    Write((byte) 16);
                    // Through BinaryWriter, so the override with its length prefix is called and
                    // not Write<T>(ICollection<T>).
                    ((BinaryWriter) this).Write((byte[]) obj);
                    return;

                case "Char[]":
                    Write((byte) 17);
                    ((BinaryWriter) this).Write((char[]) obj);
                    return;

                default:
                    if (obj is IBinaryObject)
                    {
                        Write((byte) 18);
                        Write(obj.GetType().AssemblyQualifiedName);
                        (obj as IBinaryObject).SerializeObjectData(this);
                    }
                    break;
            }
        }   
    }
}
