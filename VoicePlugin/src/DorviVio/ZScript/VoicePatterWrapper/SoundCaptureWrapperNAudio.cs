/*
 * Gives one consumer its own subscription to the shared capture in SoundProcessDispatcher.
 * StartRecording registers a private router with the dispatcher, which starts capture once at
 * least one callback is registered. Stop and Dispose unregister the router, letting capture stop
 * when no callbacks remain. The router forwards each buffer to this instance's OnReceiveData
 * subscribers.
 */
using NAudio.Utils;
using NAudio.Wave;
using System;

namespace DorviVio.ZScript.VoicePatterWrapper
{
    public class SoundCaptureWrapperNAudio : IDisposable
    {
        public static WaveFormat Format
        {
            get { return SoundProcessDispatcher.Format; }
        }

        private EventHandler<ReceiveDataEventArgs> onReceiveData;

        #region Routing event
        private void processThread_OnReceiveData(object sender, ReceiveDataEventArgs e)
        {
            if (onReceiveData != null)
            {
                onReceiveData(sender, e);
            }
        }
        #endregion

        public long BytesReceived
        {
            get { return SoundProcessDispatcher.BytesReceived; }
        }

        public event EventHandler<ReceiveDataEventArgs> OnReceiveData
        {
            add { onReceiveData += value; }
            remove { onReceiveData -= value; }
        }

        /// <summary>
        /// Each call adds another copy of the router, so calling it twice delivers every buffer
        /// twice and needs two Stop calls to unregister fully.
        /// </summary>
        public void StartRecording()
        {
            SoundProcessDispatcher.RegisterCallback(processThread_OnReceiveData);
        }

        void StopRecording()
        {
            SoundProcessDispatcher.UnRegisterCallback(processThread_OnReceiveData);
        }

        public void Stop()
        {
            this.StopRecording();
        }

        #region IDisposable Members

        /// <summary>
        /// Releases this wrapper's share of the capture, as Stop does.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
        } 
        #endregion
    }
}
