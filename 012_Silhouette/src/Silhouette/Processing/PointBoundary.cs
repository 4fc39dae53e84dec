/*
 * Keeps an editable outline as two lists of point segments that grow in opposite directions from a
 * starting point: forward segments extend the end of the read order and backward segments extend
 * its start. A shared counter numbers each new segment, so the newest one can be found and dropped
 * as an undo step. AddPoint extends the current segment, normally the one created last. The Points
 * enumerator flattens both lists into one read order, which insertion and removal follow and the
 * nearest-point lookups treat as a closed loop. Clone and RevertTo deep copy segments to take and
 * restore snapshots.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System;
using Galtetec.Geometry;

namespace Silhouette.Processing
{
    public class PointBoundary : ICloneable
    {
        public Guid Id { get; }
        public string Label { get; set; }
        public bool Closed { get; set; }
        public bool PerformShading { get; set; }
        public int ShadingColor { get; set; }
        public Color Color { get => color; set => color = value; }
        public object Tag { get; set; }
        public bool HasNewWound { get; set; }
        /// <summary>
        /// Counts points in both directions; segments emptied by ClearAllPoints add zero.
        /// </summary>
        public int PointCount
        {
            get
            {
                int totalPoints = 0;
                if (forwardSegments != null)
                {
                    foreach (SegmentF segment in forwardSegments)
                    {
                        totalPoints += segment.Points.Count;
                    }
                }
                if (backwardSegments != null)
                {
                    foreach (SegmentF segment in backwardSegments)
                    {
                        totalPoints += segment.Points.Count;
                    }
                }
                return totalPoints;
            }
        }
        /// <summary>
        /// Yields the outline in read order: backward segments from last to first, each with its
        /// points reversed, then forward segments in stored order. For example backward [A,B] then
        /// [C], and forward [S,D], read as C, B, A, S, D. Callers that need indexing copy it with
        /// ToArray first.
        /// </summary>
        public IEnumerable<EditPointF> Points
        {
            get
            {
                if(backwardSegments != null)
                {
                    int backCount = backwardSegments.Count;
                    for(int i = backCount - 1; i >= 0; i--)
                    {
                        SegmentF segmentF = backwardSegments[i];
                        int pointCount = segmentF.Points.Count;
                        for(int j = pointCount-1; j >= 0; j--)
                        {
                            yield return segmentF.Points[j];
                        }
                    }
                }
                if(forwardSegments != null)
                {
                    int segmentCount = forwardSegments.Count;
                    for(int i = 0; i < segmentCount; i++)
                    {
                        SegmentF segment = forwardSegments[i];
                        int pointCount = segment.Points.Count;
                        for(int j = 0; j < pointCount; j++)
                        {
                            yield return segment.Points[j];
                        }
                    }
                }
                yield break;
            }
        }

        public bool BackwardsAdd => backwardsAdd;

        /// <summary>
        /// Next segment number; it only grows here, except when RevertTo copies it from a snapshot,
        /// so a higher Index means a segment created later.
        /// </summary>
        private int currentIndex = 0;
        /// <summary>
        /// Segment that AddPoint appends to; null until the first segment is created and again
        /// after RemoveLastSegment.
        /// </summary>
        private SegmentF currentSegment = null;
        private List<SegmentF> forwardSegments = new List<SegmentF>();
        private List<SegmentF> backwardSegments = new List<SegmentF>();
        private bool backwardsAdd;
        private Color color;

        public PointBoundary()
        {
            this.Color = Color.Blue;
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Starts a new forward segment at the first point and appends the rest to it. Existing
        /// segments are kept, so calling it twice adds a second forward segment. Null or empty
        /// input changes nothing.
        /// </summary>
        public void SetPoints(List<PointF> points)
        {
            if(points == null || points.Count == 0)
            {
                return;
            }
            AddNewSegmentPoint(points[0], false);
            if(points.Count == 1)
            {
                return;
            }
            for (int i = 1; i < points.Count; i++)
            {
                AddPoint(points[i]);
            }
        }

        /// <summary>
        /// Used internally to add points, but also used in the unit tests.
        /// </summary>
        /// <param name="point"></param>
        public void AddPoint(PointF point)
        {
            // With no current segment the point is dropped silently. When the current segment is
            // backward, and so last in its list, the appended point becomes the first point in
            // read order.
            if (currentSegment != null)
            {
                currentSegment.Points.Add(new EditPointF(point));
            }
        }

        /// <summary>
        /// Puts newPoint directly after insertionPoint in read order. IndexOf compares by
        /// reference, so insertionPoint must be an object taken from this boundary, for example
        /// from Points or GetNearestPoint, not a copy; if it is not found nothing changes. Backward
        /// segments are searched from last to first to follow read order.
        /// </summary>
        public void InsertPointAfter(EditPointF newPoint, EditPointF insertionPoint)
        {
            List<SegmentF> segmentFs = this.backwardSegments;
            int count = segmentFs.Count;
            for (int i = count-1; i >= 0; i--)
            {
                SegmentF segmentF = segmentFs[i];
                int index = segmentF.Points.IndexOf(insertionPoint);
                // Example: stored [A,B,C] reads C,B,A; inserting after B finds index 1, and
                // Insert(1) gives [A,N,B,C], read C,B,N,A.
                if (index != -1)
                {
                    // The first point of a backward segment joins onto the previous backward
                    // segment, so the new point goes at the end of that segment.
                    if( index == 0 && i > 0)
                    {
                        segmentF = segmentFs[i - 1];
                        index = segmentF.Points.Count;
                    }
                    // Inserting at the stored index places the new point right after the
                    // insertion point in the reversed read order.
                    segmentF.Points.Insert(index, newPoint);
                    return;
                }
            }

            segmentFs = this.forwardSegments;
            count = segmentFs.Count;
            for(var i = 0; i < count; i++)
            {
                SegmentF segmentF = segmentFs[i];
                int index = segmentF.Points.IndexOf(insertionPoint);
                if(index != -1)
                {
                    // A point at the end of a forward segment is followed in read order by the
                    // first point of the next segment, so the new point goes to index 0 there
                    // (index -1 plus one). At the end of the last forward segment it is appended.
                    if(index == segmentF.Points.Count - 1 && i < count - 1)
                    {
                        segmentF = segmentFs[i + 1];
                        index = -1;
                    }
                    segmentF.Points.Insert(index + 1, newPoint);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes the point that follows removalPoint in read order, with the same reference
        /// lookup and segment crossing as InsertPointAfter, so RemovePointAfter(n, p) reverses
        /// InsertPointAfter(n, p).
        /// </summary>
        public void RemovePointAfter(EditPointF oldPoint, EditPointF removalPoint)
        {
            List<SegmentF> segmentFs = this.backwardSegments;
            int count = segmentFs.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                SegmentF segmentF = segmentFs[i];
                int index = segmentF.Points.IndexOf(removalPoint);
                if (index != -1)
                {
                    if (index == 0 && i > 0)
                    {
                        segmentF = segmentFs[i - 1];
                        index = segmentF.Points.Count;
                    }
                    // In stored order the next point in read order sits one place before
                    // removalPoint; at the start of a backward segment index was set to the
                    // previous segment's count, so this removes that segment's last point.
                    segmentF.Points.RemoveAt(index - 1);
                    return;
                }
            }

            segmentFs = this.forwardSegments;
            count = segmentFs.Count;
            for (var i = 0; i < count; i++)
            {
                SegmentF segmentF = segmentFs[i];
                int index = segmentF.Points.IndexOf(removalPoint);
                if (index != -1)
                {
                    if (index == segmentF.Points.Count - 1 && i < count - 1)
                    {
                        segmentF = segmentFs[i + 1];
                        index = -1;
                    }
                    // Only the forward branch checks that the point being removed is oldPoint,
                    // comparing by reference, and throws ApplicationException otherwise.
                    if (segmentF.Points[index + 1] != oldPoint)
                    {
                        throw new ApplicationException("..");
                    }
                    segmentF.Points.RemoveAt(index + 1);
                    return;
                }
            }
        }

        /// <summary>
        /// Used internally to create a new empty segment, but also used in the unit tests.
        /// </summary>
        public void AddEmptySegment(bool backwardsAdd)
        {
            // The new segment becomes current and takes the next Index; the direction flag is
            // overwritten, so BackwardsAdd reports the direction of the newest segment.
            currentSegment = new SegmentF();
            currentSegment.Index = currentIndex;
            currentIndex++;
            this.backwardsAdd = backwardsAdd;
            if (backwardsAdd)
            {
                backwardSegments.Add(currentSegment);
            }
            else
            {
                forwardSegments.Add(currentSegment);
            }
        }

        /// <summary>
        /// Same as AddEmptySegment, but the segment is seeded with its first point, from which
        /// later AddPoint calls continue in that direction.
        /// </summary>
        public void AddNewSegmentPoint(PointF point, bool backwardsAdd)
        {
            currentSegment = new SegmentF();
            currentSegment.Index = currentIndex;
            currentIndex++;
            currentSegment.Points.Add(new EditPointF(point));
            this.backwardsAdd = backwardsAdd;
            if (backwardsAdd)
            {
                backwardSegments.Add(currentSegment);
            }
            else
            {
                forwardSegments.Add(currentSegment);
            }
        }
        /// <summary>
        /// Returns the point nearest to the given point with its neighbours in read order, wrapping
        /// around so the outline counts as closed: P1 is the previous point, P2 the nearest and P3
        /// the next. With no points all three stay null; with one point all three are that point.
        /// On ties the earliest point is kept.
        /// </summary>
        public PointFTriplet GetNearestPoint(PointF point)
        {
            PointFTriplet result = new PointFTriplet(null, null, null);
            EditPointF[] segmentPoints = this.Points.ToArray();
            double distance = double.MaxValue;
            for (int i = 0; i < segmentPoints.Length; i++)
            {
                double distanceBetween = this.GetDistanceBetween(point, segmentPoints[i].Point);
                // The null check takes the first point even when its distance is double.MaxValue,
                // so a non-empty boundary gives a filled triplet.
                if (result.P1 == null || distanceBetween < distance)
                {
                    distance = distanceBetween;
                    // Example: read order A(0,0), B(10,0), C(10,10) and query (9,1): B is nearest
                    // at about 1.41, giving P1=A, P2=B, P3=C; had A been nearest, P1 would wrap to
                    // C.
                    int previousPointIndex = i == 0 ? segmentPoints.Length - 1 : i - 1;
                    result.P1 = segmentPoints[previousPointIndex];
                    result.P2 = segmentPoints[i];
                    int nextPointIndex = i == segmentPoints.Length - 1 ? 0 : i + 1;
                    result.P3 = segmentPoints[nextPointIndex];
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the closest point on any edge of the outline taken as a closed polygon,
        /// including the edge from the last point back to the first. It needs at least one point,
        /// since Last() throws InvalidOperationException on an empty sequence.
        /// </summary>
        public PointF GetNearestPointOnEdge(PointF point)
        {
            EditPointF[] segmentPoints = this.Points.ToArray();
            vector vectorPoint = new vector(point.X, point.Y);
            // Starting from the last point makes the first edge the closing one and seeds the best
            // candidate with that vertex.
            vector vectorPrevious = new vector(segmentPoints.Last().Point.X, segmentPoints.Last().Point.Y);
            vector nearestPointOnEdge = vectorPrevious;
            double minDist = (vectorPrevious - vectorPoint).NormSqr;
            for (int i = 0; i < segmentPoints.Length; i++)
            {
                vector other = new vector(segmentPoints[i].Point.X, segmentPoints[i].Point.Y);
                line l = new line(vectorPrevious, other - vectorPrevious);
                double t = l & vectorPoint;
                // Clamping t to 0..1 keeps the candidate within the parameter span of this edge,
                // whose direction is other minus vectorPrevious.
                t = Math.Min(Math.Max(t, 0.0), 1.0);

                vector projectedPoint = l.Eval(t);
                double dist = (projectedPoint - vectorPoint).NormSqr;
                // Squared lengths give the same order as real distances without square roots;
                // strict less-than keeps the earlier candidate on ties.
                if (dist < minDist)
                {
                    minDist = dist;
                    nearestPointOnEdge = projectedPoint;
                }
                vectorPrevious = other;
            }
            return new PointF((float)nearestPointOnEdge.x, (float)nearestPointOnEdge.y);
        }

        /// <summary>
        /// The first point in read order is the last stored point of the last backward segment, or
        /// the first point of the first forward segment when there are no backward segments. If
        /// backward segments exist only the last one is read, and PointF.Empty (0,0) is returned
        /// when it is empty.
        /// </summary>
        public PointF GetFirstPointByOrder()
        {
            PointF result = PointF.Empty;
            if (backwardSegments.Count > 0)
            {
                SegmentF segment = backwardSegments[backwardSegments.Count - 1];
                if (segment.Points.Count > 0)
                {
                    result = segment.Points[segment.Points.Count - 1].Point;
                }
            }
            else if (forwardSegments.Count > 0)
            {
                SegmentF segment = forwardSegments[0];
                if (segment.Points.Count > 0)
                {
                    result = segment.Points[0].Point;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads only the last forward segment's last point; with no forward segments the result is
        /// PointF.Empty even if backward segments exist.
        /// </summary>
        public PointF GetLastPointByOrder()
        {
            PointF result = PointF.Empty;
            if (forwardSegments.Count > 0)
            {
                SegmentF segment = forwardSegments[forwardSegments.Count - 1];
                if (segment.Points.Count > 0)
                {
                    result = segment.Points[segment.Points.Count - 1].Point;
                }
            }
            return result;
        }

        /// <summary>
        /// Undo step for the newest segment: the one with the highest Index is removed from
        /// whichever list holds it, Closed is cleared and the outline takes the given colour.
        /// currentIndex is not lowered, so later segments still get new numbers.
        /// </summary>
        public void RemoveLastSegment(Color newWoundOutlineColor)
        {
            Closed = false;
            this.Color = newWoundOutlineColor;
            SegmentF highestIndexSegment = FindHighestIndex();
            if (highestIndexSegment != null)
            {
                if (forwardSegments.Contains(highestIndexSegment))
                {
                    forwardSegments.Remove(highestIndexSegment);
                }
                if (backwardSegments.Contains(highestIndexSegment))
                {
                    backwardSegments.Remove(highestIndexSegment);
                }
            }
            // AddPoint now does nothing until AddEmptySegment or AddNewSegmentPoint creates a
            // segment.
            currentSegment = null;
        }

        public void ClearAllPoints()
        {
            if (forwardSegments != null)
            {
                foreach (SegmentF segment in forwardSegments)
                {
                    segment.Points.Clear();
                }
            }
            if (backwardSegments != null)
            {
                foreach (SegmentF segment in backwardSegments)
                {
                    segment.Points.Clear();
                }
            }
            // Segments stay in place with no points; currentSegment and currentIndex are kept, so
            // new segments get higher indices.
        }

        /// <summary>
        /// Snapshot for undo: segments and points are copied into new objects, the copy gets a new
        /// Id from the constructor and Tag is not carried over. Since the points are new EditPointF
        /// objects, references taken from the original are not found in the copy by
        /// InsertPointAfter or RemovePointAfter.
        /// </summary>
        public object Clone()
        {
            var copyPointBoundary = new PointBoundary
            {
                Closed = this.Closed,
                color = this.color,
                Label = this.Label,
                PerformShading = this.PerformShading,
                ShadingColor = this.ShadingColor,
                HasNewWound = this.HasNewWound,
                backwardsAdd = this.backwardsAdd,
                currentIndex = this.currentIndex,
                Tag =  null,

                forwardSegments = this.CopySegments(this.forwardSegments),
                backwardSegments = this.CopySegments(this.backwardSegments),
            };
            // The copy's current segment is looked up by Index, because the original's reference
            // points into the old lists.
            SetCurrentSegment(copyPointBoundary);
            return copyPointBoundary;
        }

        /// <summary>
        /// Restores the settings and segments of state into this object while keeping its own Id.
        /// Segments are deep copied, so later edits here leave state intact for another revert; Tag
        /// is taken over by reference.
        /// </summary>
        public void RevertTo(PointBoundary state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            this.Closed = state.Closed;
            this.HasNewWound = state.HasNewWound;
            this.color = state.color;
            this.Label = state.Label;
            this.PerformShading = state.PerformShading;
            this.ShadingColor = state.ShadingColor;
            this.backwardsAdd = state.backwardsAdd;
            this.currentIndex = state.currentIndex;

            this.forwardSegments = this.CopySegments(state.forwardSegments);
            this.backwardSegments = this.CopySegments(state.backwardSegments);
            this.Tag = state.Tag;
            SetCurrentSegment(this);
        }

        /// <summary>
        /// Finds the newest segment as the largest Index across both lists; returns null when both
        /// are empty.
        /// </summary>
        private SegmentF FindHighestIndex()
        {
            SegmentF highestIndexSegment = null;
            if (forwardSegments != null)
            {
                foreach (SegmentF segment in forwardSegments)
                {
                    if (highestIndexSegment == null || segment.Index > highestIndexSegment.Index)
                    {
                        highestIndexSegment = segment;
                    }
                }
            }
            if (backwardSegments != null)
            {
                foreach (SegmentF segment in backwardSegments)
                {
                    if (highestIndexSegment == null || segment.Index > highestIndexSegment.Index)
                    {
                        highestIndexSegment = segment;
                    }
                }
            }
            return highestIndexSegment;
        }

        /// <summary>
        /// Euclidean distance, except that a negative X in either point gives double.MaxValue, so
        /// such a point never beats one with a finite distance in GetNearestPoint.
        /// </summary>
        private double GetDistanceBetween(PointF point1, PointF point2)
        {
            if (point1.X < 0 || point2.X < 0)
            {
                return double.MaxValue;
            }

            double deltaX = point1.X - point2.X;
            double deltaY = point1.Y - point2.Y;

            return Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
        }

        /// <summary>
        /// Each segment keeps its Index and each point is rebuilt with the same coordinates and
        /// IsGenerated flag. A null list gives an empty list, and a segment with null Points gives
        /// an empty segment.
        /// </summary>
        private List<SegmentF> CopySegments(List<SegmentF> segments)
        {
            var newSegments = new List<SegmentF>();
            if (segments == null)
            {
                return newSegments;
            }
            foreach (var segment in segments)
            {
                var newSegment = new SegmentF
                {
                    Points = new List<EditPointF>(),
                    Index = segment.Index,
                };

                if (segment.Points != null)
                {
                    foreach (var point in segment.Points)
                    {
                        var newPoint = new System.Drawing.PointF(point.Point.X, point.Point.Y);
                        var newEditPoint = new EditPointF(newPoint)
                        {
                            IsGenerated = point.IsGenerated
                        };
                        newSegment.Points.Add(newEditPoint);
                    }
                }
                newSegments.Add(newSegment);
            }
            return newSegments;
        }

        /// <summary>
        /// Points currentSegment at the segment numbered currentIndex - 1, checking forward
        /// segments before backward ones. Example: currentIndex 3 looks for Index 2; if
        /// RemoveLastSegment dropped that segment, nothing matches and currentSegment is left
        /// unchanged.
        /// </summary>
        private void SetCurrentSegment(PointBoundary pointBoundary)
        {
            int currentSegmentIndex = (pointBoundary.currentIndex <= 0) ? 0 : pointBoundary.currentIndex - 1;//Take the last index not the one ahead
            if (pointBoundary.forwardSegments != null &&
                pointBoundary.forwardSegments.Any((segmentF) => { return segmentF.Index == currentSegmentIndex; }))
            {
                pointBoundary.currentSegment = pointBoundary.forwardSegments.FirstOrDefault((segmentF) => { return segmentF.Index == currentSegmentIndex; });
            }
            else if (pointBoundary.backwardSegments != null &&
                pointBoundary.backwardSegments.Any((segmentF) => { return segmentF.Index == currentSegmentIndex; }))
            {
                pointBoundary.currentSegment = pointBoundary.backwardSegments.FirstOrDefault((segmentF) => { return segmentF.Index == currentSegmentIndex; });
            }
        }
    }
}
