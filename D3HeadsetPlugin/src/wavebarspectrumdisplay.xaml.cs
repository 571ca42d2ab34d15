/*
 * Bar chart of up to ten recent values drawn as blue rectangles on the barPlace canvas. AddBar
 * only records a value, and Repopulate redraws every bar from the stored values. Initialize
 * rebuilds the rectangles, and it runs on the first Repopulate and whenever the canvas is resized.
 * Bar heights scale each value between minYVal and maxYVal to the control's height, and the bars
 * grow up from the bottom.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;
using System;

namespace D3HeadsetPlugin.D3 {
    public partial class WaveBarSpectrumDisplay : UserControl {
        public const double threashold = 10;
        public const int MaxValuesCount = 10;
        Label showing;

        private double maxYVal = 32767;
        private double minYVal;
        private readonly List<double> values = new List<double>();

        public WaveBarSpectrumDisplay()
        {
            InitializeComponent();
        }

        bool initialized;
        Dictionary<int, Rectangle> rectangles = new Dictionary<int, Rectangle>();

        public void Initialize()
        {

            barPlace.Children.Clear();
            rectangles = new Dictionary<int, Rectangle>();
            // Dividing by threashold (10) while building MaxValuesCount (10) bars makes them span
            // the full width. E.g. width 300 gives 30-pixel bars at left 0, 30, …, 270.
            double size = this.ActualWidth / threashold;
            for (int i = 0; i < MaxValuesCount; i++)
            {
                Rectangle rec = MakeBar();

                rectangles.Add(i, rec);
                barPlace.Children.Add(rec);
                Canvas.SetLeft(rec, size * i);
                rec.Width = size;
            }
            initialized = true;
        }


        public void ShowLabel(string text)
        {
            HideLabel();
            showing = new Label();
            showing.Content = text;
            barPlace.Children.Add(showing);
            // Centres the label on the assumption that it is about 50 by 20 pixels.
            Canvas.SetLeft(showing, (barPlace.ActualWidth - 50) / 2);
            Canvas.SetTop(showing, (barPlace.ActualHeight - 20) / 2);
        }

        public void HideLabel()
        {
            if (showing != null)
            {
                barPlace.Children.Remove(showing);
                showing = null;
            }
        }

        public void AddBar(double value)
        {
            values.Add(value);
            // Keeps only the newest ten values, dropping the oldest. The bars change only when
            // Repopulate is called.
            if (values.Count > MaxValuesCount)
            {
                values.RemoveAt(0);
            }
        }

        private double CalculateSilence(List<double> values)
        {
            double val = 0;
            foreach (double v in values)
            {
                val += v;
            }
            double up = val / values.Count;

            if (up < 0)
                return up * 0.1;
            return up * threashold;
        }

        public void Repopulate()
        {
            if (!initialized)
            {
                Initialize();
            }
            int i;
            for (i = 0; i < rectangles.Count; i++)
            {
                // Every bar is first reset to minimum height, so bars left over from a longer list
                // don't stay visible.
                SetHeight(rectangles[i], minYVal);
            }
            // Values are right-aligned so the newest sits at the right edge. E.g. 3 values fill
            // bars 7, 8 and 9.
            int start = rectangles.Count - values.Count;
            for (int j = 0; j < values.Count; j++)
            {
                SetHeight(rectangles[j + start], values[j]);
            }
        }

        private Rectangle MakeBar()
        {
            Rectangle rec = new Rectangle();
            rec.Stroke = new SolidColorBrush(Colors.Blue);
            rec.Fill = new SolidColorBrush(Colors.Blue);

            SetHeight(rec, minYVal);

            return rec;
        }

        void SetHeight(FrameworkElement full, double value)
        {
            // The absolute value means a value below minYVal still draws a positive bar.
            double conv = Math.Abs(TransformDifference(value));

            double height = this.ActualHeight;

            full.Height = Math.Abs(conv);

            // The top is set from ActualHeight so the bar's bottom sits on the control's bottom
            // edge.
            Canvas.SetTop(full, height - full.Height);
        }

        private double TransformDifference(double value)
        {
            double first = value - minYVal;
            double second = maxYVal - minYVal;

            double rez = first / second;

            // The fraction is scaled by the explicit Height if it is set and positive, otherwise
            // by ActualHeight. E.g. value 16383.5 with maxYVal 32767 and height 100 gives about 50
            // pixels.
            rez *= GetGoodValue(this.Height, this.ActualHeight);

            return rez;
        }

        private double GetGoodValue(double p, double p_2)
        {
            if (!double.IsNaN(p))
            {
                if (p > 0)
                {
                    return p;
                }
            }
            return p_2;
        }

        public void ClearBars()
        {
            values.Clear();
            Repopulate();
        }

        private void barPlace_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A resize rebuilds the bars at the new width and then redraws the stored values.
            Initialize();
            Repopulate();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void UserControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void DockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void DockPanel_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            barPlace.MinWidth = ActualWidth;
        }
    }
}
