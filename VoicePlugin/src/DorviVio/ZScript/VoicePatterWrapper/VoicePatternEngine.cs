using System;
using System.Collections.Generic;
using DorviVio.ZScript.ScriptEnginePlaceholder;
using SpeechRecognitonLib;

namespace DorviVio.ZScript.VoicePatterWrapper
{
    /// <summary>
    /// Listens through the shared capture stream from the moment it is made until Stop, and
    /// compares the last frames heard with every take of every command. The best match of a
    /// command is held for FramesToConfirm frames; if no closer match comes in that time and its
    /// accuracy is above the threshold, the command is detected.
    /// </summary>
    public class VoicePatternEngine
    {
        public class PatternEvent : EventArgs
        {
            private readonly ZVoicePatternCommand detectedCommand;

            public ZVoicePatternCommand DetectedCommand
            {
                get { return detectedCommand; }
            }

            public PatternEvent(ZVoicePatternCommand detectedCommand)
            {
                this.detectedCommand = detectedCommand;
            }
        }

        public class PatternDebugEvent : EventArgs
        {
            private readonly ZVoicePatternCommand command;
            private readonly double accuracyPercent;

            public ZVoicePatternCommand Command
            {
                get { return command; }
            }

            public double AccuracyPercent
            {
                get { return accuracyPercent; }
            }

            public PatternDebugEvent(ZVoicePatternCommand command, double accuracyPercent)
            {
                this.command = command;
                this.accuracyPercent = accuracyPercent;
            }
        }

        /// <summary>
        /// Frames a best match is held before it is taken as detected.
        /// </summary>
        private const int FramesToConfirm = 2;

        public event EventHandler<PatternEvent> OnPatternDetect;

        /// <summary>
        /// Raised for every command on every frame, with the accuracy of its closest take.
        /// </summary>
        public event EventHandler<PatternDebugEvent> OnPatternSimilarityCheckDebug;

        /// <summary>
        /// Raised when a command gets a new best match.
        /// </summary>
        public event EventHandler<PatternDebugEvent> OnPatternHyphothesis;

        private readonly object sync = new object();
        private readonly List<ZVoicePatternCommand> commands;
        private readonly double threashold;
        private readonly Dictionary<ZVoicePatternCommand, double> bestInaccuracy = new Dictionary<ZVoicePatternCommand, double>();
        private readonly Dictionary<ZVoicePatternCommand, int> bestFrame = new Dictionary<ZVoicePatternCommand, int>();
        private readonly List<double[]> heard = new List<double[]>();
        private int currentFrame;
        private ZVoicePatternCommand ignoredCommand;
        private List<short[]> recording;
        private SoundCaptureWrapperNAudio capture;

        public VoicePatternEngine(List<ZVoicePatternCommand> commands, double threashold)
        {
            this.commands = commands;
            this.threashold = threashold;
            ResetMatches();

            capture = new SoundCaptureWrapperNAudio();
            capture.OnReceiveData += capture_OnReceiveData;
            capture.StartRecording();
        }

        public long BytesReceived
        {
            get { return capture == null ? 0 : capture.BytesReceived; }
        }

        public bool IsWorking()
        {
            return capture != null;
        }

        public void Stop()
        {
            if (capture != null)
            {
                capture.OnReceiveData -= capture_OnReceiveData;
                capture.Stop();
                capture = null;
            }
        }

        /// <summary>
        /// Keeps what is heard from now on, until FinishRecording.
        /// </summary>
        public void StartRecording()
        {
            lock (sync)
            {
                recording = new List<short[]>();
            }
        }

        public List<short[]> FinishRecording()
        {
            lock (sync)
            {
                List<short[]> result = recording ?? new List<short[]>();
                recording = null;
                return result;
            }
        }

        /// <summary>
        /// The command is not matched until another one is set (null matches all again).
        /// </summary>
        public void SetIgnorePattern(ZVoicePatternCommand command)
        {
            lock (sync)
            {
                ignoredCommand = command;
            }
        }

        private void capture_OnReceiveData(object sender, ReceiveDataEventArgs e)
        {
            List<ZVoicePatternCommand> detected = new List<ZVoicePatternCommand>();
            lock (sync)
            {
                if (recording != null)
                {
                    recording.Add(e.ToShort());
                }
                // The capture buffer hands on whole frames.
                ProcessFrame(WaveMatch.ConvertWave(e.ToByteArr()), detected);
            }
            foreach (ZVoicePatternCommand command in detected)
            {
                if (OnPatternDetect != null)
                {
                    OnPatternDetect(this, new PatternEvent(command));
                }
            }
        }

        private void ProcessFrame(double[] samples, List<ZVoicePatternCommand> detected)
        {
            currentFrame++;
            double[] reduced = WaveMatch.FullProcessFrame(samples);
            if (WaveMatch.ContainsData(new List<double[]> { reduced }))
            {
                heard.Add(reduced);
                if (heard.Count > WaveMatch.maxPatternLenght)
                {
                    heard.RemoveAt(0);
                }
            }
            else
            {
                // Silence (or a frame with no level at all) ends whatever was being heard.
                heard.Clear();
            }

            foreach (ZVoicePatternCommand command in commands)
            {
                if (command == ignoredCommand)
                {
                    continue;
                }
                double inaccuracy = FindMinimumInaccuracy(command);
                if (OnPatternSimilarityCheckDebug != null)
                {
                    OnPatternSimilarityCheckDebug(this, new PatternDebugEvent(command, WaveMatch.InaccuracyToAccuracyPercent(inaccuracy)));
                }

                // A best match older than the confirmation time was already checked; a new one
                // starts from this frame.
                if (inaccuracy < bestInaccuracy[command] || currentFrame > bestFrame[command] + FramesToConfirm)
                {
                    bestInaccuracy[command] = inaccuracy;
                    bestFrame[command] = currentFrame;
                    if (OnPatternHyphothesis != null)
                    {
                        OnPatternHyphothesis(this, new PatternDebugEvent(command, WaveMatch.InaccuracyToAccuracyPercent(inaccuracy)));
                    }
                }

                if (WaveMatch.IsDetected(currentFrame, bestFrame[command], FramesToConfirm, bestInaccuracy[command], threashold))
                {
                    detected.Add(command);
                }
            }

            if (detected.Count > 0)
            {
                // The detected sound is not matched a second time.
                heard.Clear();
                ResetMatches();
            }
        }

        /// <summary>
        /// The closest of all the command's takes (each frame offset of each take) to the last
        /// frames heard; 1 when nothing was heard for long enough to compare.
        /// </summary>
        private double FindMinimumInaccuracy(ZVoicePatternCommand command)
        {
            double minInaccuracy = 1;
            foreach (ZVoicePatternCommand.ZPattern pattern in command.Patterns)
            {
                foreach (ZVoicePatternCommand.ZPattern.ZReducedPattern reduced in pattern.ReducedPatterns)
                {
                    int length = reduced.Item.Count;
                    if (length == 0 || length > heard.Count)
                    {
                        continue;
                    }
                    double inaccuracy = WaveMatch.CompareData(reduced.Item, heard.GetRange(heard.Count - length, length));
                    if (inaccuracy < minInaccuracy)
                    {
                        minInaccuracy = inaccuracy;
                    }
                }
            }
            return minInaccuracy;
        }

        private void ResetMatches()
        {
            foreach (ZVoicePatternCommand command in commands)
            {
                bestInaccuracy[command] = 1;
                bestFrame[command] = currentFrame;
            }
        }
    }
}
