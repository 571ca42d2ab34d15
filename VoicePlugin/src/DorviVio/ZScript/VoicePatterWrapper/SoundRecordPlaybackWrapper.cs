using System;
using System.IO;
using NAudio.Wave;

namespace DorviVio.ZScript.VoicePatterWrapper
{
    /// <summary>
    /// Plays a recorded take (a WAV stream) through NAudio's WaveOut, one at a time.
    /// </summary>
    public class SoundRecordPlaybackWrapper
    {
        private WaveOut waveOut;

        /// <summary>
        /// Stops what is playing, then plays the stream; onStopped is called when the playback
        /// ends or is stopped.
        /// </summary>
        public void Playback(Stream wavStream, EventHandler<StoppedEventArgs> onStopped)
        {
            StopPlayback();
            WaveFileReader reader = new WaveFileReader(wavStream);
            WaveOut output = new WaveOut();
            output.Init(reader);
            output.PlaybackStopped += (sender, e) =>
            {
                if (waveOut == output)
                {
                    waveOut = null;
                }
                output.Dispose();
                reader.Dispose();
            };
            output.PlaybackStopped += onStopped;
            waveOut = output;
            output.Play();
        }

        public void StopPlayback()
        {
            if (waveOut != null)
            {
                waveOut.Stop();
            }
        }
    }
}
