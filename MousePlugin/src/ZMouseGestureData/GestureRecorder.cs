/*
 * Records a pointer path between StartDrawing and FinishDrawing and turns it into a gesture with
 * GestureRecognitionUtils.CreateGesture. AddLocations collects points only while drawing is on.
 * OnInvalidateFinish asks listeners to repaint, carrying either the newest point or PointF.Empty
 * for a full refresh. The outcome is then reported through OnDrawingFinish or OnDrawingCancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Localization;

namespace ZMouseGestureData
{
    public class GestureRecorder
    {
        List<PointF> locations = new List<PointF>();
        public MouseButtons DrawingButton = MouseButtons.Left;
        
        public List<PointF> Locations
        {
            get { return locations; }
            set { locations = value; }
        }

        private void InitializeLocations()
        {
            // A new list is created rather than the old one cleared, so a list read earlier from
            // Locations keeps its points.
            locations = new List<PointF>();
            recordedGesture = null;
        }

        public void StartDrawing()
        {
            InitializeLocations();
            isDrawing = true;
            Invalidate();
        }

        private void Invalidate()
        {
            Invalidate(PointF.Empty);
        }

        /// <summary>
        /// Does nothing when not drawing, so repeated calls build the gesture only once.
        /// </summary>
        public void FinishDrawing()
        {
            if (isDrawing)
            {
                isDrawing = false;
                RecogniseGesture();
            }
        }

        public void AddLocations(PointF location)
        {
            if (isDrawing)
            {
                locations.Add(location);
                Invalidate(location);
            }
        }

        private void Invalidate(PointF location)
        {
            if (OnInvalidateFinish != null)
            {
                OnInvalidateFinish(this, new InvalidateEventArgs(location));
            }
        }

        public event EventHandler OnDrawingFinish;

        public event EventHandler OnDrawingCancel;

        public event EventHandler<InvalidateEventArgs> OnInvalidateFinish;

        private ZMouseGesture recordedGesture;
        public ZMouseGesture RecordedGesture
        {
            get
            {
                return recordedGesture;
            }
            set
            {
                // Assigning a gesture sends a full repaint request with PointF.Empty.
                recordedGesture = value;
                Invalidate();
            }
        }

        private bool isDrawing;
        public bool IsDrawing
        {
            get
            {
                return isDrawing;
            }
        }

        public void CancelDrawing()
        {
            if (isDrawing)
            {
                InitializeLocations();
                isDrawing = false;
                Invalidate();
                if (OnDrawingCancel != null)
                {
                    OnDrawingCancel(this, EventArgs.Empty);
                }
            }
        }        

        public class InvalidateEventArgs : EventArgs
        {
            readonly PointF location;

            public PointF Location
            {
                get { return location; }
            }

            public InvalidateEventArgs(PointF location)
            {
                this.location = location;
            }
        }

        /// <summary>
        /// The gesture name comes from a localized string. A path too short for CreateGesture
        /// yields null. isDrawing is set back to true so that CancelDrawing's guard passes, which
        /// clears the points and raises OnDrawingCancel instead of OnDrawingFinish.
        /// </summary>
        public void RecogniseGesture()
        {
            recordedGesture = GestureRecognitionUtils.CreateGesture(locations, new LString("{fd7170dd-a0a5-4d59-8497-ef4079a9ef73}", "Untitled").Translated);
            if (recordedGesture == null)
            {
                isDrawing = true;
                CancelDrawing();
                return;
            }
            Invalidate();
            if (OnDrawingFinish != null)
            {
                OnDrawingFinish(this, EventArgs.Empty);
            }
        }
    }
}
