/*
 * Event handlers and helpers for the mouse settings editor. Control changes go through FireChange,
 * which marks the editor edited, raises OnStateChange and queues a preview refresh; some handlers
 * defer this with CheckAndFireChange. A chosen bitmap file is read pixel by pixel into booleans,
 * regrouped into columns of eight rows and packed into bytes, then stored in the bitmap field.
 * While isChanging is set, both FireChange and CheckAndFireChange return without acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ISSPlugin;
using PluginAbstract;
using System.Windows.Threading;
using Localization;
using SSEngineWinGui;
using Microsoft.Win32;
using System.Drawing;
using Math = System.Math;
using Color = System.Windows.Media.Color;
namespace MousePlugin
{
    /// <summary>
    /// Interaction logic for XnaMouseSettingsEditor.xaml
    /// </summary>
    public partial class XnaMouseSettingsEditor : UserControl, ISSSettingsEditor
    {

        /// <summary>
        /// Seed is the current tick count reduced modulo int.MaxValue, so it always fits in an int
        /// and is never negative.
        /// </summary>
        private static readonly int seed = (int)(((long)DateTime.Now.Ticks) % int.MaxValue);
        private static Random r = new System.Random(seed);
        /// <summary>
        /// Turns each two-column array into a list of points, taking column 0 as X and column 1 as
        /// Y. The loop starts at row 1, so row 0 of each array never becomes a point; an array with
        /// one row gives an empty list.
        /// </summary>
        private static List<List<System.Windows.Point>> Convert(List<double[,]> list)
        {
            var rez = new List<List<System.Windows.Point>>();
            List<System.Windows.Point> cur;
            double xv;
            double yv;
            foreach (double[,] item in list)
            {
                cur = new List<System.Windows.Point>();
                for (int i = 1; i < item.GetLength(0); i++)
                {
                    xv = item[i, 0];
                    yv = item[i, 1];
                    cur.Add(new System.Windows.Point(xv, yv));
                }
                rez.Add(cur);
            }
            return rez;
        }

        /// <summary>
        /// The uint value is used directly as the item index, so value 0 selects the first entry.
        /// </summary>
        private void SetInt(ComboBox cmb, uint p)
        {
            cmb.SelectedIndex = (int)p;
        }

        public bool IsEdited()
        {
            return edited;
        }
        #region ISSSettingsEditor Members

        public bool IsValidSaveState()
        {
            return true;
        }

        private EventHandler stateChange;

        /// <summary>
        /// The Synchronized attribute makes each accessor lock on this instance, so concurrent
        /// subscribe and unsubscribe calls do not lose a handler from the shared delegate.
        /// </summary>
        public event EventHandler OnStateChange
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                stateChange += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                stateChange -= value;
            }
        }
        #endregion

        private void scroll_change(object sender, RoutedEventArgs e)
        {
            FireChange();
        }
        /// <summary>
        /// Order matters: the edited flag is set and listeners hear about it first, and previews
        /// are rebuilt later on the dispatcher, after the current handler has returned.
        /// </summary>
        private void FireChange()
        {
            if (isChanging) return;
            edited = true;
            if (stateChange != null)
                stateChange(this, EventArgs.Empty);
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                UpdatePreviews();
            }));
        }

        private void hwAccel_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void illuminationIntensity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FireChange();
        }

        private void hwAccel_Click(object sender, RoutedEventArgs e)
        {

        }
        private void hwAccel_Click_1(object sender, RoutedEventArgs e)
        {

            CheckAndFireChange();
        }
        /// <summary>
        /// Queues FireChange at Background priority, so it runs after the control's pending work.
        /// isChanging is checked now and again inside FireChange when the queued call runs.
        /// </summary>
        private void CheckAndFireChange()
        {
            if (isChanging) return;
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                FireChange();
            }), DispatcherPriority.Background);
        }
        private void disableIllumination_Checked(object sender, RoutedEventArgs e)
        {
            CheckAndFireChange();
        }

        private void disableIllumination_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckAndFireChange();
        }
        /// <summary>
        /// The queued change notification runs after UpdateDCPI and the value copy, so listeners
        /// see the copied values.
        /// </summary>
        private void dcpiEnabled_Checked(object sender, RoutedEventArgs e)
        {
            CheckAndFireChange();
            UpdateDCPI();
            CopyCpiFromLowToHigh();
        }

        private void CopyCpiFromLowToHigh()
        {
            CopyRelative(cpi1Scroll, dcpi1Scroll);
            CopyRelative(cpi2Scroll, dcpi2Scroll);
        }

        /// <summary>
        /// Moves a value to the same relative position in another range. Example: from range 100 to
        /// 1000 with value 550 gives 0.5; a target range of 200 to 4000 then gets 200 + 3800 × 0.5
        /// = 2100. The cast to uint drops any fraction.
        /// </summary>
        private void CopyRelative(ScrollText from, ScrollText to)
        {
            double oldRange = from.MaxValue - from.MinValue;
            double oldValue = (double)from.Rez - (double)from.MinValue;
            double oldRepresentation = oldValue / oldRange;

            double newRange = to.MaxValue - to.MinValue;

            double newValue = (double)to.MinValue + newRange * oldRepresentation;
            to.Rez = (uint)newValue;
        }

        private void dcpiEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckAndFireChange();
            UpdateDCPI();
            CopyCpiFromHighToLow();
        }
        private void CopyCpiFromHighToLow()
        {
            CopyRelative(dcpi1Scroll, cpi1Scroll);
            CopyRelative(dcpi2Scroll, cpi2Scroll);
        }
        /// <summary>
        /// Passes a freshly built settings object to Load, then reports the change so the reset
        /// counts as an edit.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            Load(new XnaMousePluginSettings());
            FireChange();
        }

        private void load_custom_click(object sender, RoutedEventArgs e)
        {
            GuiManager.AllowOneDialog(() =>
            {
                var od = new OpenFileDialog();
                od.Filter = "Bitmap with size 128 by 32 pixels (*.bmp)|*.bmp";
                var rez = od.ShowDialog(GuiManager.GetMainGuiFromInstance());
                if (rez == true)
                {
                    try
                    {
                        // The field is assigned only if loading succeeds; on any exception it
                        // keeps its previous value.
                        bitmap=LoadBitmapData(od.FileName);
                        GuiManager.ShowResultMessageBoxFromOtherThread(new LString("{5a0f8668-4f03-44ea-b522-08fef3cd5a97}","Bitmap prepared successfully. It will be applied to mouse after you save changes.").Translated);
                        FireChange();
                    }
                    catch (InvalidSizeException)
                    {
                        GuiManager.ShowResultMessageBoxFromOtherThreadError(new LString("{4455cb15-5a71-4c9f-8ad1-f0db4d2af5a2}","Bitmap file is invalid size. Please use one with only 128 by 32 pixels").Translated);
                    }
                    catch (Exception)
                    {
                        GuiManager.ShowResultMessageBoxFromOtherThreadError(new LString("{33c8e9e7-976d-4467-8726-03ab998228c5}","Failed to load bitmap data").Translated);
                    }
                }
            });
        }

        /// <summary>
        /// Rejects images whose size differs from XnaMousePluginSettings.DriverSize. It then reads
        /// pixels row by row into a flat array where index = column + row × width, reorders them
        /// with MakeItCrazy and packs them eight to a byte.
        /// </summary>
        private byte[] LoadBitmapData(string p)
        {
            Bitmap map = (Bitmap)System.Drawing.Image.FromFile(p);
            if (map.Size != XnaMousePluginSettings.DriverSize)
                throw new InvalidSizeException();
            bool[] bools = new bool[map.Width * map.Height];
            int pos = 0;
            for (int row = 0; row < map.Height; row++)
            {
                for (int c = 0; c < map.Width; c++)
                {
                    var color = map.GetPixel(c, row);
                    var t = ColorToBool(color);
                    bools[pos] = t;
                    pos++;
                }
            }
            bool[] crazy = MakeItCrazy(bools);
            var rez = BoolsToBytes(crazy);
            return rez;
        }
        private class InvalidSizeException : Exception
        {
            public InvalidSizeException() { }
        }
        /// <summary>
        /// The 128 by 32 layout is fixed here. For each of four bands of eight rows and each of 128
        /// columns, it takes the eight pixels going down that column. Output order is band 0
        /// columns 0..127, then band 1, and so on, giving 4 × 128 × 8 = 4096 values.
        /// </summary>
        private bool[] MakeItCrazy(bool[] vals)
        {
            bool[] rez = new bool[vals.Length];
            int row = 0;
            int groupSize = 8;
            int topos = 0;
            for (int topRow = 0; topRow < 4; topRow++)
            {
                row = topRow * groupSize;
                for (int col = 0; col < 128; col++)
                {
                    // A deltaX of 0 and deltaY of 1 step straight down one column, starting at the
                    // band's top row.
                    bool[] group = GetValues(col, row, 128, 32, vals, 0, 1, groupSize);
                    SetValuesSeq(topos, group, rez);
                    topos += group.Length;
                }
            }
            return rez;
        }

        private void SetValuesSeq(int pos, bool[] got, bool[] crazy)
        {
            for (int i = 0; i < got.Length; i++)
            {
                crazy[pos + i] = got[i];
            }
        }

        /// <summary>
        /// Reads total values starting at (col, row), moving deltaX columns and deltaY rows after
        /// each one.
        /// </summary>
        private bool[] GetValues(int col, int row, int widht, int height, bool[] vals, int deltaX, int deltaY, int total)
        {
            int currCol = col;
            int currRow = row;
            bool[] rez = new bool[total];
            for (int i = 0; i < total; i++)
            {
                bool val = GetValue(currCol, currRow, widht, height, vals);
                rez[i] = val;
                currCol += deltaX;
                currRow += deltaY;
            }
            return rez;
        }
        /// <summary>
        /// Writes rez[i] at each step of the same walk that GetValues uses.
        /// </summary>
        private void SetValues(int col, int row, int widht, int height, bool[] vals, int deltaX, int deltaY, int total, bool[] rez)
        {
            int currCol = col;
            int currRow = row;

            for (int i = 0; i < total; i++)
            {
                SetValue(currCol, currRow, widht, height, vals, rez[i]);
                currCol += deltaX;
                currRow += deltaY;
            }

        }
        private void SetValue(int x, int y, int widht, int height, bool[] vals, bool val)
        {
            int index = GetIndex(x, y, widht, height);
            vals[index] = val;
        }
        private bool GetValue(int col, int row, int widht, int height, bool[] vals)
        {
            int index = GetIndex(col, row, widht, height);
            return vals[index];
        }

        /// <summary>
        /// Row-major index; height does not take part in the result.
        /// </summary>
        private int GetIndex(int col, int row, int widht, int height)
        {
            return col + row * widht;
        }

        /// <summary>
        /// Integer division drops any trailing values that do not fill a whole byte. With 4096
        /// values from MakeItCrazy, this gives 512 bytes, and each byte is one column of eight
        /// rows.
        /// </summary>
        private byte[] BoolsToBytes(bool[] vals)
        {
            byte[] res = new byte[vals.Length / 8];
            for (int i = 0; i < res.Length; i++)
            {
                byte a = ReadByte(vals, i * 8);
                res[i] = a;
            }
            return res;
        }

        /// <summary>
        /// Least significant bit first: vals[p + i] sets bit i. Example: true, false, true, then
        /// five false values give 1 + 4 = 5. After MakeItCrazy, the top pixel of each group lands
        /// in bit 0.
        /// </summary>
        private byte ReadByte(bool[] vals, int p)
        {
            byte rez = 0;
            for (int i = 0; i < 8; i++)
            {
                if (vals[i + p])
                    rez += (byte)Math.Pow(2, i);
            }
            return rez;
        }
        /// <summary>
        /// A pixel is true (set) if any channel is below 200. Only pixels with all three channels
        /// at 200 or above count as false, so light and white pixels read as off.
        /// </summary>
        private bool ColorToBool(System.Drawing.Color pixel)
        {
            if (pixel.R < 200) return true;
            if (pixel.G < 200) return true;
            if (pixel.B < 200) return true;
            return false;
        }
    }
}
