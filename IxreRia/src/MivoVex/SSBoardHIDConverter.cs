using System;

namespace IxreRia.MivoVex
{
    /// <summary>
    /// Key code translation between a keyboard base and the cover fitted on it. The cover's ROM
    /// holds one byte per key code of the base: the cover's key code at that place, or 0 where the
    /// cover has no key. For example, a ROM whose byte 4 is 0x1D makes base key 4 the cover's key
    /// 0x1D, and cover key 0x1D base key 4.
    /// </summary>
    public class SSBoardHIDConverter
    {
        private const int TableSize = 256;

        private readonly byte[] boardToCover = new byte[TableSize];
        private readonly byte[] coverToBoard = new byte[TableSize];

        private SSBoardHIDConverter()
        {
        }

        /// <summary>
        /// Splits the cover ROM into the two lookup tables. Bytes past the first 256 are not key
        /// codes and are ignored. When two base keys give the same cover key, the lower base key
        /// is kept for the way back.
        /// </summary>
        public static SSBoardHIDConverter Split(byte[] rom)
        {
            SSBoardHIDConverter converter = new SSBoardHIDConverter();
            int length = Math.Min(rom.Length, TableSize);

            for (int board = 0; board < length; board++)
            {
                byte cover = rom[board];
                if (cover == 0)
                    continue;

                converter.boardToCover[board] = cover;
                if (converter.coverToBoard[cover] == 0)
                    converter.coverToBoard[cover] = (byte)board;
            }

            return converter;
        }

        /// <summary>
        /// Returns the cover's key code for a base key code, or 0 when the cover has no key there.
        /// </summary>
        public uint TranslateSSBoardToCover(byte usageID)
        {
            return boardToCover[usageID];
        }

        /// <summary>
        /// Returns the base key code under a cover key code, or 0 when the cover has no such key.
        /// </summary>
        public uint TranslateCoverToSSboardM(byte usageID)
        {
            return coverToBoard[usageID];
        }
    }
}
