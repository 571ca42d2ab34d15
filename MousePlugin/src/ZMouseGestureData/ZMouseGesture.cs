/*
 * Stores a mouse gesture trigger as a list of movements, each an angle in degrees and a length,
 * alongside raw and important points. The static helpers treat the movements as a path laid end to
 * end. One sums lengths over an index range; the other finds which movement contains a given
 * distance along the path and how far into that movement it lies.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PluginAbstract;

namespace ZMouseGestureData {
	[Serializable]
	public class ZMouseGesture : SSExtendedTrigger {
		readonly List<PointF> importantPoints;

		readonly List<PointF> rawPoints;

		readonly List<Movement> movements;

		public List<PointF> ImportantPoints {
			get {
				return importantPoints;
			}
		}

		public List<PointF> RawPoints {
			get {
				return rawPoints;
			}
		}

		public List<Movement> Movements {
			get {
				return movements;
			}
		}

		public ZMouseGesture()
			: this(new List<Movement>(), new List<PointF>(), new List<PointF>()) {
		}

		/// <summary>
		/// Stores the given lists by reference, so later changes the caller makes to them are
		/// visible through the properties.
		/// </summary>
		public ZMouseGesture(List<Movement> movements, List<PointF> rawPoints, List<PointF> importantPoints) {
			this.movements = movements;
			this.rawPoints = rawPoints;
			this.importantPoints = importantPoints;
		}

		internal static float CalculateTotalLength(List<Movement> movement) {
			// For an empty list toIndex is -1, the loop never runs and the result is 0.
			return CalculateTotalLength(movement, 0, movement.Count - 1);
		}

		internal static float CalculateTotalLength(List<Movement> movement, int fromIndex, int toIndex) {
			float moveLength = 0;
			for(int index = fromIndex; index <= toIndex; index++) {
				moveLength += movement[index].Length;
			}
			return moveLength;
		}

		/// <summary>
		/// Example with lengths 3 and 4: at 5 skips the first movement (5 is not below 3), then
		/// returns index 1 with amount 2; at 7 or more it returns -1, and an empty list returns -1
		/// with amount NaN.
		/// </summary>
		internal static int GetMovementLocationAt(List<Movement> movement, float at, out float ammont) {
			ammont = float.NaN;
			float moveLength = 0;
			int index = 0;
			foreach(Movement move in movement) {
				ammont = at - moveLength;
				if(ammont < move.Length) {
					return index;
				}
				index++;
				moveLength += move.Length;
			}
			return -1;
		}

		[Serializable]
		public class Movement {
			readonly float angle;
			readonly float length;
			public float AngleDegrees {
				get {
					return angle;
				}
			}

			public static float ConvertRadiansToDegrees(float radians) {
				float degrees = (180.0f / (float)Math.PI) * radians;
				return degrees;
			}
			public static float ConvertDegreesToRadians(float degrees) {
				float radians = ((float)Math.PI / 180.0f) * degrees;
				return radians;
			}
			public float AngleRadians {
				get {
					return ConvertDegreesToRadians(angle);
				}
			}

			public float Length {
				get {
					// A NaN length is reported as 1, and that value also feeds the path-length
					// helpers.
					if(float.IsNaN(length)) {
						return 1;
					}
					return length;
				}
			}

			static readonly PointF initialPoint = new PointF(0, 0);

			public Movement(float angle, float length) {
				this.angle = angle;
				this.length = length;
			}

			public override string ToString() {
				PointF delta = GestureRecognitionUtils.CalculatePoint(initialPoint ,this);
				string ret = string.Format("Angle:{0} Lenght:{1} X delta:{2} Y  delta:{3}",
						AngleDegrees, Length, delta.X, delta.Y);
				return ret;
			}
		}
	}
}
