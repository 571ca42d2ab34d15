using System;
using System.Collections.Generic;
using System.IO;
using DorviVio.CommunicationsManager.ExtendedTrigger;
using DorviVio.Language;
using DorviVio.ZScript.ScriptEnginePlaceholder;
using ISSPlugin;
using NAudio.Utils;
using NAudio.Wave;
using SpeechRecognitonLib;
using SSEWebClnt;
using SSEWebCommon;
using VoicePlugin;
using VoicePlugin.Voice;
using Xunit;

namespace RenmeRia.Tests
{
    /// <summary>
    /// Sounds made here for the voice pattern tests, in the capture format (44.1 kHz mono
    /// 16-bit): sweeps and tones with a little noise, between stretches of quiet noise.
    /// </summary>
    static class TestSounds
    {
        public const int Rate = 44100;

        /// <summary>
        /// A sweep from fromHz to toHz (with its second harmonic) lasting seconds, after lead
        /// seconds of quiet noise and followed by a quarter second of it.
        /// </summary>
        public static short[] Sweep(double fromHz, double toHz, double seconds, double lead, double level, int seed)
        {
            var random = new Random(seed);
            int leadSamples = (int)(lead * Rate), soundSamples = (int)(seconds * Rate), tail = Rate / 4;
            var samples = new short[leadSamples + soundSamples + tail];
            double phase = 0;
            for (int i = 0; i < samples.Length; i++)
            {
                double value = (random.NextDouble() - 0.5) * 300;
                int t = i - leadSamples;
                if (t >= 0 && t < soundSamples)
                {
                    double hz = fromHz + (toHz - fromHz) * t / soundSamples;
                    phase += 2 * Math.PI * hz / Rate;
                    double envelope = Math.Min(1, Math.Min(t, soundSamples - t) / (0.02 * Rate));
                    value += level * envelope * (Math.Sin(phase) + 0.4 * Math.Sin(2 * phase));
                    value += (random.NextDouble() - 0.5) * level * 0.06;
                }
                samples[i] = (short)Math.Max(-32768, Math.Min(32767, value));
            }
            return samples;
        }

        /// <summary>Two steady tones with a little noise, after lead seconds of quiet noise.</summary>
        public static short[] Chord(double hz1, double hz2, double seconds, double lead, double level, int seed)
        {
            var random = new Random(seed);
            int leadSamples = (int)(lead * Rate), soundSamples = (int)(seconds * Rate), tail = Rate / 4;
            var samples = new short[leadSamples + soundSamples + tail];
            for (int i = 0; i < samples.Length; i++)
            {
                double value = (random.NextDouble() - 0.5) * 300;
                int t = i - leadSamples;
                if (t >= 0 && t < soundSamples)
                {
                    value += level * (Math.Sin(2 * Math.PI * hz1 * t / Rate) + Math.Sin(2 * Math.PI * hz2 * t / Rate)) / 2;
                    value += (random.NextDouble() - 0.5) * level * 0.06;
                }
                samples[i] = (short)Math.Max(-32768, Math.Min(32767, value));
            }
            return samples;
        }

        public static byte[] Bytes(short[] samples)
        {
            var bytes = new byte[samples.Length * 2];
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>A WAV file of the samples, written with NAudio's WaveFileWriter.</summary>
        public static MemoryStream Wav(short[] samples)
        {
            var stream = new MemoryStream();
            using (var writer = new WaveFileWriter(new IgnoreDisposeStream(stream), new WaveFormat(Rate, 16, 1)))
            {
                writer.WriteSamples(samples, 0, samples.Length);
            }
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>The samples as the capture delivers them: buffers of one frame each.</summary>
        public static List<byte[]> Buffers(short[] samples)
        {
            var bytes = Bytes(samples);
            var buffers = new List<byte[]>();
            for (int i = 0; i + WaveMatch.DefaultBytesPerFrame <= bytes.Length; i += WaveMatch.DefaultBytesPerFrame)
            {
                var buffer = new byte[WaveMatch.DefaultBytesPerFrame];
                Array.Copy(bytes, i, buffer, 0, buffer.Length);
                buffers.Add(buffer);
            }
            return buffers;
        }

        /// <summary>A recorded take as the pattern editor stores it.</summary>
        public static ZVoicePatternCommand.ZPattern Pattern(short[] samples)
        {
            return new ZVoicePatternCommand.ZPattern(Buffers(samples), WaveMatch.LoadAndProcess(Wav(samples)));
        }
    }

    /// <summary>
    /// Voice pattern matching: the recorded take reduced by WaveMatch (as the pattern editor
    /// does) against what is heard, frame by frame.
    /// </summary>
    public class VoicePatternTests
    {
        static readonly short[] Take1 = TestSounds.Sweep(400, 1600, 1.0, 0.2, 9000, 1);
        static readonly short[] Take2 = TestSounds.Sweep(400, 1600, 1.0, 0.27, 7000, 2);
        static readonly short[] Falling = TestSounds.Sweep(1600, 400, 1.0, 0.2, 9000, 3);
        static readonly short[] Chord = TestSounds.Chord(700, 2100, 1.0, 0.2, 9000, 4);

        /// <summary>
        /// The closest any offset of the take comes to any stretch of what was heard.
        /// </summary>
        static double BestInaccuracy(short[] recorded, short[] heardSamples)
        {
            var heard = new List<double[]>();
            foreach (var buffer in TestSounds.Buffers(heardSamples))
            {
                heard.Add(WaveMatch.FullProcessFrame(WaveMatch.ConvertWave(buffer)));
            }
            double best = 1;
            foreach (var reduced in WaveMatch.LoadAndProcess(TestSounds.Wav(recorded)))
            {
                int length = reduced.Item.Count;
                for (int end = length; end <= heard.Count; end++)
                {
                    best = Math.Min(best, WaveMatch.CompareData(reduced.Item, heard.GetRange(end - length, length)));
                }
            }
            return best;
        }

        [Theory]
        [InlineData("falling")]
        [InlineData("chord")]
        public void PatternMatchesAnotherTakeOfTheSameSoundBetterThanADifferentSound(string other)
        {
            double same = BestInaccuracy(Take1, Take2);
            double different = BestInaccuracy(Take1, other == "falling" ? Falling : Chord);

            Assert.True(same < different, string.Format("same {0}, different {1}", same, different));
            double threshold = new VoicePluginSettings().VoicePatternRecognitionThreashold;
            Assert.True(WaveMatch.InaccuracyToAccuracyPercent(same) > threshold, "same " + same);
            Assert.True(WaveMatch.InaccuracyToAccuracyPercent(different) <= threshold, "different " + different);
        }

        [Fact]
        public void RecordedTakeIsReducedAtEightFrameOffsetsToThirtyTwoBandsPerFrame()
        {
            var reduced = WaveMatch.LoadAndProcess(TestSounds.Wav(Take1));

            Assert.Equal(WaveMatch.DefaultBytesPerFrame / 1024, reduced.Count);
            int frames = Take1.Length * 2 / WaveMatch.DefaultBytesPerFrame;
            Assert.InRange(reduced[0].Item.Count, frames, frames + 1);
            foreach (var offset in reduced)
            {
                Assert.All(offset.Item, frame => Assert.Equal(WaveMatch.numberOfRegionsWith, frame.Length));
            }
        }

        [Fact]
        public void LoudnessDoesNotChangeTheReducedFrame()
        {
            var frame = WaveMatch.ConvertWave(TestSounds.Buffers(Take1)[8]);
            var quieter = Array.ConvertAll(frame, v => v / 4);

            Assert.Equal(0, WaveMatch.CompareData(new List<double[]> { WaveMatch.FullProcessFrame(frame) }, new List<double[]> { WaveMatch.FullProcessFrame(quieter) }), 6);
            Assert.DoesNotContain(WaveMatch.FullProcessFrame(new double[frame.Length]), double.IsNaN);
        }

        [Fact]
        public void DetectionFiresOnlyAtTheConfirmingFrameAndAboveTheAccuracy()
        {
            // Best match at frame 10, confirmed two frames later: 0.2 inaccuracy is 80 percent.
            Assert.False(WaveMatch.IsDetected(11, 10, 2, 0.2, 70));
            Assert.True(WaveMatch.IsDetected(12, 10, 2, 0.2, 70));
            Assert.False(WaveMatch.IsDetected(13, 10, 2, 0.2, 70));
            Assert.False(WaveMatch.IsDetected(12, 10, 2, 0.2, 80));
        }

        [Fact]
        public void RecordedBuffersGetAWavHeaderThatReadsBackTheSameSamples()
        {
            var pcm = TestSounds.Bytes(Take1);

            var wav = WaveMatch.AddWaveHeader(pcm, VoicePlugin.VoicePatterWrapper.SoundCaptureBuffer.Format);

            using (var reader = new WaveFileReader(new MemoryStream(wav)))
            {
                Assert.Equal(TestSounds.Rate, reader.WaveFormat.SampleRate);
                Assert.Equal(1, reader.WaveFormat.Channels);
                var back = new byte[pcm.Length];
                Assert.Equal(pcm.Length, reader.Read(back, 0, back.Length));
                Assert.Equal(pcm, back);
            }
        }
    }

    /// <summary>
    /// The web client against the stand-in voice account server (stubs/VoiceAccountServer),
    /// pointed at it by the SSEWebClnt.ConnectionUrl setting.
    /// </summary>
    public class VoiceAccountTests : LoopbackServerTest
    {
        /// <summary>The client calls the tests make, run in the AppDomain that holds the setting.</summary>
        public class Client : MarshalByRefObject
        {
            public Constants.RensposeCode GetUserInfo() { return SSEWebSrvConnector.GetUserInfo("player", "secret", new UserInfo()); }

            public Constants.RensposeCode RegisterUser() { return SSEWebSrvConnector.RegisterUser("player", "First", "Last", "player@example.com", "secret", new UserInfo()); }

            public Constants.RensposeCode RequestKey() { return SSEWebSrvConnector.RequestNuanceKey("player", "secret"); }

            public Constants.RensposeCode ActivateKey() { return SSEWebSrvConnector.ActivateNuanceKey("player", "secret", "ABCD-1234"); }

            public bool CheckKey() { return SSEWebSrvConnector.CheckNuanceApiKey("player", "secret", "ABCD-1234"); }
        }

        Client ClientPointedAtPort()
        {
            return ClientWithSetting<Client>("SSEWebClnt.ConnectionUrl", "http://127.0.0.1:" + port + "/Server/externalhandler.ashx");
        }

        [Fact]
        public void ServerRefusesTheLoginTheRegistrationAndTheKey()
        {
            StartServer("VoiceAccountServer.exe " + port);
            var client = ClientPointedAtPort();

            // InvalidLoginInfo, not InvalidRequest: the server read each body as a request.
            Assert.Equal(Constants.RensposeCode.InvalidLoginInfo, client.GetUserInfo());
            Assert.Equal(Constants.RensposeCode.InvalidLoginInfo, client.RegisterUser());
            Assert.Equal(Constants.RensposeCode.InvalidLoginInfo, client.RequestKey());
            Assert.Equal(Constants.RensposeCode.InvalidLoginInfo, client.ActivateKey());
            Assert.False(client.CheckKey());
        }

        [Fact]
        public void NoServerOnThePortIsAnUnexpectedError()
        {
            var client = ClientPointedAtPort();

            Assert.Equal(Constants.RensposeCode.UnexpectedError, client.GetUserInfo());
            Assert.False(client.CheckKey());
        }
    }

    /// <summary>
    /// The voice plug-in's detector as the host uses it: made by the plug-in (which starts the
    /// speech engine), initialised with the profile's triggers and settings; words are handed to
    /// the speech stand-in.
    /// </summary>
    public class VoiceCommandTests
    {
        readonly List<KeyValuePair<object, int>> fired = new List<KeyValuePair<object, int>>();

        ISSDetector Detector(Dictionary<object, int> triggers2ActionIDs, object settings)
        {
            var detector = new SSVoicePlugin().GetDetector();
            detector.Initialize(triggers2ActionIDs, null, (d, trigger, action) => fired.Add(new KeyValuePair<object, int>(trigger, action)), settings, false);
            return detector;
        }

        [Fact]
        public void HeardWordFiresTheActionMappedToItsCommandAndNoOther()
        {
            var blue = new ZVoiceCommand("blue", "");
            var dark = new ZVoiceCommand("dark", "");
            using (Detector(new Dictionary<object, int> { { blue, 7 }, { dark, 8 } }, new VoicePluginSettings(0, 70)))
            {
                S2PControl.Hear("blue", 90);
            }

            Assert.Equal(new[] { new KeyValuePair<object, int>(blue, 7) }, fired);
        }

        [Fact]
        public void WordsHeardBelowTheAccuracyOfTheSettingsFireNothing()
        {
            var blue = new ZVoiceCommand("blue", "");
            using (Detector(new Dictionary<object, int> { { blue, 1 } }, new VoicePluginSettings(0, 80)))
            {
                S2PControl.Hear("blue", 79);
                Assert.Empty(fired);
                S2PControl.Hear("blue", 80);
            }

            Assert.Single(fired);
        }

        [Fact]
        public void OnlyWordsOfTheEngineWordListCanBeHeard()
        {
            var hello = new ZVoiceCommand("hello", "");
            using (Detector(new Dictionary<object, int> { { hello, 1 } }, null))
            {
                S2PControl.Hear("hello", 100);
            }

            Assert.Empty(fired);
        }

        [Fact]
        public void DisposedDetectorFiresNothing()
        {
            var blue = new ZVoiceCommand("blue", "");
            Detector(new Dictionary<object, int> { { blue, 1 } }, null).Dispose();

            S2PControl.Hear("blue", 100);

            Assert.Empty(fired);
        }

        [Fact]
        public void TriggersAndSettingsSurviveTheHostsStorage()
        {
            var plugin = new SSVoicePlugin();
            var pattern = new ZVoicePatternCommand(new List<ZVoicePatternCommand.ZPattern> { TestSounds.Pattern(TestSounds.Sweep(400, 800, 0.3, 0.1, 9000, 6)) });

            var command = (ZVoiceCommand)plugin.Deserialize(plugin.Serialize(new ZVoiceCommand("leg", "")));
            var patternBack = (ZVoicePatternCommand)plugin.Deserialize(plugin.Serialize(pattern));
            var settings = (VoicePluginSettings)plugin.Deserialize(plugin.Serialize(new VoicePluginSettings(3, 55)));

            Assert.Equal("leg", command.Command);
            Assert.Equal(pattern.Patterns[0].WavData, patternBack.Patterns[0].WavData);
            Assert.Equal(pattern.Patterns[0].ReducedPatterns[3].Item, patternBack.Patterns[0].ReducedPatterns[3].Item);
            Assert.Equal(3u, settings.Delay);
            Assert.Equal(55u, settings.VoiceCommandRecognitionThreashold);
        }
    }
}
