using System;
using System.Collections.Generic;
using PluginAbstract;

namespace DorviVio.ZScript.ScriptEnginePlaceholder
{
    /// <summary>
    /// A voice pattern trigger: one or more recorded takes of a sound, each kept as the captured
    /// buffers and as the reduced spectra WaveMatch compares with what is heard.
    /// </summary>
    [Serializable]
    public class ZVoicePatternCommand : SSExtendedTrigger
    {
        private readonly List<ZPattern> patterns;

        public List<ZPattern> Patterns
        {
            get { return patterns; }
        }

        public ZVoicePatternCommand()
            : this(new List<ZPattern>())
        {
        }

        public ZVoicePatternCommand(List<ZPattern> patterns)
        {
            this.patterns = patterns;
        }

        /// <summary>
        /// One recorded take: the raw 16-bit capture buffers in arrival order, and the reduced
        /// patterns WaveMatch.LoadAndProcess made of them (one per frame offset).
        /// </summary>
        [Serializable]
        public class ZPattern
        {
            private readonly List<byte[]> wavData;
            private readonly List<ZReducedPattern> reducedPatterns;

            public List<byte[]> WavData
            {
                get { return wavData; }
            }

            public List<ZReducedPattern> ReducedPatterns
            {
                get { return reducedPatterns; }
            }

            public ZPattern()
                : this(new List<byte[]>(), new List<ZReducedPattern>())
            {
            }

            public ZPattern(List<byte[]> wavData, List<ZReducedPattern> reducedPatterns)
            {
                this.wavData = wavData;
                this.reducedPatterns = reducedPatterns;
            }

            /// <summary>
            /// A take as a list of frames, each frame a row of values.
            /// </summary>
            [Serializable]
            public class ZReducedPattern
            {
                private readonly List<double[]> item;

                public List<double[]> Item
                {
                    get { return item; }
                }

                public ZReducedPattern(List<double[]> item)
                {
                    this.item = item;
                }
            }
        }
    }
}
