using System;

namespace IxreRia.MivoVex
{
    /// <summary>
    /// Single-bit masks of the LED bit fields that layer changes send to the keyboards.
    /// </summary>
    public static class BITS
    {
        public const uint BIT2 = 1u << 2;
        public const uint BIT3 = 1u << 3;
        public const uint BIT4 = 1u << 4;
        public const uint BIT5 = 1u << 5;
        public const uint BIT6 = 1u << 6;
        public const uint BIT7 = 1u << 7;
    }
}
