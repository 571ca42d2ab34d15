/*
 * Carries one raw capture buffer and converts it to 16-bit samples or to doubles. Bytes are read
 * two at a time as Int16 values. The doubles are those samples widened without scaling, so they
 * stay within -32768 to 32767.
 */
using System;
using System.Collections.Generic;

namespace DorviVio.ZScript.VoicePatterWrapper
{
    public class ReceiveDataEventArgs : EventArgs
    {
        private readonly byte[] read;

        public byte[] Read
        {
            get { return read; }
        }

        public ReceiveDataEventArgs(byte[] read)
        {
            this.read = read;
        }

        public double[] ToDouble()
        {
            return ToDouble(read);
        }

        public static double[] ToDouble(byte[] what)
        {
            
            var converted = ToShort(what);
            var outputArr = new double[converted.Length];
            for (var i = 0; i < converted.Length; i++)
                outputArr[i] = converted[i];
            return outputArr;
        }

        public byte[] ToByteArr()
        {
            // Returns the held array itself, not a copy.
            return read;
        }

        public short[] ToShort()
        {
            return ToShort(read);
        }

        public static short[] ToShort(byte[] what) 
        {
            return Convert(what);
        }

        

        /// <summary>
        /// Reads one short at each even offset in the platform's byte order, so 4 bytes give 2
        /// samples. The length must be even, because ToInt16 throws when only one byte remains.
        /// </summary>
        public static short[] Convert(byte[] p)
        {
            var outList = new List<short>();
            for (int i = 0; i < p.Length; i += 2)
            {
                outList.Add(BitConverter.ToInt16(p, i));
            }
            return outList.ToArray();
        }
    }
}
