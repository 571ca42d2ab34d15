/*
 * Watches mouse input from the device and turns gestures drawn with the drawing button into action
 * IDs. Initialize creates the recorder, hooks device mouse events only when the mapping is
 * non-empty, and applies accuracy and lighting settings to each device handle. Pressing the
 * drawing button starts recording, moves add points, and releasing it finishes; any other button
 * cancels. When a recording finishes, it is compared against every mapped gesture, and the closest
 * one within the accuracy threshold fires its action. Each press and release also raises a
 * statistics event, and Dispose unhooks and releases the event provider.
 */
namespace ZMouseGestureData
{
    using System.Collections.Generic;
    using System.Drawing;
    using Gma.UserActivityMonitor;
    using MousePlugin;
    using PluginAbstract;
    using ISSPlugin;
    using MousePlugin.Gma.UserActivityMonitor;

    public class MouseGestureDetector : DetectorAbstract, ISSDetector
    {
        /// <summary>
        /// Hardware ID attached to every statistics event this detector raises.
        /// </summary>
        public const string MouseHardwareID = "MouseHardwareID";

        /// <summary>
        /// ZMouseButton equality compares both Hid and Page, so only button 1 on the standard page
        /// starts or finishes a drawing.
        /// </summary>
        private readonly ZMouseButton DrawingButton = ZMouseButton.DefaultGestureButton;
        private GlobalEventProvider globalEventProvider1;

        private Dictionary<ZMouseGesture, int> mapping;
        private GestureRecorder recorder;
        private readonly SSPlugin plugin;
        private readonly DriverWrapper wrapper;

        /// <summary>
        /// Largest distance still accepted as a match, 0.3 unless settings override it; the test
        /// uses &lt;=, so a distance of exactly 0.3 matches.
        /// </summary>
        private float recognitionInaccuracy = 0.3f;

        public MouseGestureDetector(SSPlugin plugin)
        {
            this.plugin = plugin;
            this.wrapper = plugin.GetDriverWrapper();
        }
        
        public void Initialize(Dictionary<ZMouseGesture, int> mapping)
        {
            recorder = new GestureRecorder();
            recorder.OnDrawingFinish += recorder_OnDrawingFinish;

            // With an empty mapping no mouse hooks are installed and nothing is recorded; Dispose
            // tolerates the resulting null provider.
            if (mapping.Count > 0)
            {
                // The provider gets its own DriverWrapper built from the engine driver instance
                // and device ID, not the wrapper field taken from the plugin.
                DriverWrapper deviceWrapper = new DriverWrapper(plugin.ZEngineDriverInstance, plugin.DeviceID);
                globalEventProvider1 = new GlobalEventProvider(deviceWrapper);
                globalEventProvider1.MouseDown += globalEventProvider1_MouseDown;
                globalEventProvider1.MouseUp += globalEventProvider1_MouseUp;
                globalEventProvider1.MouseMove += globalEventProvider1_MouseMove;
            }

            // Settings come from the base class; if they are not MousePluginSettings, the default
            // accuracy and the device lighting stay as they are.
            MousePluginSettings settings = this.settings as MousePluginSettings;
            if (settings != null)
            {
                recognitionInaccuracy = (float)settings.Accuracy;
                if (wrapper != null)
                {
                    var devices = wrapper.EnumerateHandles();
                    foreach (var device in devices)
                    {
                        wrapper.SetWOWBackColor(device, settings.R, settings.G, settings.B);
                        wrapper.SetWOWLightIntensity(device, settings.Intencity);
                        wrapper.SetWOWLightPulsation(device, settings.Pulse);
                    }
                }
            }
            this.mapping = mapping;
        }

        /// <summary>
        /// Example with threshold 0.3: distances 0.25 and then 0.1 both pass, and the second
        /// replaces the first because it is smaller. On an exact tie the earlier key in dictionary
        /// order is kept, because the comparison is strict.
        /// </summary>
        void recorder_OnDrawingFinish(object sender, System.EventArgs e)
        {
            ZMouseGesture bestGesture = null;
            float bestDist = float.MaxValue;
            foreach (var gesture in mapping.Keys)
            {
                
                float dist = GestureRecognitionUtils.CompareGestures(recorder.RecordedGesture, gesture);
                GestureRecognitionUtils.CreateGesture(gesture.RawPoints, "a");

                if (dist <= recognitionInaccuracy && bestDist > dist)
                {
                    bestGesture = gesture;
                    bestDist = dist;
                }
            }
            // The action fires only when some gesture matched and an action callback is
            // registered.
            if (bestGesture != null && onActionCallback != null)
                FireActionEvent(mapping[bestGesture], bestGesture);
        }

        /// <summary>
        /// While the editor is watching, a move with no drawing in progress is ignored; if a
        /// drawing is in progress, it is cancelled and the point is still passed to AddLocations.
        /// </summary>
        void globalEventProvider1_MouseMove(object sender, ZMouseMoveEventArgs e)
        {
            if (wrapper.EditorIsWatching)
            {
                if (recorder.IsDrawing)
                    recorder.CancelDrawing();
                else
                    return;
            }
            recorder.AddLocations(new PointF(e.X, e.Y));
        }

        void globalEventProvider1_MouseUp(object sender, ZMouseButtonEventArgs e)
        {
            if (e.Button == DrawingButton)
                recorder.FinishDrawing();
            else
                recorder.CancelDrawing();

            // The label is the button text plus the translated " Up"; the final flag is false here
            // and true in the MouseDown handler.
            FireStatisticsEvent(new StatisticsEvent(e.Button + new Localization.LString("{63335ca3-815b-41b3-8451-7cfe74df9644}", " Up").Translated, -1, MouseHardwareID, -1, -1, false));
        }

        void globalEventProvider1_MouseDown(object sender, ZMouseButtonEventArgs e)
        {
            if (e.Button == DrawingButton)
                recorder.StartDrawing();
            else
                recorder.CancelDrawing();

            FireStatisticsEvent(new StatisticsEvent(e.Button + new Localization.LString("{baa42355-323b-4a18-9d14-6a2df84d5fc4}", " Down").Translated, -1, MouseHardwareID, -1, -1, true));
        }

        /// <summary>
        /// Reads and writes the recorder's gesture, so it is valid only after Initialize has
        /// created the recorder.
        /// </summary>
        public ZMouseGesture RecognisedGesture
        {
            get { return recorder.RecordedGesture; }
            set { recorder.RecordedGesture = value; }
        }

        /// <summary>
        /// Clearing the field after disposal makes a second Dispose call skip the unhooking.
        /// </summary>
        public override void Dispose()
        {
            if (globalEventProvider1 != null)
            {
                globalEventProvider1.MouseDown -= globalEventProvider1_MouseDown;
                globalEventProvider1.MouseUp -= globalEventProvider1_MouseUp;
                globalEventProvider1.MouseMove -= globalEventProvider1_MouseMove;
                globalEventProvider1.Dispose();
            }
            globalEventProvider1 = null;
        }

        /// <summary>
        /// Untyped entry point from the base class; keys are converted to ZMouseGesture before the
        /// typed Initialize runs.
        /// </summary>
        protected override void Initialize(Dictionary<object, int> triggers2ActionIDs)
        {
            Initialize(Convert(triggers2ActionIDs));
        }

        /// <summary>
        /// Each key is cast, so a key of another type throws InvalidCastException, and Add throws
        /// if two keys compare equal as ZMouseGesture.
        /// </summary>
        private Dictionary<ZMouseGesture, int> Convert(Dictionary<object, int> triggers2ActionIDs)
        {
            Dictionary<ZMouseGesture, int> result = new Dictionary<ZMouseGesture, int>();
            foreach (var item in triggers2ActionIDs)
            {
                result.Add((ZMouseGesture)item.Key, item.Value);
            }
            return result;
        }
    }
}
