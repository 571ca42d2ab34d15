/*
 * Edits the pattern list of a ZVoicePatternCommand, showing each pattern in patternList as a
 * WaveBarSpectrumDisplay with one bar per recorded buffer. Load copies the command's list, and the
 * add, delete and selection handlers keep currentPattern, spectrumDisplay and receivedData in
 * step. Save returns a new command over a copy of the list. Recording collects capture buffers on
 * the UI thread. Stopping hands them to a background thread that wraps them as WAV, reduces them
 * with WaveMatch and stores a new pattern at the selected position. currentWork decides which
 * buttons are enabled and blocks saving while recording, playing or processing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Localization;
using NAudio.Wave;
using PluginAbstract;
using SpeechRecognitonLib;
using ISSPlugin;
using Utilities;
using DorviVio.CommunicationsManager.Say2PlayWrapper;
using DorviVio.ZScript.SepparateTriggerEditors;
using DorviVio.ZScript.VoicePatterWrapper;
using D3HeadsetPlugin.D3;

namespace DorviVio.ZScript
{
    /// <summary>
    /// Interaction logic for VoicePatternCommandEditorControl.xaml
    /// </summary>
    public partial class VoicePatternCommandEditorControl : UserControl, ISSEditor, System.IDisposable
    {
        /// <summary>
        /// Raised by the OK and Cancel buttons with the matching DialogResult; it carries no
        /// pattern data.
        /// </summary>
        private EventHandler<SSDoneEventArgs> zDoneEditing;

        #region Data
        /// <summary>
        /// Shallow copy of the loaded command's list. The ZPattern objects are shared, but adding,
        /// removing or replacing entries here leaves the loaded list unchanged.
        /// </summary>
        private List<ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern> patterns;
        /// <summary>
        /// Either null or a key of spectrumDisplays; UpdateSelectedItem throws for any other value.
        /// </summary>
        private ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern currentPattern;

        /// <summary>
        /// Built in the same order as patterns and patternList.Items, so an index in the list box
        /// is also an index into patterns.
        /// </summary>
        private Dictionary<ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern, WaveBarSpectrumDisplay> spectrumDisplays = new Dictionary<ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern, WaveBarSpectrumDisplay>();
        /// <summary>
        /// Display of currentPattern, which receives the live bars while recording; null when
        /// nothing is selected.
        /// </summary>
        private WaveBarSpectrumDisplay spectrumDisplay;
        private EventHandler onStateChange;

        /// <summary>
        /// Follows IsVisible; only DetectionEventHandler reads it.
        /// </summary>
        private bool enabled;

        private readonly SoundRecordPlaybackWrapper recordPlaybackWrapper;
        private SoundCaptureWrapperNAudio soundCapture;
        /// <summary>
        /// Raw capture buffers of the current pattern. Recording appends to it on the UI thread,
        /// and LoadCurrentData replaces it with a copy of the pattern's WavData.
        /// </summary>
        private List<byte[]> receivedData = new List<byte[]>();
        #endregion

        public VoicePatternCommandEditorControl()
        {
            InitializeComponent();
            recordPlaybackWrapper = new SoundRecordPlaybackWrapper();
            soundCapture = new SoundCaptureWrapperNAudio();
            
            // No pattern is selected yet, so this leaves only the add button and the list enabled.
            UpdateButtons();
        }

        private void DetectionEventHandler(object sender, Say2PlayEngineWrapper.WordEvent word)
        {
            if (!enabled) return;
        }

        public event EventHandler<SSDoneEventArgs> ZDoneEditing
        {
            add { zDoneEditing += value; }
            remove { zDoneEditing -= value; }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (zDoneEditing != null)
                zDoneEditing(this, new SSDoneEventArgs(System.Windows.Forms.DialogResult.OK));
            return;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (zDoneEditing != null)
                zDoneEditing(this, new SSDoneEventArgs(System.Windows.Forms.DialogResult.Cancel));
            return;
        }

        private void FireStateChangeEvent()
        {
            if (onStateChange != null)
                onStateChange(this, EventArgs.Empty);
        }

        private bool IsCommandValid()
        {
            // Checks only that receivedData exists; IsValidSaveState adds the check that no work
            // is in progress.
            return receivedData != null;
        }

        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            FireStateChangeEvent();
        }

        #region ISSEditor Members

        public void Load(object trigger)
        {
            // The trigger must be a ZVoicePatternCommand, or the cast throws. The displays are
            // rebuilt before currentPattern is checked against them, because UpdateSelectedItem
            // throws for a pattern missing from the new dictionary.
            patterns =  Clone(((ScriptEnginePlaceholder.ZVoicePatternCommand)trigger).Patterns);
            RepopulateSpectrumDisplayList();

            // If current pattern is no longer valid, set curent to empty
            if (currentPattern != null && !spectrumDisplays.ContainsKey(currentPattern))
                currentPattern = null;

            UpdateSelectedItem();
            LoadCurrentData();
            // Resets the work state, which re-enables the buttons and allows saving again.
            currentWork = Work.None;
            UpdateButtons();

            
        }

        private List<ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern> Clone(List<ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern> list)
        {
            return new List<ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern>(list);
        }

        private void RepopulateSpectrumDisplayList()
        {
            // Selection events are suppressed while Items is cleared and refilled; otherwise
            // clearing would run patternList_SelectionChanged and drop currentPattern.
            ignoreSelectionChanged = true;
            patternList.Items.Clear();
            spectrumDisplays = new Dictionary<ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern, WaveBarSpectrumDisplay>();
            foreach (var pattern in patterns)
            {
                var display = new WaveBarSpectrumDisplay();
                FullUpdateSpectrumDisplay(display, pattern.WavData);
                patternList.Items.Add(display);
                // Creates one fresh display per pattern, in list order. The same pattern appearing
                // twice in patterns makes Dictionary.Add throw.
                spectrumDisplays.Add(pattern, display);
            }

            UpdateSpectrumSizes();
            ignoreSelectionChanged = false;
            
        }

        private void LoadCurrentData()
        {
            if (currentPattern != null)
                receivedData = Clone(currentPattern.WavData);
            else
                receivedData = new List<byte[]>();
        }

        /// <summary>
        /// Rebuilds the bars, one per buffer, each as high as that buffer's largest absolute
        /// sample, then redraws once.
        /// </summary>
        private void FullUpdateSpectrumDisplay(WaveBarSpectrumDisplay spectrumDisplay, List<byte[]> receivedData)
        {
            if (spectrumDisplay == null)
                return;
            spectrumDisplay.ClearBars();
            foreach (var item in receivedData)
            {
                var dataPoint = ReceiveDataEventArgs.ToDouble(item);
                var dataPointMax = FindMaximum(dataPoint);
                spectrumDisplay.AddBar(dataPointMax);
            }

            spectrumDisplay.Repopulate();

        }

        private List<byte[]> Clone(List<byte[]> what)
        {
            return new List<byte[]>(what);
        }

        List<byte[]> Split(byte[] p)
        {
            var outList = new List<byte[]>();
            for (int i = 0; i <= p.Length; i += 8192)
            {
                var len = Math.Min(p.Length - i, 8192);
                var arr = new byte[8192];
                Array.Copy(p, i, arr, 0, len);
                outList.Add(arr);
            }
            return outList;
        }

        /// <summary>
        /// Saves a new command over a copy of the list, so later edits in this control leave its
        /// list unchanged.
        /// </summary>
        public Object Save()
        {
            return new ScriptEnginePlaceholder.ZVoicePatternCommand(Clone(patterns));
        }

        private List<double[]> Clone(List<double[]> reducedData)
        {
            return new List<double[]>(reducedData);
        }

        /// <summary>
        /// Concatenates the buffers in order and rewinds, so reading starts at the first byte. The
        /// loop enumerates a copy of the list, so a change to the list meanwhile does not
        /// invalidate it.
        /// </summary>
        private static MemoryStream MakeStream(List<byte[]> receivedData)
        {
            var outStream = new MemoryStream();
            foreach (var item in new List<byte[]>(receivedData))
            {
                outStream.Write(item, 0, item.Length);
            }
            outStream.Seek(0, SeekOrigin.Begin);
            return outStream;
        }

        public event EventHandler OnStateChange
        {
            add { onStateChange += value; }
            remove { onStateChange -= value; }
        }

        public bool IsValidSaveState()
        {
            // Saving is refused while recording, playing or processing, so an unfinished take
            // cannot be saved.
            if (currentWork != Work.None) return false;
            
            return IsCommandValid();
        }

        #endregion

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Skipped in the designer; otherwise enabled mirrors the new IsVisible value.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;
            if ((bool)e.NewValue)
                enabled = true;
            else
                enabled = false;
        }

        /// <summary>
        /// The record button is enabled only with a pattern selected, so spectrumDisplay is set
        /// here. The handler is attached before StartRecording so the first buffers are not missed.
        /// Resetting receivedData afterwards still comes first, because incoming buffers are queued
        /// to this UI thread and cannot run until this handler returns.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            currentWork = Work.Recording;
            UpdateButtons();
            soundCapture.OnReceiveData += soundCapture_OnReceiveData;
            soundCapture.StartRecording();
            receivedData = new List<byte[]>();
            spectrumDisplay.ClearBars();
            FireStateChangeEvent();
        }

        void soundCapture_OnReceiveData(object sender, ReceiveDataEventArgs e)
        {
            // May be called off the UI thread, so each buffer is queued to the UI dispatcher.
            // There it adds one bar and is appended to receivedData, so only the UI thread touches
            // that list while recording.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    Action(e.ToDouble());

                    var outBuff = e.ToByteArr();

                    receivedData.Add(outBuff);
                    // Keeps only the latest buffers, up to the longest pattern, so long recordings
                    // keep their tail and drop the start.
                    if (receivedData.Count > WaveMatch.maxPatternLenght)
                        receivedData.RemoveAt(0);
                }));
        }

        void UpdateButtons()
        {
            // Can be called from any thread, because the work is queued to the UI dispatcher. With
            // no pattern selected, only add and the list are enabled. Otherwise, idle enables
            // record, add and delete, plus playback when data exists. Each busy state enables at
            // most its own stop button and locks the list, so the selection cannot change
            // underneath it.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    // A Processing label left from earlier is hidden first; the Processing case
                    // shows it again.
                    if (spectrumDisplay != null)
                        spectrumDisplay.HideLabel();
                    if (currentPattern == null)
                    {
                        startRecordBtn.IsEnabled = false; 
                        startPlaybackBtn.IsEnabled = false;
                        stopPlaybackBtn.IsEnabled = false;
                        stopRecordBtn.IsEnabled = false;
                        adddBtn.IsEnabled = true;
                        delBtn.IsEnabled = false;
                        patternList.IsEnabled = true;
                    }
                    else
                    {
                        switch (currentWork)
                        {
                            case Work.None:
                                startRecordBtn.IsEnabled = true;
                                startPlaybackBtn.IsEnabled = receivedData.Count > 0;
                                stopPlaybackBtn.IsEnabled = false;
                                stopRecordBtn.IsEnabled = false;
                                adddBtn.IsEnabled = true;
                                delBtn.IsEnabled = true;
                                patternList.IsEnabled = true;
                                break;
                            case Work.Recording:
                                startRecordBtn.IsEnabled = false;
                                startPlaybackBtn.IsEnabled = false;
                                stopPlaybackBtn.IsEnabled = false;
                                stopRecordBtn.IsEnabled = true;
                                adddBtn.IsEnabled = false;
                                delBtn.IsEnabled = false;
                                patternList.IsEnabled = false;
                                break;
                            case Work.Playing:
                                startRecordBtn.IsEnabled = false;
                                startPlaybackBtn.IsEnabled = false;
                                stopPlaybackBtn.IsEnabled = true;
                                stopRecordBtn.IsEnabled = false;
                                adddBtn.IsEnabled = false;
                                delBtn.IsEnabled = false;
                                patternList.IsEnabled = false;
                                break;
                            case Work.Processing:
                                startRecordBtn.IsEnabled = false;
                                startPlaybackBtn.IsEnabled = false;
                                stopPlaybackBtn.IsEnabled = false;
                                stopRecordBtn.IsEnabled = false;
                                adddBtn.IsEnabled = false;
                                delBtn.IsEnabled = false;
                                patternList.IsEnabled = false;
                                spectrumDisplay.ShowLabel(new LString("{0ff787dc-eb98-46e7-8ca3-925327b83853}", "Processing").Translated);
                                break;
                            default:
                                break;
                        }
                    }
                }));
        }

        /// <summary>
        /// Adds one bar for a live buffer. Errors are logged instead of thrown, because this runs
        /// inside a dispatcher callback during capture.
        /// </summary>
        void Action(double[] data)
        {
            try
            {
                if (spectrumDisplay == null)
                    return;
                var maxData = FindMaximum(data);
                spectrumDisplay.AddBar(maxData);
                spectrumDisplay.Repopulate();
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the largest magnitude: for [3, -7, 5], max ends as -7 and 7 is returned. An
        /// empty array gives 0.
        /// </summary>
        private double FindMaximum(double[] p)
        {
            var max = (double)0;
            foreach (var item in p)
            {
                var dbl = (double)item;
                if (Math.Abs(dbl) > Math.Abs(max))
                    max = dbl;
            }
            return Math.Abs(max);
        }

        /// <summary>
        /// Shows Processing, then does the rest on a background thread, leaving the UI thread free
        /// while WaveMatch runs. IsBackground keeps that thread from holding the process open.
        /// </summary>
        private void stopRecordButton_Click_1(object sender, RoutedEventArgs e)
        {
            currentWork = Work.Processing;
            UpdateButtons();
            new Thread(new ThreadStart(() =>
            {
                // After unsubscribing, no new buffers are queued, so the copy below cannot miss
                // any later ones.
                soundCapture.OnReceiveData -= soundCapture_OnReceiveData;
                soundCapture.Stop();
                // Copies on the UI thread at Background priority, after capture callbacks already
                // queued at Normal priority have run.
                var recorded = (List<byte[]>)Dispatcher.Invoke(DispatcherPriority.Background,
                    new Func<List<byte[]>>(() => Clone(receivedData)));
                // Adds a WAV header in the shared capture format so WaveMatch can read the copy as
                // a WAV stream.
                var record = MakeRecordedData(recorded);

                var reducedData = new List<ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern.ZReducedPattern>();
                // If processing throws, the error is logged and the pattern is still stored, with
                // an empty reduced list.
                try
                {
                    record.Seek(0, SeekOrigin.Begin);
                    reducedData = WaveMatch.LoadAndProcess(record);
                }
                catch (Exception ex)
                {
                    LogWriter.LogSystem(ex.ToString());
                }
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        // The list stays locked during Recording and Processing, so the selection
                        // is the one recording started from, and its index is also its index in
                        // patterns.
                        int selectedItemIndex = GetSelectedItemIndex();

                        // The old ZPattern is replaced by a new object holding its own copy of the
                        // recorded list.
                        patterns[selectedItemIndex] = new ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern(Clone(recorded), reducedData);
                        currentPattern = patterns[selectedItemIndex];
                        LoadCurrentData();
                        currentWork = Work.None;
                        UpdateButtons();
                        FireStateChangeEvent();
                    }));
            })) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Joins the buffers, prefixes a WAV header for SoundProcessDispatcher.Format through
        /// WaveMatch.AddWaveHeader, and returns a new stream positioned at the start.
        /// </summary>
        private static MemoryStream MakeRecordedData(List<byte[]> receivedData)
        {
            var record = new MemoryStream();
            byte[] outStreamArr = AddWavHeader(MakeStream(receivedData).ToArray());

            record.Write(outStreamArr, 0, outStreamArr.Length);
            record.Seek(0, SeekOrigin.Begin);
            return record;
        }

        private static byte[] AddWavHeader(byte[] outStream)
        {
            return WaveMatch.AddWaveHeader(outStream, SoundProcessDispatcher.Format);
        }

        /// <summary>
        /// Unregisters this control's capture from the shared dispatcher, which lets capture stop
        /// when no other consumer remains, and clears the live bars. Setting soundCapture to null
        /// makes repeated calls do nothing.
        /// </summary>
        void DisposeCaptureWrapper()
        {
            if (soundCapture != null)
            {
                soundCapture.Stop();
                if (spectrumDisplay != null)
                    spectrumDisplay.ClearBars();
                soundCapture = null;

            }
        }

        public void Dispose()
        {
            DisposeCaptureWrapper();
        }

        /// <summary>
        /// Plays the current take as WAV. The completion callback returns to the idle state, and
        /// since UpdateButtons queues its work to the UI thread, the callback's thread does not
        /// matter.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            currentWork = Work.Playing;
            UpdateButtons();
            var playbackStream = MakeRecordedData(receivedData);
            recordPlaybackWrapper.Playback(
                playbackStream,
                (ob, ev) =>
                {
                    currentWork = Work.None;
                    UpdateButtons();
                });
        }

        /// <summary>
        /// Only asks the wrapper to stop; currentWork is reset solely by the completion callback
        /// passed in Button_Click_2.
        /// </summary>
        private void stopPlaybackBtn_Click(object sender, RoutedEventArgs e)
        {
            recordPlaybackWrapper.StopPlayback();
        }

        /// <summary>
        /// Appends a new empty pattern, makes it current and rebuilds every display, so the new
        /// pattern has a display before UpdateSelectedItem looks it up.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            currentPattern = new ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern();
            patterns.Add(currentPattern);
            RepopulateSpectrumDisplayList();
            UpdateSelectedItem();
            FireStateChangeEvent();
        }

        /// <summary>
        /// Looks up the display of currentPattern, throwing if there is none. It then queues the
        /// list selection at ApplicationIdle priority, after work already queued at higher
        /// priorities such as UpdateButtons calls. The queued step suppresses the selection
        /// handler, selects the display by reference or clears the selection when there is none,
        /// and reloads receivedData.
        /// </summary>
        private void UpdateSelectedItem()
        {
            if (currentPattern != null)
            {
                if (spectrumDisplays.ContainsKey(currentPattern))
                    spectrumDisplay = spectrumDisplays[currentPattern];
                else
                    throw new Exception("Invalid item selected");
            }
            else
                spectrumDisplay = null;

            
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ignoreSelectionChanged = true;
                patternList.SelectedIndex = FindItem(patternList.Items, spectrumDisplay);
                LoadCurrentData();
                UpdateButtons();
                ignoreSelectionChanged = false;
            }), DispatcherPriority.ApplicationIdle);

        }

        /// <summary>
        /// Compares by reference, so the match is the exact display object; returns -1 when it is
        /// absent or item is null.
        /// </summary>
        int FindItem(ItemCollection itemCollection, object item)
        {

            for (int i = 0; i < itemCollection.Count; i ++)
            {
                if (itemCollection[i] == item)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Gives -1 when nothing is selected.
        /// </summary>
        public int GetSelectedItemIndex()
        {
            return FindItem(patternList.Items, patternList.SelectedItem);
        }

        /// <summary>
        /// Set around programmatic changes to patternList, so patternList_SelectionChanged ignores
        /// them and currentPattern is not overwritten.
        /// </summary>
        private volatile bool ignoreSelectionChanged;

        /// <summary>
        /// A user selection maps the chosen display back to its pattern by index, relying on
        /// patternList.Items and patterns having the same order. Clearing the selection clears both
        /// fields, and receivedData is then reloaded.
        /// </summary>
        private void patternList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ignoreSelectionChanged)
                return;

            if (patternList.SelectedItem != null)
            {
                spectrumDisplay = (WaveBarSpectrumDisplay)patternList.SelectedItem;
                int selectedItemIndex = GetSelectedItemIndex();
                currentPattern = patterns[selectedItemIndex];
            }
            else
            {
                currentPattern = null;
                spectrumDisplay = null;
            }

            LoadCurrentData();
            UpdateButtons();
            
        }

        /// <summary>
        /// The delete button is enabled only with a pattern selected. currentPattern is cleared
        /// before the rebuild, so UpdateSelectedItem has nothing to look up and leaves no
        /// selection.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            patterns.Remove(currentPattern);
            currentPattern = null;
            LoadCurrentData();
            UpdateButtons();
            RepopulateSpectrumDisplayList();
            UpdateSelectedItem();
            FireStateChangeEvent();
        }

        /// <summary>
        /// Drives the button table in UpdateButtons; any state other than None blocks
        /// IsValidSaveState.
        /// </summary>
        enum Work { None, Playing, Recording, Processing }
        private Work currentWork;

        private void patternList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSpectrumSizes();
        }

        /// <summary>
        /// Fits each display to the list's inner width minus 2, and 20 more for the scrollbar:
        /// ActualWidth 300 with 1-pixel borders gives 300 - 2 - 2 - 20 = 276. A list 2 pixels wide
        /// or less sets every width to 0.
        /// </summary>
        private void UpdateSpectrumSizes()
        {
            foreach (var item in spectrumDisplays.Values)
            {
                if (patternList.ActualWidth > 2)
                {
                    var width = patternList.ActualWidth - (patternList.BorderThickness.Left + patternList.BorderThickness.Right) - 2;
                    width -= 20; //scrollbar borders
                    item.Width = width;
                }
                else
                {
                    item.Width = 0;
                }
            }
        }
    }
}
