using System;
using System.Collections;
using System.Windows.Forms;
using System.Text;

namespace PDAClient.Printing
{
    /// <summary>
    /// Collects bytes for printer command buffers. Every add path stores a byte, which GetBytes
    /// relies on when converting to byte[].
    /// </summary>
    public class ByteConverter
    {
        private ArrayList byteArray = new ArrayList(100);

        /// <summary>
        /// Retrieve the number of bytes that have been added to this ByteConverter
        /// </summary>
        /// <returns></returns>
        public int Length()
        {
            return byteArray.Count;
        }


        /// <summary>
        /// Convert the instance of this ByteConverter to a byte array
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes(bool bClear)
        {
            byte[] ba = (byte[])byteArray.ToArray(typeof(byte));

            if (bClear)
                Clear();

            return ba;

        }


        /// <summary>
        /// Add stuff (byte, byte[] (arrays), ByteConverter, or object (will .ToString() it)) to the byte array
        /// </summary>
        /// <param name="objects"></param>
        /// <returns></returns>
        public ByteConverter AddStuff(params object[] objects)
        {
            ByteConverter thisObj;
            int intVal;
            byte byteVal;
            char charVal;
            byte byte_charVal;
            string s;

            foreach (object o in objects)
            {
                if (o is byte)
                    byteArray.Add((byte)o);
                else if (o is byte[])
                    foreach (byte b in (byte[])o)
                        byteArray.Add(b);
                else if (o is ByteConverter)
                {
                    thisObj = (ByteConverter)o;
                    // The nested converter is copied without being cleared.
                    AddStuff(thisObj.GetBytes(false));
                }
                else if (o is string)
                    AddString((string)o);
                else if (o is int)
                {
                    intVal = (int)o;
                    // Only the low 8 bits are kept: 300 gives 44 and -1 gives 255.
                    byteVal = (byte)intVal;
                    byteArray.Add(byteVal);
                }
                else if (o is char)
                {
                    charVal = (char)o;
                    // A char keeps only its low byte, unlike a string, which goes in as UTF-8: 'é'
                    // adds one byte and "é" adds two.
                    byte_charVal = (byte)charVal;
                    byteArray.Add(byte_charVal);
                }
                else
                {
                    // Other types go in as text, so a long 5 adds the character "5", not a binary
                    // value. A null item throws here.
                    s = o.ToString();
                    AddString(s);
                }


            }

            return this;
        }

        /// <summary>
        /// Add a string to the byte array as UTF-8 bytes
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public ByteConverter AddString(string str)
        {
            byte[] b = System.Text.Encoding.UTF8.GetBytes(str);

            if (byteArray == null)
                byteArray = new ArrayList(str.Length * 10);

            foreach (byte b1 in b)
            {
                byteArray.Add(b1);
            }

            return this;
        }


        /// <summary>
        /// Clear our internal byte array
        /// </summary>
        /// <returns></returns>
        public ByteConverter Clear()
        {
            byteArray = new ArrayList(100);
            return this;
        }


    }
}
