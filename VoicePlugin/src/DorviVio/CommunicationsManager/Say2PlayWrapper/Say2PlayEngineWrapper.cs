/*
 * Wraps an S2PControl speech recognizer as a singleton that reports single recognized words. The
 * constructor only builds a fixed vocabulary. InitializeEngine creates the control, hooks its
 * speech event, initializes it, asks it for the phonetics of each vocabulary word, and installs
 * the combined phrase list. Recognized text is cut at the first '|' and raised to subscribers as a
 * WordEvent. SetConfidence, Pause, Resume and Dispose act on the control that InitializeEngine
 * created.
 */
using System;
using System.Collections.Generic;
using Utilities;
using DorviVio.Language;

namespace DorviVio.CommunicationsManager.Say2PlayWrapper
{
    public class Say2PlayEngineWrapper : IDisposable
    {
        public class WordEvent : EventArgs
        {
            private readonly string _word;

            public string Word
            {
                get { return _word; }
            }

            public WordEvent(string word)
            {
                _word = word;
            }
        }
        /// <summary>
        /// A private backing event with explicit add/remove accessors lets outside code subscribe
        /// and unsubscribe, while only this class can raise it.
        /// </summary>
        private event EventHandler<WordEvent> eventHandler;
        public event EventHandler<WordEvent> EventHandler
        {
            add { eventHandler += value; }
            remove { eventHandler -= value; }
        }


        S2PControl s2p = null;

        /// <summary>
        /// This is the recognizer's whole vocabulary. InitializeEngine turns it into the phrase
        /// list, so only these words can be reported.
        /// </summary>
        readonly List<string> words;

        private List<string> MakeWordList()
        {
            return new List<string>(
                new[]
                {
                    "background", 
                    "birch", 
                    "blue", 
                    "bowls", 
                    "canoe", 
                    "chicken", 
                    "dark", 
                    "days", 
                    "depth", 
                    "dish", 
                    "easy", 
                    "glue", 
                    "leg", 
                    "often", 
                    "planks", 
                    "rare", 
                    "rice", 
                    "round", 
                    "served", 
                    "sheet", 
                    "slid", 
                    "smooth", 
                    "tell", 
                    "well"
                });
        }

        public Say2PlayEngineWrapper()
        {
            words = MakeWordList();
        }

        public void InitializeEngine()
        {
            // Each call creates a new control without shutting down a previous one, so this is
            // meant to run once per engine lifetime.
            s2p = new S2PControl();

            s2p.SpeechToText += s2p_SpeechToText;

            s2p.Initialize();

            // GeneratePhonetics queries s2p, so it has to come after the control is created and
            // initialized.
            List<string> phonetics = GeneratePhonetics(words);

            string phrases = Combine(words, phonetics);

            s2p.SetPhraseList(phrases);
        }

        void s2p_SpeechToText(object sender, S2PControl.S2PEventArgs e)
        {
            engine_SpeechToText(e.Text);
        }

        void engine_SpeechToText(string szValue)
        {
            // Empty recognition text raises no event.
            if (szValue != "")
            {
                // Only the text before the first '|' is passed on. For example, "blue|x" raises
                // "blue", and text with no '|' is passed on whole.
                string[] chvToFind = szValue.Split("|".ToCharArray());
                if (eventHandler != null)
                {
                    eventHandler(this, new WordEvent(chvToFind[0]));
                }
            }
        }

        private List<string> GeneratePhonetics(List<string> words)
        {
            List<string> res = new List<string>();
            foreach (var word in words)
            {
                res.Add(s2p.GetPhonetics(word));
            }

            return res;
        }

        /// <summary>
        /// Joins each word with its phonetic as "word:word;phonetic", separated by '|'. For
        /// example, words "blue" and "rice" with phonetics "P1;" and "P2" give
        /// "blue:blue;P1|rice:rice;P2".
        /// </summary>
        private string Combine(List<string> words, List<string> phonetics)
        {
            var res = "";

            for (int i = 0; i < words.Count; i++)
            {
                string word = words[i];
                // The phonetics list is built from the same word list in order, so index i always
                // lines up with words[i].
                string phonetic = phonetics[i];

                // TrimEnd removes every trailing ';', so "P1;;" becomes "P1" and no extra
                // separator enters the entry.
                phonetic = phonetic.TrimEnd(";".ToCharArray());

                if (res != "")
                {
                    res += "|";
                }
                res += string.Format("{0}:{0};{1}", word, phonetic);
            }

            return res;
        }

        public void Dispose()
        {
            if (s2p != null)
            {
                s2p.Shutdown();
                // Clearing the field turns a second Dispose, and any later Pause or Resume, into a
                // no-op.
                s2p = null;
            }
        }

        internal void Resume()
        {
            if (s2p != null)
            {
                s2p.PSPEnabled = true;
            }
        }

        internal void Pause()
        {
            if (s2p != null)
            {
                s2p.PSPEnabled = false;
            }
        }

        /// <summary>
        /// Created when the type is first used. GetInstance always returns this one object, even
        /// though the public constructor allows others.
        /// </summary>
        static private readonly Say2PlayEngineWrapper instance = new Say2PlayEngineWrapper();

        internal static Say2PlayEngineWrapper GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Unlike Pause and Resume, this has no null check, so InitializeEngine must have run
        /// first.
        /// </summary>
        internal void SetConfidence(int p)
        {
            s2p.SetConfidence(p);
        }
    }
}
