using System;
using System.Collections.Generic;
using System.Threading;
using NAudio.Wave;
using SpeechRecognitonLib;

namespace VoicePlugin.VoicePatterWrapper
{
    /// <summary>
    /// Records the default microphone with NAudio's WaveIn and queues what it hears in frames of
    /// WaveMatch.DefaultBytesPerFrame bytes until the dispatch worker reads them. WaveIn calls
    /// back through the window of the thread that starts it, so StartStream runs on a UI thread.
    /// </summary>
    public class SoundCaptureBuffer
    {
        private static readonly WaveFormat format = new WaveFormat(44100, 16, 1);

        /// <summary>
        /// 44.1 kHz mono 16-bit: a frame of 8192 bytes is 4096 samples, a power of two for the
        /// FFT, and the bins WaveMatch keeps span the speech band.
        /// </summary>
        public static WaveFormat Format
        {
            get { return format; }
        }

        private readonly Queue<byte[]> frames = new Queue<byte[]>();
        private readonly byte[] frame = new byte[WaveMatch.DefaultBytesPerFrame];
        private int frameFilled;
        private WaveIn waveIn;
        private volatile bool done;
        private long bytesReceived;

        public bool Working
        {
            get { return waveIn != null; }
        }

        public long BytesReceived
        {
            get { return Interlocked.Read(ref bytesReceived); }
        }

        public void StartStream()
        {
            waveIn = new WaveIn();
            waveIn.WaveFormat = format;
            waveIn.DataAvailable += waveIn_DataAvailable;
            waveIn.StartRecording();
        }

        public void StopStream()
        {
            if (waveIn != null)
            {
                waveIn.DataAvailable -= waveIn_DataAvailable;
                waveIn.StopRecording();
                waveIn.Dispose();
                waveIn = null;
            }
        }

        /// <summary>
        /// Wakes a waiting Read, which then returns null.
        /// </summary>
        public void SetDone()
        {
            lock (frames)
            {
                done = true;
                Monitor.PulseAll(frames);
            }
        }

        private void waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            Interlocked.Add(ref bytesReceived, e.BytesRecorded);
            lock (frames)
            {
                int offset = 0;
                while (offset < e.BytesRecorded)
                {
                    int count = Math.Min(frame.Length - frameFilled, e.BytesRecorded - offset);
                    Array.Copy(e.Buffer, offset, frame, frameFilled, count);
                    frameFilled += count;
                    offset += count;
                    if (frameFilled == frame.Length)
                    {
                        frames.Enqueue((byte[])frame.Clone());
                        frameFilled = 0;
                    }
                }
                Monitor.PulseAll(frames);
            }
        }

        /// <summary>
        /// Waits for the next full frame; returns null once SetDone was called.
        /// </summary>
        public byte[] Read()
        {
            lock (frames)
            {
                while (frames.Count == 0 && !done)
                {
                    Monitor.Wait(frames);
                }
                if (done)
                {
                    return null;
                }
                return frames.Dequeue();
            }
        }
    }
}
