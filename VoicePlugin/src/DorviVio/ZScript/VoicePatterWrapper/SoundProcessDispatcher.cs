/*
 * Shares one sound capture among all registered callbacks by counting them. Registering or
 * unregistering recounts the handlers under a lock, starting capture when at least one is attached
 * and stopping it when none are left. Starting is deferred through the calling thread's WPF
 * dispatcher, which creates a SoundCaptureBuffer and a SoundEventDispatchWorker whose buffers fan
 * out to every callback. All locking uses the object returned by Format, so the locks exclude each
 * other only while that remains the same instance.
 */
using NAudio.Utils;
using NAudio.Wave;
using System;
using System.Windows.Threading;
using VoicePlugin.VoicePatterWrapper;

namespace DorviVio.ZScript.VoicePatterWrapper
{
    public static class SoundProcessDispatcher
    {
        /// <summary>
        /// Set to false as soon as a start is requested and to true on stop. While no buffer
        /// exists, false means a start is pending, and CaptureFromWorking and the deferred start
        /// both read it that way.
        /// </summary>
        private static volatile bool done;
        public static WaveFormat Format { get { return SoundCaptureBuffer.Format; } }

        static SoundProcessDispatcher()
        {
            done = true;
        }

        #region Start/Stop Stream

        private static void StartStream()
        {
            // Set before the deferred start runs, so a second registration in the meantime sees
            // CaptureFromWorking as true and does not queue another start.
            done = false;


            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                lock (Format)
                {
                    // A stop that arrived before this ran leaves done true and so cancels the
                    // start. A buffer that is already working is kept.
                    if (done || (captureFrom != null && captureFrom.Working))
                        return;

                    captureFrom = new SoundCaptureBuffer();
                    captureFrom.StartStream();

                    worker = new SoundEventDispatchWorker(captureFrom);
                    worker.OnReceiveData += worker_OnReceiveData;
                    worker.RunWorkerAsync();
                }
            }));
        }

        static SoundCaptureBuffer captureFrom;
        static SoundEventDispatchWorker worker;
        static bool logWav = false;

        static void worker_OnReceiveData(object sender, ReceiveDataEventArgs e)
        {
            // Buffers from any worker other than the current one are dropped, for example a
            // previous worker still finishing after a restart replaced it.
            if (sender != worker)
                return;

            if (onReceiveData != null)
            {
                onReceiveData(sender, e);
            }
        }

        public static long BytesReceived
        {
            get 
            {
                // Reports 0 while no capture buffer exists.
                if (captureFrom == null)
                    return 0;

                return captureFrom.BytesReceived; 
            }
        }

        private static void StopStream()
        {
            // With no buffer yet, only done is set, which cancels a start still waiting in the
            // dispatcher queue.
            if (captureFrom == null)
            {
                done = true;
                return;
            }
            captureFrom.SetDone();
            captureFrom.StopStream();
            done = true;
            worker.SetDone();
            worker.CancelAsync();

            captureFrom = null;
        }

        static void worker_Disposed(object sender, EventArgs e)
        {
            worker.Disposed -= worker_Disposed;
            
            worker = null;
        }
        #endregion
        
        #region Event
        static EventHandler<ReceiveDataEventArgs> onReceiveData;
        static Action BufferSizeChanged;

        private static event EventHandler<ReceiveDataEventArgs> OnReceiveData
        {
            add { onReceiveData += value; }
            remove { onReceiveData -= value; }
        }

        public static void RegisterCallback(EventHandler<ReceiveDataEventArgs> callback)
        {
            // The callback is added first and the count is taken afterwards, both under the lock.
            lock (Format)
            {
                onReceiveData += callback;
                StartStopRecording(0);
            }
        }

        /// <summary>
        /// Both callers pass 0 for futureItems. For example, with two handlers attached, removing
        /// one leaves a count of 1 and capture keeps running; removing the second gives 0 and
        /// StopStream runs. The lock is entered again from the register methods, which Monitor
        /// allows.
        /// </summary>
        private static void StartStopRecording(int futureItems)
        {
            lock (Format)
            {
                int numCallbacks = CountCallbacks();
                int totalNewCallbacks = numCallbacks + futureItems;
                if (totalNewCallbacks > 0)
                {
                    if (!CaptureFromWorking())
                    {
                        StartStream();
                    }
                }
                else
                {
                    if (CaptureFromWorking())
                    {
                        StopStream();
                    }
                }
            }
        }

        private static bool CaptureFromWorking()
        {
            if (captureFrom == null)
                return !done;

            return captureFrom.Working;
        }

        /// <summary>
        /// Counts the entries of the invocation list, so a handler added twice counts as two.
        /// </summary>
        private static int CountCallbacks()
        {
            var ret = 0;
            if (onReceiveData != null)
            {
                foreach (Delegate item in onReceiveData.GetInvocationList())
                {
                    ret++;
                }
            }
            return ret;
        }

        public static void UnRegisterCallback(EventHandler<ReceiveDataEventArgs> callback)
        {
            // The callback is removed first, so the count reflects only the handlers still
            // attached; with none left the stream stops.
            lock (Format)
            {
                onReceiveData -= callback;
                StartStopRecording(0);
            }
        } 
        #endregion
    }
}
