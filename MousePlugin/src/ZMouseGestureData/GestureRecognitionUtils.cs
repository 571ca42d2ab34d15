/*
 * Converts gesture paths between point lists and lists of Movement steps, each an angle and a
 * length. It also simplifies those steps, scores how closely two gestures match, and stores
 * gestures as tab-separated text files. CreateGesture is the main pipeline: points become
 * movements, nearly collinear steps are merged, closely spaced points are thinned, short steps are
 * folded into the step before them and collinear steps are merged again. CompareGestures rescales
 * one gesture over a grid of X and Y factors and keeps the lowest score, so a lower value means a
 * closer match.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Localization;

namespace ZMouseGestureData
{
    public static class GestureRecognitionUtils
    {           
        /// <summary>
        /// Each neighbouring pair of points becomes one movement, so n points give n - 1 movements
        /// and fewer than two points give an empty list. Example: (0,0) to (3,4) gives length 5 at
        /// about 53.13 degrees.
        /// </summary>
        public static List<ZMouseGesture.Movement> PointsToMovements(List<PointF> points)
        {                       
            List<ZMouseGesture.Movement> movements = new List<ZMouseGesture.Movement>();            
            for(int i = 0;i < points.Count - 1;i++)                                
            {                
                ZMouseGesture.Movement movement = ConvertEndpointsToMovement(points[i], points[i + 1]);
                movements.Add(movement);
            }
            
            return movements;
        }

        /// <summary>
        /// Chains each movement from the previous end point and returns movements.Count + 1 points,
        /// starting with initialPoint.
        /// </summary>
        public static List<PointF> MovementsToPoints(PointF initialPoint, List<ZMouseGesture.Movement> movements)
        {
            List<PointF> points = new List<PointF>();
            points.Add(initialPoint);
            foreach(ZMouseGesture.Movement movement in movements)
            {                
                PointF point = CalculatePoint(initialPoint, movement);
                points.Add(point);
                initialPoint = point;
            }
            return points;
        }

        public delegate bool compactCheckCallback(List<ZMouseGesture.Movement> movements, int index);

        /// <summary>
        /// Groups consecutive movements. A movement for which the callback returns false starts a
        /// new group; one that returns true joins the current group. Each group is then replaced by
        /// the single straight movement from its start to its end. A list of one or zero movements
        /// is returned as the same instance.
        /// </summary>
        public static List<ZMouseGesture.Movement> CompactUniversal(compactCheckCallback call, List<ZMouseGesture.Movement> movements)
        {
            if (movements.Count <= 1)
            {
                return movements;
            }

            List<ZMouseGesture.Movement> result = new List<ZMouseGesture.Movement>();
            List<ZMouseGesture.Movement> compactableMovements = new List<ZMouseGesture.Movement>();

            for (int i = 0; i < movements.Count; i++)
            {
                ZMouseGesture.Movement movement = movements[i];
                if (!call(movements, i) && compactableMovements.Count > 0)
                {
                    result.Add(CompactMovements(0, compactableMovements.Count - 1, compactableMovements));
                    compactableMovements = new List<ZMouseGesture.Movement>();
                }

                compactableMovements.Add(movement);
            }

            if (compactableMovements.Count > 0)
            {
                result.Add(CompactMovements(0, compactableMovements.Count - 1, compactableMovements));
            }
            return result;
        }

        public static List<ZMouseGesture.Movement> CompactShortMovements(List<ZMouseGesture.Movement> movements, float shortMovement)
        {
            // Example with shortMovement 10: lengths 30, 4, 5, 25 form the groups {30, 4, 5} and
            // {25}. A short first step has no group before it to join, so it stays on its own.
            return CompactUniversal(delegate(List<ZMouseGesture.Movement> movements2, int index)
            {
                return movements2[index].Length < shortMovement; 
            }, movements);
        }

        public static PointF CalculatePoint(PointF initialPoint, ZMouseGesture.Movement movement)
        {
            float dx = movement.Length * (float)Math.Cos(movement.AngleRadians);
            float dy = movement.Length * (float)Math.Sin(movement.AngleRadians); 

            float x = RoundIfDiffIsSmall(initialPoint.X + dx);
            float y = RoundIfDiffIsSmall(initialPoint.Y + dy);

            return new PointF(x, y);
        }

        /// <summary>
        /// float.Epsilon is the smallest positive float, so this threshold is about 1.4e-44. Only
        /// values within that distance of a whole number are snapped to it.
        /// </summary>
        const float SmallDiff = float.Epsilon * 10;
        private static float RoundIfDiffIsSmall(float p)
        {
            // Tries the integer below p and then the one above it; if neither is within SmallDiff,
            // p is returned unchanged.
            float roundDown = (float)Math.Floor(p);
            if (IsDiffIsSmall(roundDown, p))
            {
                return roundDown;
            }

            float roundUp = roundDown + 1;
            if (IsDiffIsSmall(roundUp, p))
            {
                return roundUp;
            }

            return p;
        }

        private static bool IsDiffIsSmall(float number, float comparison)
        {
            if (Math.Abs(number - comparison) < SmallDiff)
            {
                return true;
            }
            return false;
        }

        public static float CompareGestures(ZMouseGesture standard, ZMouseGesture verify)
        {   
            return ScaleMovementAndCompareXY(0.3f, 3.0f, 0.02f, standard.Movements, verify.Movements);
        }

        /// <summary>
        /// Tries every pair of X and Y factors from scaleFromXY up to, but not including, scaleToXY
        /// in steps of stepScale. It returns the lowest score after dividing by the reference
        /// length. With the values CompareGestures passes, each axis gets about 135 factors, so
        /// roughly 18,000 scaled copies are compared per call.
        /// </summary>
        private static float ScaleMovementAndCompareXY(float scaleFromXY, float scaleToXY, float stepScale, List<ZMouseGesture.Movement> movementsToCompareAgainst, List<ZMouseGesture.Movement> movementsToScale)
        {
            // A zero or negative step would keep the loops from ending, so it is rejected along
            // with a bad range.
            if (scaleFromXY <= 0 || scaleToXY < scaleFromXY || stepScale <= 0)
            {
                throw new ArgumentException("One of scale arguments is invalid");
            }

            float bestScore = float.MaxValue;
            float toCompareLength = ZMouseGesture.CalculateTotalLength(movementsToCompareAgainst);
            for (float scaleX = scaleFromXY; scaleX < scaleToXY; scaleX += stepScale)
            {
                for (float scaleY = scaleFromXY; scaleY < scaleToXY; scaleY += stepScale)
                {
                    List<ZMouseGesture.Movement> scaledMovement = ScaleXY(scaleX, scaleY, movementsToScale);

                    float score = CompareMovements(scaledMovement, movementsToCompareAgainst) / toCompareLength;                    

                    if (score < bestScore)
                    {
                        bestScore = score;
                    }
                }
            }
            
            return bestScore;
        }

        /// <summary>
        /// Rebuilds the path from the origin, scales the points and converts them back. Unequal X
        /// and Y factors therefore change movement angles as well as lengths.
        /// </summary>
        private static List<ZMouseGesture.Movement> ScaleXY(float scaleX, float scaleY, List<ZMouseGesture.Movement> movementsToScale)
        {
            List<PointF> points = GestureRecognitionUtils.MovementsToPoints(new PointF(0, 0), movementsToScale);
            
            points = ScalePoints(points, scaleX, scaleY);

            return GestureRecognitionUtils.PointsToMovements(points);
        }

        private static List<PointF> ScalePoints(List<PointF> points, float scaleX, float scaleY)
        {
            List<PointF> result = new List<PointF>();
            foreach(PointF point in points)
            {
                float x = point.X * scaleX;
                float y = point.Y * scaleY;
                result.Add(new PointF(x, y));
            }

            return result;
        }

        /// <summary>
        /// Walks both lists by arc length at the same pace. Each step covers the shorter of the two
        /// remaining segment parts and adds that distance times half the angle difference. Twice
        /// the difference in total length is added at the end. If either list is empty, the result
        /// is float.MaxValue.
        /// </summary>
        private static float CompareMovements(List<ZMouseGesture.Movement> movements1, List<ZMouseGesture.Movement> movements2)
        {            
            float score = 0;
            int arrow1 = 0;
            int arrow2 = 0;
            float move1 = 0;
            float move2 = 0;
            float totalLength1 = ZMouseGesture.CalculateTotalLength(movements1);
            float totalLength2 = ZMouseGesture.CalculateTotalLength(movements2);
            float moveDiff = Math.Abs(totalLength1 - totalLength2);
            float movedTotal = 0;
            if (movements1.Count <= 0 || movements2.Count <= 0)
            {
                return float.MaxValue;
            }
            
            bool shouldExitLoop = false;
            while(!shouldExitLoop)
            {
                ZMouseGesture.Movement movement1 = movements1[arrow1];
                ZMouseGesture.Movement movement2 = movements2[arrow2];

                
                float inArrowMove1Left = movement1.Length - move1;
                float inArrowMove2Left = movement2.Length - move2;
                float adding = Math.Min(movement1.Length - move1, movement2.Length - move2);
                
                movedTotal += adding;                
                move1 += adding;
                move2 += adding;
                // Example: a step of length 10 at 0 rad against a step of length 10 at π/2 rad
                // adds 10 × (π/2) / 2, about 7.85. With equal total lengths, that is the final
                // score.
                score += adding * GestureRecognitionUtils.CalculateAngleDifference(movement1.AngleRadians, movement2.AngleRadians) / 2;

                // A segment counts as finished once at most a tenth of it is left, since
                // shortMovementLen is 10, so such a remainder is skipped rather than walked.
                if (Math.Abs(inArrowMove1Left - adding) <= movement1.Length / shortMovementLen)
                {
                    arrow1++;
                    move1 = 0;
                }

                if (Math.Abs(inArrowMove2Left - adding) <= movement2.Length / shortMovementLen) 
                {
                    arrow2++;
                    move2 = 0;
                }

                // The walk stops as soon as either list runs out; length left on the other side is
                // counted only through moveDiff.
                if (movements1.Count == arrow1
                    || movements2.Count == arrow2)
                {
                    shouldExitLoop = true;
                }
            }

            score += moveDiff * 2;

            return score;
        }

        /// <summary>
        /// Folds the absolute difference into the range 0 to π, so directions just either side of
        /// zero compare as close. Example: 6.1 and 0.1 rad differ by 6.0, which folds to about
        /// 0.28.
        /// </summary>
        private static float CalculateAngleDifference(float angleRadians1, float angleRadians2)
        {
            float result = Math.Abs(angleRadians1 - angleRadians2);
            if (result > Math.PI)
            {
                result = (float)(Math.PI * 2) - result;
            }
            return result;
        }

        /// <summary>
        /// Cuts out the part of the path between the fractions takeFrom and takeTo of its total
        /// length. It uses the index and offset GetMovementLocationAt reports for each end: the
        /// first piece is shortened by its start offset and the last piece is capped at its end
        /// offset.
        /// </summary>
        private static List<ZMouseGesture.Movement> Extract(List<ZMouseGesture.Movement> movement, float takeFrom, float takeTo)
        {
            float total = ZMouseGesture.CalculateTotalLength(movement);

            float locationStart;
            int startIndex = ZMouseGesture.GetMovementLocationAt(movement, total * takeFrom, out locationStart);

            float locationEnd;
            int endIndex = ZMouseGesture.GetMovementLocationAt(movement, total * takeTo, out locationEnd);

            List<ZMouseGesture.Movement> result = new List<ZMouseGesture.Movement>();            
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (i == startIndex)
                {                    
                    result.Add(new ZMouseGesture.Movement(movement[i].AngleDegrees, movement[i].Length - locationStart));
                }
                else if (i == endIndex)
                {                                        
                    result.Add(new ZMouseGesture.Movement(movement[i].AngleDegrees, Math.Min(locationEnd, movement[i].Length)));
                }
                else
                {
                    result.Add(movement[i]);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Keeps the first point and then each point at least compactableLength from the last kept
        /// point, and ends the result with the original final point. Example with 20: (0,0), (5,0),
        /// (25,0), (30,0) keeps (0,0) and (25,0). Since (25,0) is within 20 of (30,0), it is
        /// replaced, giving (0,0), (30,0). If only the first point survives, a single point is
        /// returned.
        /// </summary>
        public static List<PointF> CompactPoints(List<PointF> pointsToCompact, float compactableLength)
        {
            List<PointF> points = new List<PointF>();
            PointF last = PointF.Empty;
            for (int i = 0; i < pointsToCompact.Count; i++)
            {
                if (i == 0
                    || !CompactableByLength(last, pointsToCompact[i], compactableLength))
                {
                    points.Add(pointsToCompact[i]);
                    last = pointsToCompact[i];
                }
            }

            if (points.Count > 1)
            {
                // If the last kept point is the final point itself, it is kept and the final point
                // is added again as a zero-length step. CreateGesture's short-movement pass
                // absorbs that step.
                if (CompactableByLength(points[points.Count - 1], pointsToCompact[pointsToCompact.Count - 1], compactableLength)
                    && points[points.Count - 1] != pointsToCompact[pointsToCompact.Count - 1])
                {
                    points.RemoveAt(points.Count - 1);
                }

                points.Add(pointsToCompact[pointsToCompact.Count - 1]);
            }

            return points;
        }

        private static bool CompactableByLength(PointF last, PointF pointF, float compactableLength)
        {
            return CalculateLength(last, pointF) < compactableLength;
        }

        /// <summary>
        /// Merges runs of movements whose direction stays within angularAccuracy radians of the
        /// run's first movement. Each candidate is measured against that first movement, so a
        /// gradual turn is split once the total turn exceeds the limit. Example with 1 rad:
        /// directions 0, 0.3, 0.8 and 1.2 rad give the runs {0, 0.3, 0.8} and {1.2}.
        /// </summary>
        public static List<ZMouseGesture.Movement> Compact(List<ZMouseGesture.Movement> movements, float angularAccuracy)
        {            
            List<ZMouseGesture.Movement> compactedMovements = new List<ZMouseGesture.Movement>();
            if (movements.Count <= 0)
            {
                return compactedMovements;
            }

            int compactFrom = -1;
            // The loop runs one index past the end so that the final pass flushes the last run.
            for (int i = 0; i <= movements.Count; i++)
            {
                if (compactFrom == -1)
                {
                    compactFrom = i;
                }
                else if (i >= movements.Count
                    || !IsCompactable(movements, angularAccuracy, compactFrom, i))
                {
                    compactedMovements.Add(CompactMovements(compactFrom, i - 1, movements));                    
                    compactFrom = i;
                }                                                
            }
            
            return compactedMovements;
        }

        private static bool IsCompactable(List<ZMouseGesture.Movement> movements, float angularAccuracy, int compactFrom, int compactTo)
        {
            float angleDiff = CalculateAngleDifference(movements[compactTo].AngleRadians, movements[compactFrom].AngleRadians);
            if (angleDiff < angularAccuracy)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The indexes are inclusive. The run is replayed from the origin and only its overall
        /// displacement is kept.
        /// </summary>
        private static ZMouseGesture.Movement CompactMovements(int compactFrom, int compactTo, List<ZMouseGesture.Movement> movements)
        {
            List<ZMouseGesture.Movement> currentMovements = new List<ZMouseGesture.Movement>();
            for (int i = compactFrom; i <= compactTo; i++)
            {
                currentMovements.Add(movements[i]);
            }

            PointF startPoint = new PointF(0, 0);
            List<PointF> points = GestureRecognitionUtils.MovementsToPoints(startPoint, currentMovements);
            PointF endPoint = points[points.Count - 1];
            return ConvertEndpointsToMovement(startPoint, endPoint);
        }

        private static ZMouseGesture.Movement ConvertEndpointsToMovement(PointF initialPoint, PointF endPoint)
        {
            float length = CalculateLength(initialPoint, endPoint);
            float angle = CalculateAngle(initialPoint, endPoint, length);
            return new ZMouseGesture.Movement(angle, length);
        }

        /// <summary>
        /// Vector.AngleBetween returns a signed angle in degrees, so Movement receives degrees
        /// here, just as it does from AngleDegrees in Extract.
        /// </summary>
        private static float CalculateAngle(PointF point, PointF point_2, float length)
        {
            Vector u = new System.Windows.Vector(1, 0);
            Vector v = new Vector(point_2.X - point.X, point_2.Y - point.Y);
            
            return (float)Vector.AngleBetween(u, v);
        }

        private static double Dot(PointF u, PointF v)
        {
            return u.X * v.X + u.Y * v.Y;
        }

        private static float CalculateLength(PointF point, PointF point_2)
        {
            float dx = Math.Abs(point.X - point_2.X);
            float dy = Math.Abs(point.Y - point_2.Y);

            return (float)Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
        }

        /// <summary>
        /// Maps each new location to the nearest point in locations, returning one entry per new
        /// location. Ties keep the earlier candidate, and an empty locations list maps every entry
        /// to (0,0).
        /// </summary>
        public static List<PointF> Reconcile(List<PointF> newLocations, List<PointF> locations)
        {
            List<PointF> reconciledPoints = new List<PointF>();
            foreach (PointF newLocation in newLocations)
            {
                float shortestLength = float.MaxValue;
                PointF shortestPoint = (PointF)System.Drawing.Point.Empty;
                foreach (PointF location in locations)
                {
                    float newLength = CalculateLength(newLocation, location);
                    if (newLength < shortestLength)
                    {
                        shortestLength = newLength;
                        shortestPoint = location;
                    }
                }
                reconciledPoints.Add(shortestPoint);
            }
            return reconciledPoints;
        }

        const float shortMovementLen = 10;
        /// <summary>
        /// Returns null when there are fewer than two locations. Otherwise the movements go through
        /// an angle merge at 1 rad, point thinning at 20 units, folding of steps shorter than
        /// shortMovementLen and a final angle merge at AngularAccuracy. RawPoints is rebuilt from
        /// the first location.
        /// </summary>
        public static ZMouseGesture CreateGesture(List<PointF> locations, string name)
        {            
            List<ZMouseGesture.Movement> movements = GestureRecognitionUtils.PointsToMovements(locations);
            if (movements.Count > 0)
            {
                List<ZMouseGesture.Movement> compacted = GestureRecognitionUtils.Compact(movements, 1);
                List<PointF> points = MovementsToPoints(locations[0], compacted);
                points = CompactPoints(points, 20);
                movements = GestureRecognitionUtils.PointsToMovements(points);
                movements = CompactShortMovements(movements, shortMovementLen);
                movements = GestureRecognitionUtils.Compact(movements, AngularAccuracy);
                List<PointF> rawPoints = GestureRecognitionUtils.MovementsToPoints(locations[0], movements);
                ZMouseGesture gesture = new ZMouseGesture(movements, locations, rawPoints);
                return gesture;
            }
            return null;
        }
        
        const string mouseGestureExtension = "mgv";
        
        /// <summary>
        /// This value is compared with angle differences in radians, so 1.0 allows about 57 degrees
        /// of turn within one merged run.
        /// </summary>
        const float AngularAccuracy = 1.0f;

        /// <summary>
        /// Writes RawPoints, the simplified path, as one X-tab-Y line per point in the current
        /// culture's number format. StreamWriter replaces any existing file with the same name.
        /// </summary>
        public static void SaveToFile(string fileName, ZMouseGesture gesture)
        {            
            TextWriter writer = new StreamWriter(fileName);
            foreach (PointF point in gesture.RawPoints)
            {
                writer.WriteLine("{0}\t{1}", point.X, point.Y);
            }
            writer.Close();
        }

        /// <summary>
        /// Loading runs CreateGesture again over the stored points and returns null when the file
        /// holds fewer than two points. Parsing uses the current culture, so it matches SaveToFile
        /// only under the same culture.
        /// </summary>
        public static ZMouseGesture LoadFromFile(string fileName)
        {            
            TextReader reader = new StreamReader(fileName);
            List<PointF> locations = new List<PointF>();            
            char[] tab = "\t".ToCharArray();            
            int line = 0;
            while (reader.Peek() >= 0)
            {
                line++;
                string currentLine = reader.ReadLine();                
                // A line without a tab, including an empty line, has no parts[1], so it fails
                // inside the try just like a bad number.
                string[] parts = currentLine.Split(tab);
                float x, y;
                try
                {
                    string xstr = parts[0];
                    string ystr = parts[1];
                    x = Convert.ToSingle(Convert.ToDouble(xstr));
                    y = Convert.ToSingle(Convert.ToDouble(ystr));                    
                }
                catch (Exception e)
                {
                    Utilities.LogWriter.LogSystem(e.ToString());
                    throw new Exception(String.Format("Error reading file {0}, at line {1}", fileName, line), e);
                }
                locations.Add(new PointF(x, y));                
            }            
            reader.Close();
            return GestureRecognitionUtils.CreateGesture(locations, Path.GetFileNameWithoutExtension(fileName));
        }

        /// <summary>
        /// One unreadable file throws and stops the whole load. A file too short to form a gesture
        /// adds a null entry.
        /// </summary>
        public static List<ZMouseGesture> LoadFromDirectory(string directory)
        {
            List<ZMouseGesture> gestures = new List<ZMouseGesture>();
            foreach(string file in Directory.GetFiles(directory, String.Format("*.{0}", mouseGestureExtension)))
            {
                gestures.Add(LoadFromFile(file));
            }
            return gestures;
        }

        /// <summary>
        /// Files are named gesture0, gesture1 and so on by list position.
        /// </summary>
        public static void SaveToDirectory(List<ZMouseGesture> gestures, string directory)
        {
            int i = 0;
            foreach (ZMouseGesture gesture in gestures)
            {                
                string name = String.Format("gesture{0}", i);
                string fileName = Path.Combine(directory, String.Format("{0}.{1}", name, mouseGestureExtension));
                SaveToFile(fileName, gesture);
                i++;
            }
        }
    }
}
