using System;
using System.ComponentModel;
using DorviVio.ZScript.VoicePatterWrapper;

namespace VoicePlugin.VoicePatterWrapper
{
    /// <summary>
    /// Reads the frames of a capture buffer on its own thread and raises each as OnReceiveData,
    /// with the worker as sender, until it is done or cancelled.
    /// </summary>
    public class SoundEventDispatchWorker : BackgroundWorker
    {
        private readonly SoundCaptureBuffer captureFrom;
        private volatile bool done;

        public event EventHandler<ReceiveDataEventArgs> OnReceiveData;

        public SoundEventDispatchWorker(SoundCaptureBuffer captureFrom)
        {
            this.captureFrom = captureFrom;
            WorkerSupportsCancellation = true;
        }

        public void SetDone()
        {
            done = true;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            while (!done && !CancellationPending)
            {
                byte[] data = captureFrom.Read();
                if (data == null)
                {
                    break;
                }
                EventHandler<ReceiveDataEventArgs> handler = OnReceiveData;
                if (handler != null)
                {
                    handler(this, new ReceiveDataEventArgs(data));
                }
            }
            e.Cancel = CancellationPending;
        }
    }
}
