using System;
using PluginAbstract;

namespace VoicePlugin
{
    /// <summary>
    /// Settings of the voice plug-in as the settings editor saves them (delay and accuracy); both
    /// detectors take the accuracy as their recognition threshold.
    /// </summary>
    [Serializable]
    public class VoicePluginSettings : PluginSettings
    {
        private readonly uint delay;
        private readonly uint recognition;

        public VoicePluginSettings()
            : this(0, 60)
        {
        }

        public VoicePluginSettings(uint delay, uint recognition)
        {
            this.delay = delay;
            this.recognition = recognition;
        }

        public uint Delay
        {
            get { return delay; }
        }

        /// <summary>
        /// Accuracy, 0 to 100.
        /// </summary>
        public uint Recognition
        {
            get { return recognition; }
        }

        /// <summary>
        /// Lowest confidence at which the speech engine reports a word.
        /// </summary>
        public uint VoiceCommandRecognitionThreashold
        {
            get { return recognition; }
        }

        /// <summary>
        /// Accuracy in percent that a heard sound must exceed to count as a voice pattern.
        /// </summary>
        public double VoicePatternRecognitionThreashold
        {
            get { return recognition; }
        }
    }
}
