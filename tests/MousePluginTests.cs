using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DriverCommunication;
using Gma.UserActivityMonitor;
using MousePlugin;
using Xunit;
using ZMouseGestureData;

namespace RenmeRia.Tests
{
    /// <summary>
    /// The mouse plug-in's parts that run without WPF: the DriverWrapper's device matching, the
    /// mouse moves and buttons it hands on from the driver stand-in, the gesture scoring and the
    /// gesture as the host stores it.
    /// Under Mono, System.Windows.Vector.AngleBetween gives unsigned angles and NaN for a
    /// zero-length vector, so the shapes here move downward only (where both runtimes give the
    /// same angles) and are built with PointsToMovements, not CreateGesture (whose last step
    /// measures a zero-length movement).
    /// </summary>
    public class MousePluginTests
    {
        const string MouseID = "VID_1038&PID_1361";
        const string MouseDevice = @"USB\VID_1038&PID_1361&MI_00";
        const string OtherMouseDevice = @"USB\VID_1038&PID_1364";
        internal const string NoVendorDevice = @"HID\ConvertedDevice";

        /// <summary>
        /// The tolerance MouseGestureDetector recognises with when no settings are given.
        /// </summary>
        const float Tolerance = 0.3f;

        static BusDriverWrapper Driver
        {
            get { return BusDriverWrapper.BusDriverInstance; }
        }

        static ZMouseGesture Gesture(List<PointF> points)
        {
            return new ZMouseGesture(GestureRecognitionUtils.PointsToMovements(points), points, points);
        }

        static ZMouseGesture Gesture(params PointF[] corners)
        {
            return Gesture(corners.ToList());
        }

        /// <summary>
        /// "&gt;": down-right, then down-left.
        /// </summary>
        static ZMouseGesture StoredChevron()
        {
            return Gesture(new PointF(0, 0), new PointF(100, 100), new PointF(0, 200));
        }

        /// <summary>
        /// Plugs in the mice, runs the test and unplugs them.
        /// </summary>
        internal static void WithDevices(System.Action<uint[]> test, params string[] hardwareIDs)
        {
            BusDriverWrapper.InitializeBusDriver();
            uint[] handles = hardwareIDs.Select(id => Driver.AddDevice(id)).ToArray();
            try
            {
                test(handles);
            }
            finally
            {
                foreach (uint handle in handles)
                {
                    Driver.RemoveDevice(handle);
                }
            }
        }

        [Fact]
        public void DriverWrapper_HandsOnMovesOfTheDevicesMiceOnly()
        {
            WithDevices(handles =>
            {
                uint mouse = handles[1], other = handles[2];
                var wrapper = new DriverWrapper(Driver, MouseID);
                var moved = new List<uint>();
                wrapper.MeasureMouseMovement += (id, x, y, w) => moved.Add(id);

                uint later = Driver.AddDevice(MouseDevice);
                try
                {
                    Assert.Equal(new[] { mouse, later }, wrapper.EnumerateHandles().ToArray());

                    Driver.SetMesureMode(other, true);
                    Driver.RaiseMesureMouse(mouse, 1, 1, 0);
                    Driver.RaiseMesureMouse(other, 1, 1, 0);
                    Driver.RaiseMesureMouse(later, 1, 1, 0);
                    Assert.Equal(new[] { mouse, later }, moved);
                }
                finally
                {
                    Driver.RemoveDevice(later);
                }
            }, NoVendorDevice, MouseDevice, OtherMouseDevice);
        }

        [Fact]
        public void GestureDrawnWithTheMouse_ScoresWithinToleranceOnlyAgainstItsOwnShape()
        {
            WithDevices(handles =>
            {
                uint mouse = handles[0];
                var events = new GlobalEventProvider(new DriverWrapper(Driver, MouseID));
                var drawn = new List<PointF>();
                bool drawing = false;
                events.MouseDown += (s, e) => drawing = e.Button == ZMouseButton.DefaultGestureButton;
                events.MouseUp += (s, e) => drawing = false;
                events.MouseMove += (s, e) => { if (drawing) drawn.Add(new PointF(e.X, e.Y)); };

                // A bigger, uneven "&gt;" drawn with the gesture button held; the move before
                // the press is not part of it.
                Driver.RaiseMesureMouse(mouse, 40, 40, 0);
                Driver.RaiseMesureKey(mouse, ZMouseButton.PageStandard, 1, true, 0);
                for (int i = 0; i < 15; i++)
                    Driver.RaiseMesureMouse(mouse, 10 + i % 3, 10, 0);
                for (int i = 0; i < 15; i++)
                    Driver.RaiseMesureMouse(mouse, -(10 + i % 2), 10, 0);
                Driver.RaiseMesureKey(mouse, ZMouseButton.PageStandard, 1, false, 0);
                Driver.RaiseMesureMouse(mouse, 5, 5, 0);

                Assert.Equal(30, drawn.Count);
                Assert.Equal(new PointF(50, 50), drawn[0]);

                ZMouseGesture recorded = Gesture(drawn);
                ZMouseGesture mirrored = Gesture(new PointF(100, 0), new PointF(0, 100), new PointF(100, 200));
                Assert.True(GestureRecognitionUtils.CompareGestures(recorded, StoredChevron()) <= Tolerance);
                Assert.True(GestureRecognitionUtils.CompareGestures(recorded, mirrored) > Tolerance);
            }, MouseDevice);
        }

        [Fact]
        public void GestureScore_IsLowestForTheClosestShape()
        {
            ZMouseGesture recorded = Gesture(new PointF(0, 0), new PointF(45, 40), new PointF(90, 100), new PointF(50, 150), new PointF(0, 200));

            float same = GestureRecognitionUtils.CompareGestures(recorded, StoredChevron());
            float oneLegChanged = GestureRecognitionUtils.CompareGestures(recorded, Gesture(new PointF(0, 0), new PointF(100, 100), new PointF(100, 200)));
            float mirrored = GestureRecognitionUtils.CompareGestures(recorded, Gesture(new PointF(100, 0), new PointF(0, 100), new PointF(100, 200)));

            Assert.True(same < oneLegChanged);
            Assert.True(oneLegChanged < mirrored);
        }

        [Fact]
        public void Gesture_SurvivesThePluginsSerialization()
        {
            var plugin = new SSPlugin();
            ZMouseGesture stored = StoredChevron();

            var restored = (ZMouseGesture)plugin.Deserialize(plugin.Serialize(stored));

            Assert.Equal(stored.RawPoints, restored.RawPoints);
            Assert.Equal(stored.ImportantPoints, restored.ImportantPoints);
            Assert.Equal(stored.Movements.Select(m => m.ToString()), restored.Movements.Select(m => m.ToString()));
            ZMouseGesture drawn = Gesture(new PointF(0, 0), new PointF(70, 90), new PointF(0, 210));
            Assert.Equal(GestureRecognitionUtils.CompareGestures(drawn, stored), GestureRecognitionUtils.CompareGestures(drawn, restored));
        }

        [Fact]
        public void GestureRecorder_KeepsLocationsOnlyWhileDrawing()
        {
            var recorder = new GestureRecorder();
            bool cancelled = false;
            recorder.OnDrawingCancel += (s, e) => cancelled = true;

            recorder.AddLocations(new PointF(1, 1));
            recorder.StartDrawing();
            recorder.AddLocations(new PointF(2, 2));
            recorder.AddLocations(new PointF(3, 3));
            Assert.Equal(new[] { new PointF(2, 2), new PointF(3, 3) }, recorder.Locations);

            recorder.CancelDrawing();
            recorder.AddLocations(new PointF(4, 4));
            Assert.True(cancelled);
            Assert.False(recorder.IsDrawing);
            Assert.Empty(recorder.Locations);
        }
    }
}
