/*
 * Shows a mouse gesture as a layer of WPF drawing visuals, both while it is being drawn and after
 * it has been recorded. GestureDrawingArea is a user control whose Initialize places a
 * MyVisualHost on canvas1 and forwards the gesture, the read-only flag and the finish event to it.
 * The host turns button presses and releases reported by the DriverWrapper, plus WPF mouse moves,
 * into calls on a GestureRecorder. The recorder's finish, cancel and invalidate events then make
 * the host clear and rebuild its visual collection. Initialize must run before any other member,
 * because every forwarding member reads through visualHost.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZMouseGestureData;
using Visibility = System.Windows.Visibility;
using Point = System.Windows.Point;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Pen = System.Windows.Media.Pen;
using System.Windows.Input;
using System.Globalization;

namespace MousePlugin {
    /// <summary>
    /// Interaction logic for GestureDrawingArea.xaml
    /// </summary>
    public partial class GestureDrawingArea : System.Windows.Controls.UserControl {
        MyVisualHost visualHost;

        public GestureDrawingArea() {
            InitializeComponent();
        }

        public void Initialize(DriverWrapper wrapper) {
            visualHost = new MyVisualHost(wrapper);
            canvas1.Children.Add(visualHost);
            // The 5000 by 5000 background is far larger than the control, and
            // UserControl_SizeChanged caps canvas1 and rectangle1 at the control's own actual
            // size.
            visualHost.InitializeSize(5000, 5000);
        }

        public ZMouseGesture RecognisedGesture {
            get { return visualHost.RecognisedGesture; }
            set { visualHost.RecognisedGesture = value; }
        }

        public bool ReadOnlyMode {
            get { return visualHost.ReadOnlyMode; }
            set { visualHost.ReadOnlyMode = value; }
        }

        public event EventHandler ZDrawingFinish {
            add {
                visualHost.ZDrawingFinish += value;
            }
            remove {
                visualHost.ZDrawingFinish -= value;
            }
        }

        #region events
        /// <summary>
        /// Runs on every resize, so the max sizes of canvas1 and rectangle1 always follow the
        /// control's current ActualWidth and ActualHeight.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            canvas1.MaxHeight = ActualHeight;
            canvas1.MaxWidth = ActualWidth;
            rectangle1.MaxHeight = canvas1.MaxHeight;
            rectangle1.MaxWidth = canvas1.MaxWidth;
        }
	    #endregion

        /// <summary>
        /// Holds a list of DrawingVisuals that it rebuilds from recorder state, and feeds pointer
        /// input into the recorder.
        /// </summary>
        public class MyVisualHost : FrameworkElement {
            private double parentWidth;
            private double parentHeight;

            /// <summary>
            /// Passed to DrawEllipse as the two radii, so each dot is 20 units across.
            /// </summary>
            const double drawingWidht = 10;
            const double drawingHeight = 10;
            /// <summary>
            /// Compared with the button of each press or release. A match starts or finishes a
            /// stroke, and any other button cancels it.
            /// </summary>
            public ZMouseButton DrawingButton = ZMouseButton.DefaultGestureButton;

            public bool ReadOnlyMode {
                get { return readOnlyMode; }
                set {
                    readOnlyMode = value;
                }
            }

            /// <summary>
            /// When true, the press, move and release handlers return at once. A focus loss can
            /// still cancel a stroke.
            /// </summary>
            private bool readOnlyMode;
            private readonly DriverWrapper driver;

            /// <summary>
            /// Parented to this host. The list order is the paint order, so later visuals are drawn
            /// over earlier ones.
            /// </summary>
            private readonly VisualCollection _children;
            private DrawingVisual backgroundSquare;
            private readonly GestureRecorder recorder;

            /// <summary>
            /// Recorder handlers are attached before the null check. With a null wrapper the
            /// constructor returns before wiring driver buttons, mouse moves or focus loss, so the
            /// host then only displays gestures assigned through RecognisedGesture.
            /// </summary>
            public MyVisualHost(DriverWrapper wrapper) {
                _children = new VisualCollection(this);

                recorder = new GestureRecorder();
                recorder.OnInvalidateFinish += recorder_OnInvalidateFinish;
                recorder.OnDrawingFinish += recorder_OnDrawingFinish;
                recorder.OnDrawingCancel += recorder_OnDrawingCancel;
                if (wrapper == null)
                    return;
                driver = wrapper;
                driver.MeasureKey += driver_MesureKey;

                this.MouseMove += new System.Windows.Input.MouseEventHandler(CanvasRectangle_MouseMove);
                this.LostFocus += new RoutedEventHandler(CanvasRectangle_LostFocus);
            }



            /// <summary>
            /// A press counts only while the pointer is directly over this host, and it sets
            /// EditorIsWatching. A release always clears EditorIsWatching and reaches MouseUp
            /// wherever the pointer is, so a stroke can end outside the area.
            /// </summary>
            void driver_MesureKey(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime) {
                var e = new MousePlugin.Gma.UserActivityMonitor.ZMouseButtonEventArgs(new ZMouseButton((int)UsageID, (int)UsagePage), IsPress);
                if (IsPress) {
                    if (this.IsMouseDirectlyOver) {
                        driver.EditorIsWatching = true;
                        this.CanvasRectangle_MouseDown(this, e);
                    }
                }
                else {
                    driver.EditorIsWatching = false;
                    this.CanvasRectangle_MouseUp(this, e);
                }
            }

            /// <summary>
            /// A cancelled stroke leaves only the background.
            /// </summary>
            private void recorder_OnDrawingCancel(object sender, EventArgs e) {
                _children.Clear();
                CreateBackground();
            }

            private void recorder_OnDrawingFinish(object sender, EventArgs e) {
                RefreshWholeArea();
            }

            /// <summary>
            /// The background goes in first so it stays beneath the recorded points added after it.
            /// </summary>
            private void RefreshWholeArea() {
                _children.Clear();
                CreateBackground();
                PopulateRecordedGesture();
            }

            public void InitializeSize(double parentWidth,double parentHeight) {
                this.parentHeight = parentHeight;
                this.parentWidth = parentWidth;
                CreateBackground();
            }

            /// <summary>
            /// Uses the size stored by InitializeSize. Before that call both values are zero, which
            /// gives an empty rectangle.
            /// </summary>
            private void CreateBackground() {
                backgroundSquare = CreateSquare(new Point(0, 0), parentWidth, parentHeight, Brushes.WhiteSmoke);
                _children.Add(backgroundSquare);
            }

            /// <summary>
            /// WPF finds the host's children only through this count and GetVisualChild, so a
            /// visual that is not in _children is never rendered.
            /// </summary>
            protected override int VisualChildrenCount {
                get { return _children.Count; }
            }

            protected override Visual GetVisualChild(int index) {
                if (index < 0 || index >= _children.Count)
                    throw new ArgumentOutOfRangeException();
                return _children[index];
            }

            private DrawingVisual CreateSquare(Point point, double pWidht, double pHeight, Brush backBrush) {
                var drawingVisual = new DrawingVisual();
                using (var drawingContext = drawingVisual.RenderOpen()) {

                    // Create a rectangle and draw it in the DrawingContext.
                    Rect rect = new Rect(point.X, point.Y, pWidht, pHeight);
                    drawingContext.DrawRectangle(backBrush, null, rect);
                }
                return drawingVisual;
            }

            /// <summary>
            /// Draws a circle centred on point. The pen may be null, which gives a fill with no
            /// outline.
            /// </summary>
            private DrawingVisual CreateEllipsis(Point point, Brush brush, Pen pen) {
                DrawingVisual drawingVisual = new DrawingVisual();

                // Retrieve the DrawingContext in order to create new drawing content.
                DrawingContext dc = drawingVisual.RenderOpen();
                dc.DrawEllipse(brush, pen, point, drawingWidht, drawingHeight);
                dc.Close();
                return drawingVisual;
            }

            /// <summary>
            /// An empty Location causes a full rebuild from recorder state. Any other value only
            /// schedules a repaint of the existing visuals.
            /// </summary>
            void recorder_OnInvalidateFinish(object sender, GestureRecorder.InvalidateEventArgs e) {
                if (e.Location.IsEmpty) {
                    RefreshWholeArea();
                    this.InvalidateVisual();
                }
                else {
                    this.InvalidateVisual();
                }
            }

            /// <summary>
            /// Pressing the drawing button starts a fresh stroke and wipes earlier dots while
            /// keeping the background. Any other button aborts the current stroke.
            /// </summary>
            private void CanvasRectangle_MouseDown(object sender, MousePlugin.Gma.UserActivityMonitor.ZMouseButtonEventArgs e) {
                if (readOnlyMode)
                    return;
                if (e.Button == DrawingButton) {
                    recorder.StartDrawing();
                    _children.Clear();
                    CreateBackground();
                }
                else {
                    recorder.CancelDrawing();
                }
            }

            /// <summary>
            /// Layers from bottom to top: red dots for the live locations, yellow dots for the
            /// gesture's raw points, then outlined circles with 1-based numbers for the important
            /// points. Each number is added after its circle so it paints on top. When no gesture
            /// is recorded, only the red dots are drawn.
            /// </summary>
            private void PopulateRecordedGesture() {
                foreach (PointF item in recorder.Locations) {
                    Point point = new Point(item.X, item.Y);
                    DrawingVisual d = CreateEllipsis(point, Brushes.Red, null);
                    _children.Add(d);
                }
                if (recorder.RecordedGesture == null)
                    return;
                foreach (PointF item in recorder.RecordedGesture.RawPoints) {
                    Point point = new Point(item.X, item.Y);
                    DrawingVisual d2 = CreateEllipsis(point, Brushes.Yellow, null);
                    _children.Add(d2);
                }
                Pen p = new Pen(Brushes.Black, 1);
                int i = 1;
                foreach (PointF item in recorder.RecordedGesture.ImportantPoints) {
                    Point point = new Point(item.X, item.Y);
                    DrawingVisual d = CreateEllipsis(point, Brushes.WhiteSmoke, p);

                    _children.Add(d);
                    d = CreateText(point, i.ToString(), Brushes.Black);
                    _children.Add(d);
                    i++;
                }
            }

            /// <summary>
            /// Centres short labels roughly on p. For p = (100, 50), the text "3" starts at (96,
            /// 42), and "12" starts at (92, 42) because labels longer than one character shift a
            /// further 4 units left.
            /// </summary>
            private DrawingVisual CreateText(Point p, string text, Brush brush) {
                DrawingVisual drawingVisual = new DrawingVisual();

                // Retrieve the DrawingContext in order to create new drawing content.
                DrawingContext drawingContext = drawingVisual.RenderOpen();
                double p0 = p.X - 4;
                if (text.Length > 1)
                    p0 = p.X - 8;
                double p1 = p.Y - 8;
                Point point = new Point(p0, p1);
                drawingContext.DrawText(new FormattedText(text,
                    CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Verdana"),
                    12, brush), point);
                drawingContext.Close();
                return drawingVisual;
            }

            /// <summary>
            /// While a stroke is active, each move is recorded and gets its red dot at once,
            /// without a full rebuild. When no stroke is active, every move calls CancelDrawing.
            /// </summary>
            private void CanvasRectangle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
                if (readOnlyMode)
                    return;
                if (recorder.IsDrawing) {
                    Point point = e.GetPosition(this);
                    recorder.AddLocations(new PointF((float)point.X, (float)point.Y));
                    DrawingVisual d = CreateEllipsis(point, Brushes.Red, null);
                    _children.Add(d);
                }
                else {
                    recorder.CancelDrawing();
                }
            }

            /// <summary>
            /// Releasing the drawing button asks the recorder to finish, which can raise
            /// OnDrawingFinish and repaint the area. Any other button cancels the stroke.
            /// </summary>
            private void CanvasRectangle_MouseUp(object sender, MousePlugin.Gma.UserActivityMonitor.ZMouseButtonEventArgs e) {
                if (readOnlyMode)
                    return;
                if (e.Button == DrawingButton) {
                    recorder.FinishDrawing();
                }
                else {
                    recorder.CancelDrawing();
                }
            }

            /// <summary>
            /// The setter empties Locations first, so the next rebuild draws only the assigned
            /// gesture and no leftover red trail. The setter itself adds no visuals.
            /// </summary>
            public ZMouseGesture RecognisedGesture {
                get { return recorder.RecordedGesture; }
                set {
                    recorder.Locations = new List<PointF>();
                    recorder.RecordedGesture = value;
                }
            }

            /// <summary>
            /// Handlers added here join the recorder's finish event next to the host's own repaint
            /// handler, which the constructor subscribed first.
            /// </summary>
            public event EventHandler ZDrawingFinish {
                add {
                    recorder.OnDrawingFinish += value;
                }
                remove {
                    recorder.OnDrawingFinish -= value;
                }
            }

            /// <summary>
            /// Losing focus during a stroke cancels it, even in read-only mode.
            /// </summary>
            private void CanvasRectangle_LostFocus(object sender, RoutedEventArgs e) {
                if (recorder.IsDrawing)
                    recorder.CancelDrawing();
            }
        }

    }
}
