/*
 * Draws a preview line through normalized points on mainCanvas. LoadData scales each point by the
 * canvas Width and Height, and it redraws only when the list instance or the canvas size differs
 * from the last draw. The Loaded handler draws the stored list once. ShowLabels shows or hides the
 * CPI and speed labels together.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace KKMousePlugin {
	/// <summary>
	/// Interaction logic for PreviewControl.xaml
	/// </summary>
	public partial class PreviewControl:UserControl {
		List<Point> points = new List<Point>();

		SolidColorBrush redBrush;

		public PreviewControl() {
			InitializeComponent();

			redBrush = new SolidColorBrush();
			redBrush.Color = Color.FromRgb(240, 156, 115);

			this.SizeChanged += new SizeChangedEventHandler(PreviewControl_SizeChanged);
			this.Loaded += new RoutedEventHandler(PreviewControl_Loaded);
		}

		void PreviewControl_Loaded(object sender, RoutedEventArgs e) {
			// Unsubscribing first makes the initial draw happen only once.
			this.Loaded -= new RoutedEventHandler(PreviewControl_Loaded);

			LoadData(points); 
		}

		void PreviewControl_SizeChanged(object sender, SizeChangedEventArgs e) {
		}

		/// <summary>
		/// Canvas size at the last draw, compared by LoadData to skip redundant redraws.
		/// </summary>
		double lastActualWidht;
		double lastHeight;

		public void LoadData(List<Point> points) {
			// The list is compared by reference, so changing the same list in place at an
			// unchanged size does not redraw.
			if (this.points == points &&
				lastActualWidht == mainCanvas.Width &&
				lastHeight == mainCanvas.Height) {
				return;
			}

			this.points = points;

			mainCanvas.Children.Clear();

			// The offsets and resize factors are all zero, so a point maps to x × Width and y ×
			// Height. For example, (0.5, 0.25) on a 200 × 100 canvas lands at (100, 25).
			double xDelta = 0;
			double yDelta = 0;

			double xResize = 0;
			double yResize = 0;

			// n points give n - 1 segments; fewer than two points draw nothing.
			for (int q = 0; q < points.Count -1; q++) {
				Point pa = points[q];
				Point pb = points[q+1];

				Line l = new Line();

				l.X1 = pa.X*mainCanvas.Width + xDelta*xResize;
				l.Y1 = pa.Y*mainCanvas.Height + yDelta*yResize;
				l.X2 = pb.X*mainCanvas.Width + xDelta*xResize;
				l.Y2 = pb.Y*mainCanvas.Height + yDelta*yResize;

				l.Stroke = redBrush;
				l.StrokeThickness = 1;

				mainCanvas.Children.Add(l);
			}

			lastHeight = mainCanvas.Height;
			lastActualWidht = mainCanvas.Width;
		}

		/// <summary>
		/// Keeps only the latest 10 values, dropping the oldest when an eleventh arrives, and
		/// returns their mean.
		/// </summary>
		private double AddAndCount(List<double> avgValues, double p) {
			avgValues.Add(p);
			if (avgValues.Count > 10) {
				avgValues.RemoveAt(0);
			}
			return CalcAvg(avgValues);
		}

		/// <summary>
		/// An empty list gives 0/0, which is NaN for double.
		/// </summary>
		private double CalcAvg(List<Double> avgValues) {
			Double avg = 0;
			foreach (Double d in avgValues) {
				avg += d;
			}
			return avg / avgValues.Count;
		}

		/// <summary>
		/// The getter checks only lblCPI. Hidden keeps the labels' layout space, unlike Collapsed.
		/// </summary>
		public bool ShowLabels {
			get { return lblCPI.Visibility == Visibility.Visible; }
			set {
				if (value) {
					lblCPI.Visibility = lblSpeed.Visibility = Visibility.Visible;
				} else {
					lblCPI.Visibility = lblSpeed.Visibility = Visibility.Hidden;
				}
			}
		}
	}
}
