/*
 * Hosts a gesture drawing area where the user draws or views a mouse gesture and hands the result
 * back to the host. At construction the drawing area gets the plugin's driver wrapper and its
 * finish event is hooked. Finishing a drawing or editing the text box raises OnStateChange so the
 * host can re-query IsValidSaveState. Load shows an existing gesture; Save and the OK button both
 * rebuild a ZMouseGesture from whatever the drawing area currently holds. OK and Cancel report the
 * outcome through ZDoneEditing, and only when a handler is attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PluginAbstract;
using ZMouseGestureData;
using ISSPlugin;

namespace MousePlugin
{
    /// <summary>
    /// Interaction logic for MouseGestureEditorControl.xaml
    /// </summary>
    public partial class MouseGestureEditorControl : UserControl, ISSEditor
    {
        /// <summary>
        /// Name-validation predicate supplied by the host; InitializeNameChecker stores it in
        /// nameIsValidCallback.
        /// </summary>
        public delegate bool NameIsValidChecker(String name);

        private NameIsValidChecker nameIsValidCallback;

        private event EventHandler<SSDoneEventArgs> zDoneEditing;
        private ZMouseGesture recognisedGestureWithName;
        private ZMouseGesture gesture;
        private event EventHandler onStateChange;

        private static bool IsEditorFocused;

        public MouseGestureEditorControl(SSPlugin plugin)
        {
            InitializeComponent();
            // The drawing area receives the plugin's driver wrapper before its finish event is
            // subscribed.
            gestureDrawingArea1.Initialize(plugin.GetDriverWrapper());
            gestureDrawingArea1.ZDrawingFinish += gestureDrawingArea1_ZDrawingFinish;
        }


        public void InitializeNameChecker(NameIsValidChecker nameIsValidCallback)
        {
            this.nameIsValidCallback = nameIsValidCallback;
        }

        public event System.EventHandler<PluginAbstract.SSDoneEventArgs> ZDoneEditing
        {
            add
            {
                zDoneEditing += value;
            }
            remove
            {
                zDoneEditing -= value;
            }
        }

        /// <summary>
        /// The gesture is built before ZDoneEditing is raised, so a handler that reads
        /// RecognisedGestureWithName sees the current drawing; with no handler attached, nothing is
        /// built.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (zDoneEditing != null)
            {
                CreateMouseGestureWithName();
                zDoneEditing(this, new SSDoneEventArgs(System.Windows.Forms.DialogResult.OK));
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (zDoneEditing != null)
            {
                zDoneEditing(this, new SSDoneEventArgs(System.Windows.Forms.DialogResult.Cancel));
            }
        }

        public ZMouseGesture RecognisedGestureWithName { get { return recognisedGestureWithName; } }

        void gestureDrawingArea1_ZDrawingFinish(object sender, System.EventArgs e)
        {
            EnableOrDisableOkButton();
        }

        /// <summary>
        /// Does not touch the button itself: it raises OnStateChange, and the host decides the
        /// button state by calling IsValidSaveState.
        /// </summary>
        private void EnableOrDisableOkButton()
        {
            if (onStateChange != null)
                onStateChange(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies the drawing area's Movements, RawPoints and ImportantPoints into a new
        /// ZMouseGesture; an empty drawing area yields null, which Save then returns.
        /// </summary>
        private void CreateMouseGestureWithName()
        {

            if (gestureDrawingArea1.RecognisedGesture == null)
            {
                recognisedGestureWithName = null;
                return;
            }
            recognisedGestureWithName = new ZMouseGesture(gestureDrawingArea1.RecognisedGesture.Movements, gestureDrawingArea1.RecognisedGesture.RawPoints, gestureDrawingArea1.RecognisedGesture.ImportantPoints);
        }

        /// <summary>
        /// A recognised gesture with an empty Movements list counts as invalid, the same as no
        /// gesture at all.
        /// </summary>
        private bool IsGestureValid()
        {
            return gestureDrawingArea1.RecognisedGesture != null && gestureDrawingArea1.RecognisedGesture.Movements.Count > 0;
        }
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableOrDisableOkButton();
        }

        public void ShowGesture(ZMouseGesture gesture)
        {
            gestureDrawingArea1.RecognisedGesture = gesture;
        }
        /// <summary>
        /// The trigger is kept in the gesture field and shown in the drawing area; Save does not
        /// return this field but rebuilds from the drawing area.
        /// </summary>
        public void Load(ZMouseGesture trigger)
        {
            gesture = trigger;
            ShowGesture(gesture);
        }

        public ZMouseGesture Save()
        {
            CreateMouseGestureWithName();
            return RecognisedGestureWithName;
        }

        public event EventHandler OnStateChange
        {
            add
            {
                onStateChange += value;
            }
            remove
            {
                onStateChange -= value;
            }
        }

        public bool IsValidSaveState()
        {
            return IsGestureValid();
        }

        /// <summary>
        /// A non-ZMouseGesture argument throws InvalidCastException at the cast; null passes
        /// through and clears the drawing area.
        /// </summary>
        public void Load(object trigger)
        {
            Load((ZMouseGesture)trigger);
        }

        /// <summary>
        /// Explicit ISSEditor implementation returning the same result as the public Save.
        /// </summary>
        object ISSEditor.Save()
        {
            return Save();
        }

        private void DockPanel_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
