/*
 * Draws a preview path on mainCanvas as one Line for each pair of neighbouring points, treating
 * point coordinates as fractions of the canvas Width and Height. The point list is stored so that
 * the Loaded handler can draw it when the control first appears. LoadData skips the work when
 * neither the list instance nor the canvas size has changed. ShowLabels shows or collapses
 * lblSpeed and lblCPI together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MousePlugin
{
    /// <summary>
    /// Interaction logic for PreviewControl.xaml
    /// </summary>
    public partial class PreviewControl : UserControl
    {
        readonly SolidColorBrush redBrush;
        public PreviewControl()
        {
            InitializeComponent();
            redBrush = new SolidColorBrush();
            redBrush.Color = Color.FromRgb(240, 156, 115);
            this.SizeChanged += new SizeChangedEventHandler(PreviewControl_SizeChanged);
            this.Loaded += new RoutedEventHandler(PreviewControl_Loaded);
        }

        private List<Point> points = new List<Point>();
        void PreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching the handler here makes the initial draw happen on the first Loaded event
            // only.
            this.Loaded -= new RoutedEventHandler(PreviewControl_Loaded);
            LoadData(points);
        }

        void PreviewControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }

        double lastActualWidht;
        double lastHeight;
        public void LoadData(List<Point> points)
        {
            // The check compares list references, so items changed inside the same list are not
            // redrawn unless the canvas size has also changed.
            if (this.points == points
                && lastActualWidht == mainCanvas.Width
                && lastHeight == mainCanvas.Height)
            {
                return;
            }

            this.points = points;
            mainCanvas.Children.Clear();
            double minx = 0.0;
            double miny = 0.0;
            // With fewer than two points the loop does not run and the canvas is left empty.
            // Example: on a 200 by 100 canvas, the point (0.5, 0.25) maps to (100, 25).
            for (int i = 0; i < points.Count - 1; i++)
            {              
                Point point = points[i];
                Point point2 = points[i + 1];
                Line line = new Line();
                line.X1 = (point.X * mainCanvas.Width) + minx;
                line.Y1 = (point.Y * mainCanvas.Height) + miny;
                line.X2 = (point2.X * mainCanvas.Width) + minx;
                line.Y2 = (point2.Y * mainCanvas.Height) + miny;
                line.Stroke = redBrush;
                line.StrokeThickness = 1.0;
                mainCanvas.Children.Add(line);
            }
            lastHeight = mainCanvas.Height;
            lastActualWidht = mainCanvas.Width;           
        }

        private double AddAndCount(List<double> avgValues, double p)
        {
            avgValues.Add(p);
            // Keeps a sliding window of the latest ten values, so the eleventh call drops the
            // oldest value before averaging.
            if (avgValues.Count > 10)
            {
                avgValues.RemoveAt(0);
            }
            return CalcAvg(avgValues);
        }

        private double CalcAvg(List<double> avgValues)
        {
            double sum = 0.0;
            foreach (double d in avgValues)
            {
                sum = sum + d;
            }
            return sum / avgValues.Count;
        }

        public bool ShowLabels
        {
            get
            {
                // Only lblCPI is read; it matches lblSpeed because the setter always assigns both.
                return lblCPI.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    lblSpeed.Visibility = lblCPI.Visibility = Visibility.Visible;
                }
                else
                {
                    lblSpeed.Visibility = lblCPI.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
