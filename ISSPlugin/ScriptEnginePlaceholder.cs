using System;
using System.Collections.Generic;

namespace ISSPlugin
{
    /// <summary>
    /// Types shared between the script engine and the editors that show macros as text.
    /// </summary>
    public static class ScriptEnginePlaceholder
    {
        /// <summary>
        /// A macro written as one readable line. ColorIndex holds the character positions where
        /// the words of the line begin and end, so an editor can colour each word on its own.
        /// </summary>
        public struct UserStringStruct
        {
            public string UserString;
            public List<int> ColorIndex;
        }
    }
}
