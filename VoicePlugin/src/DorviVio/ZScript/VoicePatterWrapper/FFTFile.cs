/*
 * Bundles one analysed sound file: its name, folder, number, a list of sample arrays and their
 * reduced patterns, plus a voice pattern that can be set later. Everything except the pattern is
 * fixed at construction. Helpers build a short folder-and-name label and byte forms of the sample
 * arrays.
 */
using System.Collections.Generic;
using System.IO;
using Utilities;

namespace DorviVio.ZScript.VoicePatterWrapper
{
    public class FFTFile
    {
        private ScriptEnginePlaceholder.ZVoicePatternCommand pattern;

        public ScriptEnginePlaceholder.ZVoicePatternCommand Pattern
        {
            get { return pattern; }
        }

        public void SetVoicePattern(ScriptEnginePlaceholder.ZVoicePatternCommand pattern)
        {
            this.pattern = pattern;
        }

        private readonly string name;

        public string Name
        {
            get { return name; }
        }
        private readonly List<double[]> contents;

        public List<double[]> Contents
        {
            get { return contents; }
        }
        /// <summary>
        /// Returns the last folder segment with its leading backslash. Trailing backslashes are
        /// trimmed first, so "C:\a\b\" becomes "C:\a\b" and the result is "\b". A folder with no
        /// backslash comes back whole, and a null folder throws.
        /// </summary>
        public string GetSimpleFolder()
        {
            var expr = folder.TrimEnd("\\".ToCharArray());
            int i = expr.LastIndexOf("\\");
            var output = i < 0 ? expr : expr.Substring(i);
            return output;
        }
        private readonly int nr;

        public int Nr
        {
            get { return nr; }
        }
        private readonly List<ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern.ZReducedPattern> reducedContents;

        public List<ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern.ZReducedPattern> ReducedContents
        {
            get { return reducedContents; }
        }
        private readonly string folder;

        public string Folder
        {
            get { return folder; }
        }

        /// <summary>
        /// Stores the lists as given, without copying, so later changes by the caller show through
        /// Contents and ReducedContents.
        /// </summary>
        public FFTFile(string name,
            List<double[]> contents,
            List<ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern.ZReducedPattern> reducedContents, 
            string folder, 
            int nr)
        {
            this.name = name;
            this.contents = contents;
            this.reducedContents = reducedContents;
            this.folder = folder;
            this.nr = nr;
        }

        /// <summary>
        /// Joins GetSimpleFolder and the file name without extension as "segment-&gt;name", then
        /// trims backslashes at both ends. Folder "C:\a\b\" and name "x.wav" give "\b-&gt;x", which
        /// is trimmed to "b-&gt;x".
        /// </summary>
        public string GetShortFolderFile()
        {
            var nameOnly = Path.GetFileNameWithoutExtension(Name);
            var shortNam = string.Format("{0}->{1}", GetSimpleFolder(), nameOnly);
            return shortNam.Trim("\\".ToCharArray());
        }


        /// <summary>
        /// Converts each sample array with WaveMatch.DoubleToByte in order, giving one byte array
        /// per entry of Contents.
        /// </summary>
        public List<byte[]> ToBytes()
        {
            var ret = new List<byte[]>();
            foreach (var item in contents)
            {
                ret.Add(SpeechRecognitonLib.WaveMatch.DoubleToByte(item));
            }
            return ret;
        }
    }
}
