/*
 * Wraps a key-value pair of two FFTFile objects and exposes it read-only through Pair1.
 */
using System.Collections.Generic;

namespace DorviVio.ZScript.VoicePatterWrapper
{
    public class Pair
    {
        private readonly KeyValuePair<FFTFile, FFTFile> _pair;

        public KeyValuePair<FFTFile, FFTFile> Pair1
        {
            get { return _pair; }
        }

        public Pair(KeyValuePair<FFTFile, FFTFile> pair)
        {
            _pair = pair;
        }
    }
}
