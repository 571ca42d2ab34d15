using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ISSPlugin;

namespace MousePlugin
{
    public partial class XnaMouseSettingsEditor : UserControl, ISSSettingsEditor
    {
        #region MakeExtaimData, MakeExtaccelData

        /// <summary>
        /// Samples per curve; Convert drops row 0, so each curve gets one point fewer.
        /// </summary>
        private const int curveRows = 203;

        /// <summary>
        /// Number of curves, one for each ExactAim and ExactAccel step 0..10.
        /// </summary>
        private const int curveCount = 11;

        /// <summary>
        /// Curves of output against input speed for the ExactAim steps, in the preview's 0..1
        /// coordinates (y grows downward). Step 0 is a straight line; each further step damps slow
        /// movement more, while the fastest movement stays as it is.
        /// </summary>
        private List<List<Point>> MakeExtaimData()
        {
            return Convert(MakeCurves(delegate(int step, double x)
            {
                double damping = step * 0.08;
                return x * (1 - damping * (1 - x) * (1 - x));
            }));
        }

        /// <summary>
        /// Curves of output against input speed for the ExactAccel steps, in the same form as
        /// MakeExtaimData. Step 0 is a straight line; each further step bends the curve so that
        /// output grows faster with speed.
        /// </summary>
        private List<List<Point>> MakeExtaccelData()
        {
            return Convert(MakeCurves(delegate(int step, double x)
            {
                return Math.Pow(x, 1 + step * 0.2);
            }));
        }

        /// <summary>
        /// One double[,] per step, column 0 x and column 1 y, as MakeFreeMoveData gives them. output
        /// maps a step and an input speed 0..1 to an output 0..1, drawn from y 0.85 (none) up to
        /// y 0.15 (full).
        /// </summary>
        private static List<double[,]> MakeCurves(Func<int, double, double> output)
        {
            var curves = new List<double[,]>();
            for (int step = 0; step < curveCount; step++)
            {
                double[,] curve = new double[curveRows, 2];
                for (int i = 0; i < curveRows; i++)
                {
                    double x = (i + 1) / 206.0;
                    curve[i, 0] = x;
                    curve[i, 1] = 0.85 - 0.7 * output(step, x);
                }
                curves.Add(curve);
            }
            return curves;
        }

        #endregion
    }
}
