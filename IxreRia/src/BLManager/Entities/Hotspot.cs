/*
 * Describes a picture region by its polygon points, label box and key codes. It formats the points
 * and the label box as pipe-separated integer strings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace IxreRia.BLManager.Entities
{
	public class Hotspot
	{
		public Guid Id { get; set; }
		public bool IsHotKey { get; set; }
		public string Name { get; set; }
		public int[] Key { get; set; }
		public int Page { get; set; }
		public Rect LabelRectangle { get; set; }
		public List<Point> Coordinates { get; set; }
		public HotspotTypeEnum Type { get; set; }


        public Hotspot()
        {
            // Page starts at -1. Coordinates starts as an empty list, so GetCoordString returns an
            // empty string rather than throwing.
            Page = -1;
            Name = "";
            Coordinates = new List<Point>();
        }

        public string GetCoordString()
        {
            string result = "";
            foreach (Point p in this.Coordinates)
            {
                // Each value is truncated toward zero. For example, (10.7, 3.2) adds "10|3|", and
                // the final Trim removes the trailing pipe.
                result += ((int)p.X) + "|";
                result += ((int)p.Y) + "|";
            }

            return result.Trim('|');
        }

        public string GetLabelCoordString()
        {
            string result = "";
            result += ((int)LabelRectangle.X) + "|";
            result += ((int)LabelRectangle.Y) + "|";
            result += ((int)LabelRectangle.Width) + "|";
            result += ((int)LabelRectangle.Height);

            return result;
        }

        public override string ToString()
        {
            return Name;
        }
	}
}
