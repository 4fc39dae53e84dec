/*
 * Splits a polygon along a straight line or along an open polyline given as a polygon, and can
 * also return the polygon with the two crossing points added to its outline. Each public entry
 * first finds the crossing points and gives up, returning an empty list or the unchanged polygon,
 * unless exactly two distinct points result. It then packs the points into tuples of (crossing
 * point, two points on the cutting line), which GetIntersects matches against each polygon edge.
 * InsertIntersectionVectors and GetPolygonVectors walk the outline edge by edge with those tuples,
 * inserting the crossings and dividing the vertices into two lists, and CreatePolygons turns the
 * lists into polygons and rejects self-intersecting ones. For polyline cuts, the cutting path is
 * clipped at the crossings and its inner vertices are spliced into the pieces; GetPolygonVectors
 * can reassign the Vertex list of the polygon it is given.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Silhouette.Processing.Experimental;

namespace Galtetec.Geometry
{
    /// <summary>
    ///     Splits polygons using cutting lines and polygons.
    /// </summary>
    /// <remarks>
    ///     The vertices for the resulting polygons will be copies of the one contained in the original polygon
    ///     or cutting polygon passed in
    /// </remarks>
    public class PolygonSplitter
    {
        /// <summary>
        ///     Cuts the specified original.
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="cuttingLine">The cutting line.</param>
        /// <returns></returns>
        public List<polygon> Cut( polygon original, line cuttingLine )
        {
            if( original == null )
            {
                throw new ArgumentNullException( nameof(original), "A polygon is required." );
            }

            // Only exactly two crossings can divide the polygon into two pieces. Zero, one or more
            // crossings give an empty list rather than an exception.
            var intersections = IntersectionUtility.GetLineIntersections( original, cuttingLine );
            if( intersections.Count != 2 )
            {
                return new List<polygon>();
            }

            // Both tuples carry the same two points on the line: the anchor point and the anchor
            // plus the ray. GetIntersects uses them to compute where any polygon edge meets the
            // line and compares that point with each stored crossing.
            var intersectionLines = new List<Tuple<vector, vector, vector>>();
            var cuttingLinePoint = cuttingLine.point;
            var cuttingLinePoint2 = cuttingLine.point + cuttingLine.ray;
            intersectionLines.Add( new Tuple<vector, vector, vector>( intersections.First(), cuttingLinePoint, cuttingLinePoint2 ) );
            intersectionLines.Add( new Tuple<vector, vector, vector>( intersections.Last(), cuttingLinePoint, cuttingLinePoint2 ) );

            // Always returns exactly two vertex lists. The call can also rotate original.Vertex,
            // and the inside-the-polygon branch below then reads the rotated order.
            var polygonsPointsList = GetPolygonVectors( original, intersectionLines );

            // The anchor and the point one ray length further are tested against the polygon. The
            // result of Intersection is cast to IntersectionResult, and On counts the same as
            // Inside.
            var rayStartIntersection = (IntersectionResult)original.Intersection( cuttingLinePoint );
            var rayEndIntersection = (IntersectionResult)original.Intersection( cuttingLinePoint2 );
            var rayStartInsideOrOnBoundary = rayStartIntersection == IntersectionResult.Inside || rayStartIntersection == IntersectionResult.On;
            var rayEndInsideOrOnBoundary = rayEndIntersection == IntersectionResult.Inside || rayEndIntersection == IntersectionResult.On;
            var insidePolygon = rayStartInsideOrOnBoundary && rayEndInsideOrOnBoundary;
            // When both defining points lie in or on the polygon, the first piece is rebuilt from
            // the full outline with the crossings inserted, instead of using the first list from
            // GetPolygonVectors; the second list is kept. Skip(1).Single() relies on
            // GetPolygonVectors returning exactly two lists.
            if( insidePolygon )
            {
                var internalVectors = InsertIntersectionVectors( original.Vertex, intersectionLines );
                var polygonVectors = polygonsPointsList.Skip( 1 ).Single();
                return CreatePolygons( new[] {internalVectors, polygonVectors} );
            }

            // Otherwise both lists from GetPolygonVectors become the result, each deduplicated and
            // checked for self-intersection by CreatePolygons.
            return CreatePolygons( polygonsPointsList );
        }

        /// <summary>
        ///     Cuts the specified polygon using a cutting line polygon.
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="cuttingLine">The cutting line.</param>
        /// <returns></returns>
        public List<polygon> Cut( polygon original, polygon cuttingLine )
        {
            if( original == null )
            {
                throw new ArgumentNullException( nameof(original), "A polygon is required." );
            }

            if( cuttingLine == null )
            {
                throw new ArgumentNullException( nameof(cuttingLine), "A cutting line polygon is required." );
            }

            // Each entry is one segment of the cutting polyline. If any segment crosses the
            // outline, segments before the first crossing and after the last are dropped and the
            // entering and leaving segments are clipped.
            var polygonIntersections = GetPolygonIntersections( original, cuttingLine );

            // Crossings from all segments are merged with Distinct, so a point reported by two
            // adjoining segments counts once under the vector type's equality.
            var intersections =
                polygonIntersections.Select( polygonIntersection => polygonIntersection.Intersections )
                    .SelectMany( vectors => vectors ).Distinct().ToList();

            // If the intersections are not equal to 2, assume that it's a standard intersection
            // when two lines cross over each other.
            if( intersections.Count != 2 )
            {
                return new List<polygon>();
            }

            // GetCuttingLines rebuilds the segment list from scratch, so its tuples use the
            // unclipped segment endpoints of the first and last crossing segments.
            var intersectionLines = GetCuttingLines( original, cuttingLine );

            // True only when the start and end of every kept segment pass original.OutsideOn.
            var polygonInsideCuttingLine = polygonIntersections.TrueForAll(
                intersection => original.OutsideOn( intersection.StartVector ) && original.OutsideOn( intersection.EndVector ) );

            if( polygonInsideCuttingLine )
            {
                List<polygon> polygons;
                // The helper returns false only when the clipped path has at most two distinct
                // points. In that case, or when polygonInsideCuttingLine is false, the general
                // path below runs.
                var canUpdateOriginal = CanUpdateOriginalAndCreateNewPolygon( original, intersectionLines, intersections, polygonIntersections,
                    out polygons );
                if( canUpdateOriginal == true )
                {
                    // A true result must come with exactly two polygons; anything else throws.
                    if( polygons == null || polygons.Count != 2 )
                    {
                        throw new InvalidOperationException(
                            "Failed to update the original polygon with the intersection vectors and create a new shape." );
                    }

                    return polygons;
                }
            }

            // General path: divide the outline into two vertex lists with the crossings inserted,
            // then splice in the polyline's interior vertices.
            var polygonsPointsList = GetPolygonVectors( original, intersectionLines );

            // Segments are ordered by SequenceNumber, so their endpoints follow the cutting path
            // in polyline order, from the entering crossing toward the leaving one.
            var insidePolygonIntersections =
                polygonIntersections.Select( result => result )
                    .Where( result => result.IsInsidePolygon )
                    .OrderBy( result => result.SequenceNumber ).ToList();
            var insidePolygonsVectors = new List<vector>();

            // Each segment adds both endpoints, so an inner polyline vertex appears twice here;
            // GetPolygonInternalVectors drops the repeats.
            foreach (var polygonIntersection in insidePolygonIntersections)
            {
                insidePolygonsVectors.Add( polygonIntersection.StartVector );
                insidePolygonsVectors.Add( polygonIntersection.EndVector );
            }

            // Only path points strictly between the two crossings remain.
            // InsertInternalVectorsIntoPolygons adds them to both lists, so each piece follows the
            // cutting path instead of a straight chord.
            var internalVectors = GetPolygonInternalVectors( insidePolygonsVectors, intersections );
            var polygons2 = InsertInternalVectorsIntoPolygons( internalVectors, polygonsPointsList, intersections );
            return CreatePolygons( polygons2 );
        }

        /// <summary>
        /// Returns the same polygon instance when the cutting polyline does not yield exactly two
        /// distinct crossings. Otherwise returns a new polygon whose vertex list is the outline
        /// with the crossings inserted in edge order.
        /// </summary>
        public polygon InsertIntersectionPoints( polygon polygon, polygon cuttingLine )
        {
            if( polygon == null )
            {
                throw new ArgumentNullException( nameof(polygon) );
            }

            if( cuttingLine == null )
            {
                throw new ArgumentNullException( nameof(cuttingLine) );
            }

            var polygonIntersections = GetPolygonIntersections( polygon, cuttingLine );

            // This query is deferred; the Count() call below runs it.
            var intersections =
                polygonIntersections.Select( polygonIntersection => polygonIntersection.Intersections )
                    .SelectMany( vectors => vectors ).Distinct();

            if( intersections.Count() != 2 )
            {
                return polygon;
            }

            var intersectionLines = GetCuttingLines( polygon, cuttingLine );
            var vectors2 = InsertIntersectionVectors( polygon.Vertex, intersectionLines );
            return new polygon( vectors2 );
        }

        /// <summary>
        /// Works like the polyline overload but for a single line: it returns the unchanged
        /// instance unless there are exactly two crossings, and otherwise a new polygon with both
        /// crossings inserted.
        /// </summary>
        public polygon InsertIntersectionPoints( polygon polygon, line line )
        {
            if( polygon == null )
            {
                throw new ArgumentNullException( nameof(polygon) );
            }

            var intersections = IntersectionUtility.GetLineIntersections( polygon, line );
            if( intersections.Count != 2 )
            {
                return polygon;
            }

            var intersectionLines = GetIntersectionLines( line, intersections );
            var vectors2 = InsertIntersectionVectors( polygon.Vertex, intersectionLines );
            return new polygon( vectors2 );
        }

        /// <summary>
        ///     Gets the polygon intersections.
        /// </summary>
        /// <param name="polygon">The polygon.</param>
        /// <param name="cuttingLine">The cutting line.</param>
        /// <returns></returns>
        private List<PolygonIntersection> GetPolygonIntersections( polygon polygon, polygon cuttingLine )
        {
            // Builds one entry per polyline segment and, if any segment crosses the outline, trims
            // and clips the entries so the kept ones describe the part of the path running through
            // the polygon. Every kept entry is marked IsInsidePolygon.
            var polygonIntersections = BuildPolygonIntersections( polygon, cuttingLine );

            // If nothing crosses, the raw untrimmed list is returned and IsInsidePolygon is left
            // at its initial value.
            var noIntersections = polygonIntersections.All( item => item.HasIntersections == false );
            if( noIntersections )
            {
                return polygonIntersections;
            }

            // After trimming, the first entry is the first segment with a crossing, so the switch
            // below never sees zero crossings.
            RemoveItemsOutsideOfPolygon( polygonIntersections );

            var isFirstPolygon = true;
            PolygonIntersection previousPolygonIntersection = null;

            foreach (var item in polygonIntersections)
            {
                var intersections = item.Intersections;

                if( isFirstPolygon )
                {
                    // Entering segment: with one crossing it now starts at that crossing, e.g.
                    // segment (-1,2)->(2,2) crossing at (0,2) becomes (0,2)->(2,2). With two
                    // crossings it is cut down to the chord between them. Any other count throws.
                    switch( intersections.Count )
                    {
                        case 1:
                            item.StartVector = intersections.First();
                            break;
                        case 2:
                            item.StartVector = intersections.First();
                            item.EndVector = intersections.Last();
                            break;
                        default:
                            throw new InvalidOperationException(
                                "Invalid first polygon intersection instance detected.  It has no intersections." );
                    }

                    isFirstPolygon = false;
                }
                else
                {
                    // Later segments change only when they report exactly one crossing; segments
                    // with zero or two crossings keep their endpoints.
                    var singleIntersection = intersections.Count == 1;
                    if( singleIntersection )
                    {
                        // The clip is skipped only when the previous segment is degenerate (start
                        // nearly equal to end) and also ends where this one starts. Otherwise this
                        // segment becomes previous end to its crossing, so the leaving segment
                        // stops at the boundary.
                        if( !VectorUtility.AreVectorsNearlyEqual( previousPolygonIntersection.StartVector,
                            previousPolygonIntersection.EndVector ) ||
                            !VectorUtility.AreVectorsNearlyEqual( previousPolygonIntersection.EndVector, item.StartVector ) )
                        {
                            item.StartVector = previousPolygonIntersection.EndVector;
                            item.EndVector = intersections.First();
                        }
                    }
                }

                // All kept entries are marked, including middle segments without a crossing; the
                // general Cut path filters on this flag.
                item.IsInsidePolygon = true;
                previousPolygonIntersection = item;
            }

            return polygonIntersections;
        }

        /// <summary>
        ///     Inserts the internal vectors into polygons.
        /// </summary>
        /// <param name="internalVectors">The internal vectors.</param>
        /// <param name="polygonVectors">The polygon vectors.</param>
        /// <param name="intersections">The intersections.</param>
        /// <returns></returns>
        private List<List<vector>> InsertInternalVectorsIntoPolygons( List<vector> internalVectors,
            List<List<vector>> polygonVectors, List<vector> intersections )
        {
            // With no interior path vertices, the lists from GetPolygonVectors are already
            // complete.
            if( !internalVectors.Any() )
            {
                return polygonVectors;
            }

            // The crossings are looked up with IndexOf, which uses exact equality, so they must be
            // the same values that were inserted into the lists.
            var startIntersection = intersections.First();
            var endIntersection = intersections.Last();

            for( var index = 0; index < polygonVectors.Count; index++ )
            {
                var polygon = polygonVectors[index];
                var actualStartIndex = polygon.IndexOf( startIntersection );
                var actualEndIndex = polygon.IndexOf( endIntersection );

                switch( index )
                {
                    // First list: the interior vertices go right after whichever crossing comes
                    // first. If the end crossing precedes the start, the path is reversed for the
                    // insert. Example: [a,E,b,S] with interior [p,q] gives [a,E,q,p,b,S].
                    case 0:
                        var orderedList = new List<int>
                                          {
                                              actualStartIndex,
                                              actualEndIndex
                                          }.OrderBy( index1 => index1 ).ToList();
                        var reverseTraversal = actualEndIndex < actualStartIndex;
                        if( reverseTraversal )
                        {
                            internalVectors.Reverse();
                        }

                        polygon.InsertRange( orderedList[0] + 1, internalVectors );
                        if( reverseTraversal )
                        {
                            // The reversal is undone because the same list object is inserted
                            // again into the second list.
                            internalVectors.Reverse();
                        }

                        break;
                    default:
                        // A two-point second list is the bare cut from the start crossing to the
                        // end crossing. It gets the interior path between them, and the method
                        // returns at once; any other two-point list throws.
                        if( polygon.Count == 2 )
                        {
                            if( VectorUtility.AreVectorsNearlyEqual( polygon.First(), startIntersection ) &&
                                VectorUtility.AreVectorsNearlyEqual( polygon.Last(), endIntersection ) )
                            {
                                polygon.InsertRange( 1, internalVectors );
                                return polygonVectors;
                            }

                            throw new InvalidOperationException(
                                "Polygon with 2 vectors detected which are not the first intersection and the last intersection." );
                        }

                        // For the second list the path runs from the end crossing back toward the
                        // start, so it is reversed when start comes first. This reversal is not
                        // undone and changes the list passed in.
                        if( actualStartIndex < actualEndIndex )
                        {
                            internalVectors.Reverse();
                        }

                        // End crossing at index 0 and start crossing last means the closing edge
                        // is the cut. The path is appended at the end, which lies between them
                        // once the outline wraps around.
                        if( actualEndIndex == 0 && actualStartIndex == (polygon.Count - 1) )
                        {
                            polygon.AddRange( internalVectors );
                        }
                        else
                        {
                            // Otherwise the path goes right after the end crossing; if the end
                            // crossing is absent, nothing is inserted.
                            var insertIndex = polygon.IndexOf( endIntersection );
                            if( insertIndex != -1 )
                            {
                                polygon.InsertRange( insertIndex + 1, internalVectors );
                            }
                        }

                        break;
                }
            }

            return polygonVectors;
        }

        /// <summary>
        ///     Gets the cutting lines.
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="cuttingLine">The cutting line.</param>
        /// <returns></returns>
        private IReadOnlyCollection<Tuple<vector, vector, vector>> GetCuttingLines( polygon original, polygon cuttingLine )
        {
            var intersectionLines = new List<Tuple<vector, vector, vector>>();
            // Builds the (crossing, segment start, segment end) tuples from raw, unclipped
            // segments, so GetIntersects tests outline edges against the full lines of the
            // entering and leaving segments.
            var polygonIntersections = BuildPolygonIntersections( original, cuttingLine );
            // First and Last throw if no segment crosses; the callers reach here only after
            // finding two distinct crossings.
            var firstIntersection = polygonIntersections.First( item => item.HasIntersections );
            var lastIntersection = polygonIntersections.Last( item => item.HasIntersections );

            // One segment holding both crossings gives two tuples on the same line, like the
            // straight-line Cut. Otherwise the first crossing of the first crossing segment and
            // the first crossing of the last crossing segment are used.
            if( firstIntersection == lastIntersection )
            {
                intersectionLines.Add( new Tuple<vector, vector, vector>( firstIntersection.Intersections[0],
                    firstIntersection.StartVector, firstIntersection.EndVector ) );
                intersectionLines.Add( new Tuple<vector, vector, vector>( firstIntersection.Intersections[1],
                    firstIntersection.StartVector, firstIntersection.EndVector ) );
            }
            else
            {
                intersectionLines.Add( new Tuple<vector, vector, vector>( firstIntersection.Intersections[0],
                    firstIntersection.StartVector, firstIntersection.EndVector ) );
                intersectionLines.Add( new Tuple<vector, vector, vector>( lastIntersection.Intersections[0], lastIntersection.StartVector,
                    lastIntersection.EndVector ) );
            }

            return intersectionLines;
        }

        /// <summary>
        ///     Gets the polygon internal vectors.
        /// </summary>
        /// <param name="insidePolygonsVectors">The inside polygons vectors.</param>
        /// <param name="intersections">The intersections.</param>
        /// <returns></returns>
        private List<vector> GetPolygonInternalVectors( IReadOnlyList<vector> insidePolygonsVectors,
            IReadOnlyList<vector> intersections )
        {
            // Scans the path points in order and keeps those strictly between the two crossings.
            // Points nearly equal to the first crossing are skipped, the scan stops at the first
            // point nearly equal to the second, and near-duplicates are dropped. Example: [I0, V1,
            // V1, V2, V2, I1] gives [V1, V2].
            var internalVectors = new List<vector>();
            foreach (var insidePolygonVector in insidePolygonsVectors)
            {
                var equalsStart = VectorUtility.AreVectorsNearlyEqual( intersections[0], insidePolygonVector );
                if( equalsStart )
                {
                    continue;
                }

                var equalsEnd = VectorUtility.AreVectorsNearlyEqual( intersections[1], insidePolygonVector );
                if( equalsEnd )
                {
                    break;
                }

                var localInsidePolygonVector = insidePolygonVector;
                var exists = internalVectors.Any( v => VectorUtility.AreVectorsNearlyEqual( v, localInsidePolygonVector ) );
                if( !exists )
                {
                    internalVectors.Add( insidePolygonVector );
                }
            }

            return internalVectors;
        }

        /// <summary>
        ///     Gets the polygon vectors.
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="intersectionLines">The intersection lines.</param>
        /// <returns></returns>
        private List<List<vector>> GetPolygonVectors( polygon original,
            IReadOnlyCollection<Tuple<vector, vector, vector>> intersectionLines )
        {
            // Divides the outline into two vertex lists along the two crossings by walking the
            // edges in order. firstPolygonCreation says which list receives the next vertex. The
            // result always holds exactly two lists, the first list first.
            var polygons = new List<List<vector>>();
            var firstPolygonVector = new List<vector>();
            var lastPolygonVectors = new List<vector>();
            var firstPolygonCreation = true;
            // skip is always index + 1, the index of the edge's end vertex.
            var skip = 0;

            // Distinct matters when both tuples hold the same point; in that case start and end
            // are the same value.
            var intersectedVectors =
                intersectionLines.Select( intersectionLine => intersectionLine.Item1 ).Distinct().ToList();
            var startIntersection = intersectedVectors.First();
            var endIntersection = intersectedVectors.Last();

            var orderedVectors = InsertIntersectionVectors( original.Vertex, intersectionLines );
            var actualStartIndex = orderedVectors.IndexOf( startIntersection );
            var actualEndIndex = orderedVectors.IndexOf( endIntersection );

            // Both outline arcs between the crossings are framed by the crossings and measured
            // with VectorUtility.CalculateDistance. The two Between calls differ only in their
            // boolean argument.
            var minIndex = Math.Min( actualStartIndex, actualEndIndex );
            var reverseScansSmallerPolygon = actualStartIndex > actualEndIndex;
            var list1 = orderedVectors.Between( startIntersection, endIntersection );
            var list2 = orderedVectors.Between( startIntersection, endIntersection, false );
            list1.Insert( 0, startIntersection );
            list1.Insert( list1.Count, endIntersection );
            list2.Insert( 0, startIntersection );
            list2.Insert( list2.Count, endIntersection );
            var list1Distance = VectorUtility.CalculateDistance( list1 );
            var list2Distance = VectorUtility.CalculateDistance( list2 );

            // Rotation happens when the start crossing comes after the end crossing in the ordered
            // list and the second arc is longer, or when it does not and the second arc is
            // shorter.
            var reOrderForSmallerPolygon =
                (reverseScansSmallerPolygon && list2Distance > list1Distance) ||
                (!reverseScansSmallerPolygon && list2Distance < list1Distance);
            if( reOrderForSmallerPolygon )
            {
                // minIndex is an index into the list with crossings inserted, reduced modulo the
                // original vertex count. The rotated list is assigned back to the caller's
                // polygon.
                original.Vertex = original.Vertex.Shift( original.Vertex[minIndex % original.Vertex.Count] );
            }

            // Example with no rotation: square (0,0),(4,0),(4,4),(0,4), with S=(2,0) found on edge
            // 0-1 and E=(2,4) on edge 2-3. Edge 0 adds (0,0) to the first list and S to both, then
            // switches to the second list. Edge 1 adds (4,0). Edge 2 adds (4,4) and E, and
            // switches back. (0,4) joins the first list. Result: [(0,0),S,E,(0,4)] and
            // [S,(4,0),(4,4),E].
            for( var index = 0; index < original.Vertex.Count; index++ )
            {
                var current = original.Vertex[index];
                var goNext = false;
                vector nextVector = new vector();
                var isFirstPoint = index == 0;
                ++skip;

                // Is there another point after this one that we can use as a cutting line?
                if( skip < original.Vertex.Count )
                {
                    nextVector = original.Vertex[skip];
                    goNext = true;
                }

                // Retrieve all intersections for the current cutline
                if( goNext )
                {
                    var intersects = GetIntersects( current, nextVector, intersectionLines );
                    if( intersects.Any() )
                    {
                        // The cutting line splits the polygon into two pieces and we have intersections with the original polygon
                        if( intersects.Count == 2 )
                        {
                            // This point represents the closest intersection
                            firstPolygonVector.Add( current );
                            // An edge carrying both crossings splits off the whole cut at once.
                            // The first list takes this vertex, both crossings nearest first, and
                            // every later vertex; the second list is just the two crossings.
                            var orderedIntersections = intersects.OrderClosestToPoint( current );
                            firstPolygonVector.AddRange( orderedIntersections );
                            firstPolygonVector.AddRange( original.Vertex.Skip( index + 1 ) );
                            lastPolygonVectors.AddRange( intersects );
                            break;
                        }

                        // Exactly one crossing lies on this edge; the current vertex goes to
                        // whichever list is being built.
                        var vector = intersects[0];
                        if( firstPolygonCreation )
                        {
                            if( !firstPolygonVector.Contains( current ) )
                            {
                                firstPolygonVector.Add( current );
                            }
                        }
                        else
                        {
                            if( !lastPolygonVectors.Contains( current ) )
                            {
                                lastPolygonVectors.Add( current );
                            }
                        }

                        // Is this an ending point for a polygon
                        if( DoubleUtility.NearlyEqual( current.x, vector.x ) && DoubleUtility.NearlyEqual( current.y, vector.y ) )
                        {
                            // Keep building the first polygon only when this is the first point
                            firstPolygonCreation &= isFirstPoint;

                            // Do we have all the intersections, if so we have a point we have to return
                            var intersectionExistsInBothLists =
                                intersectedVectors.Count( intersectionVector => lastPolygonVectors.Contains( intersectionVector ) );
                            // When the vertex itself lies on the cut, the first list keeps
                            // receiving vertices only for vertex 0. Once the second list holds
                            // every crossing it is complete, so later vertices return to the first
                            // list.
                            if( intersectionExistsInBothLists == intersectedVectors.Count )
                            {
                                firstPolygonCreation = true;
                            }
                        }
                        else
                        {
                            // add one point to new polygon, but not the original polygon
                            if( !firstPolygonVector.Contains( vector ) )
                            {
                                // A crossing inside the edge belongs to both pieces. After it, the
                                // second list receives vertices until it holds both crossings.
                                firstPolygonVector.Add( vector );
                            }

                            if( !lastPolygonVectors.Contains( vector ) )
                            {
                                lastPolygonVectors.Add( vector );
                            }

                            firstPolygonCreation = false;

                            var intersectionExistsInBothLists =
                                intersectedVectors.Count( intersectionVector => lastPolygonVectors.Contains( intersectionVector ) );
                            if( intersectionExistsInBothLists == intersectedVectors.Count )
                            {
                                firstPolygonCreation = true;
                            }
                        }
                    }
                    else
                    {
                        // we have vectors left in the original polygon, so orientation is unknown yet
                        if( firstPolygonCreation )
                        {
                            if( !firstPolygonVector.Contains( current ) )
                            {
                                firstPolygonVector.Add( current );
                            }
                        }
                        else
                        {
                            if( !lastPolygonVectors.Contains( current ) )
                            {
                                lastPolygonVectors.Add( current );
                            }
                        }
                    }
                }
                // There is no next vector, so let's make a last cut
                else
                {
                    // Last vertex: it joins the first list if the second list is already complete,
                    // otherwise the second list.
                    var intersectionExistsInBothLists =
                        intersectedVectors.Count( intersectionVector => lastPolygonVectors.Contains( intersectionVector ) );
                    if( intersectionExistsInBothLists == intersectedVectors.Count )
                    {
                        // we have all intersections, so no need to add all points
                        firstPolygonVector.Add( current );
                    }
                    else
                    {
                        lastPolygonVectors.Add( current );
                    }

                    var current1 = current;
                    var first = original.Vertex.First();
                    // The closing edge, from the last vertex back to vertex 0, is tested for
                    // crossings too.
                    var intersects = GetIntersects( current1, first, intersectionLines );

                    // This is the endpoint
                    if( !intersects.Any() )
                    {
                        break;
                    }

                    // Both crossings on the closing edge: Skip(index + 1) is empty here because
                    // index is the last vertex, and the second list is replaced by the two
                    // crossings alone.
                    if( intersects.Count == 2 )
                    {
                        if( !firstPolygonVector.Contains( current ) )
                        {
                            firstPolygonVector.Add( current );
                        }

                        var orderedIntersections = intersects.OrderClosestToPoint( current );
                        firstPolygonVector.AddRange( orderedIntersections );
                        firstPolygonVector.AddRange( original.Vertex.Skip( index + 1 ) );
                        lastPolygonVectors.Clear();
                        lastPolygonVectors.AddRange( intersects );
                        break;
                    }

                    // Each crossing on the closing edge goes into both lists if absent. The walk
                    // always ends at the last vertex.
                    foreach (var vector1 in intersects)
                    {
                        if( !firstPolygonVector.Contains( vector1 ) )
                        {
                            firstPolygonVector.Add( vector1 );
                        }

                        if( !lastPolygonVectors.Contains( vector1 ) )
                        {
                            lastPolygonVectors.Add( vector1 );
                        }
                    }

                    break;
                }
            }

            polygons.Add( firstPolygonVector );
            polygons.Add( lastPolygonVectors );

            return polygons;
        }

        /// <summary>
        ///     Gets the intersects.
        /// </summary>
        /// <param name="fromVector">From vector.</param>
        /// <param name="toVector">To vector.</param>
        /// <param name="intersectionLines">The intersection lines.</param>
        /// <returns></returns>
        private List<vector> GetIntersects( vector fromVector, vector toVector,
            IReadOnlyCollection<Tuple<vector, vector, vector>> intersectionLines )
        {
            // Returns the stored crossing points that lie on the edge from fromVector to toVector,
            // at most one per distinct computed point. The stored vectors are returned rather than
            // the computed PointF, so later Contains and IndexOf checks match exactly.
            var foundIntersects = new List<vector>();
            var intersectionPoints = new List<PointF>();
            foreach (var intersectionLine in intersectionLines)
            {
                var intersection = intersectionLine.Item1;
                var intersectionLinePoint1 = intersectionLine.Item2;
                var intersectionLinePoint2 = intersectionLine.Item3;

                var intersectingPoint = IntersectionUtility.GetIntersectingPoint( fromVector, toVector, intersectionLinePoint1, intersectionLinePoint2 );
                // PointF.Empty from GetIntersectingPoint is taken as no crossing and skipped.
                if( intersectingPoint == PointF.Empty )
                {
                    continue;
                }

                // A computed point is recorded only after it matches a stored crossing. So when
                // both tuples share one line, a first tuple that does not match does not hide the
                // second.
                if( intersectionPoints.Contains( intersectingPoint ) )
                {
                    continue;
                }

                // The computed point must match the stored crossing within 0.000001 in both
                // coordinates.
                if( DoubleUtility.NearlyEqual( intersectingPoint.X, intersection.x, 0.000001f ) &&
                    DoubleUtility.NearlyEqual( intersectingPoint.Y, intersection.y, 0.000001f ) )
                {
                    foundIntersects.Add( intersection );
                    intersectionPoints.Add( intersectingPoint );
                }
            }

            return foundIntersects;
        }

        /// <summary>
        ///     Removes the items outside of polygon.
        /// </summary>
        /// <param name="polygonIntersections">The polygon intersections.</param>
        /// <exception cref="InvalidOperationException">Unable to find intersections in polygon intersections list.</exception>
        private void RemoveItemsOutsideOfPolygon( List<PolygonIntersection> polygonIntersections )
        {
            // Keeps only the entries from the first through the last segment with a crossing, e.g.
            // crossings in entries 1 and 3 of five leave entries 1 to 3. Throws when no entry has
            // crossings.
            var firstIntersectionWithIntersection =
                polygonIntersections.FirstOrDefault( polygonIntersection => polygonIntersection.HasIntersections );
            var lastIntersectionWithIntersection =
                polygonIntersections.LastOrDefault( polygonIntersection => polygonIntersection.HasIntersections );

            var firstIndex = polygonIntersections.IndexOf( firstIntersectionWithIntersection );
            var lastIndex = polygonIntersections.IndexOf( lastIntersectionWithIntersection );

            if( firstIndex <= -1 || lastIndex <= -1 )
            {
                throw new InvalidOperationException( "Unable to find intersections in polygon intersections list." );
            }

            // Removing from the back keeps the indices still to be visited valid.
            for( var index = polygonIntersections.Count - 1; index >= 0; index-- )
            {
                if( index < firstIndex || index > lastIndex )
                {
                    polygonIntersections.RemoveAt( index );
                }
            }
        }

        /// <summary>
        ///     Builds the polygon intersections.
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="cuttingLine">The cutting line.</param>
        /// <returns></returns>
        private List<PolygonIntersection> BuildPolygonIntersections( polygon original, polygon cuttingLine )
        {
            // Creates one entry per consecutive vertex pair of the cutting polygon, treating it as
            // an open polyline with no closing edge. Four vertices give three entries with
            // SequenceNumber 1 to 3. Each line is the segment start plus the ray to the next
            // vertex.
            var skip = 0;

            var polygonIntersections = new List<PolygonIntersection>();
            foreach (var current in cuttingLine.Vertex)
            {
                var goNext = false;
                var next = new vector();
                ++skip;

                if( skip < cuttingLine.Vertex.Count )
                {
                    next = cuttingLine.Vertex[skip];
                    goNext = true;
                }

                if( goNext == false )
                {
                    break;
                }

                var rayX = next.x - current.x;
                var rayY = next.y - current.y;
                var ray = new vector( rayX, rayY );
                var line = new line( current, ray );

                // A null result is replaced with an empty list, so Intersections is never null in
                // the entries.
                var intersections = IntersectionUtility.GetLineIntersections( original, line ) ?? new List<vector>();

                var polygonIntersection = new PolygonIntersection
                                          {
                                              Intersections = intersections,
                                              Line = line,
                                              SequenceNumber = skip,
                                              StartVector = current,
                                              EndVector = next
                                          };

                polygonIntersections.Add( polygonIntersection );
            }

            return polygonIntersections;
        }

        /// <summary>
        /// Removes repeated vertices from each list with Distinct, including the repeats that
        /// InsertIntersectionVectors and GetPolygonVectors can add. Throws if any resulting polygon
        /// reports SelfIntersecting.
        /// </summary>
        private static List<polygon> CreatePolygons( IEnumerable<List<vector>> polygonVectors )
        {
            var polygons =
                polygonVectors.Select( polygonVector => new polygon( polygonVector.Distinct().ToList() ) ).ToList();
            var anySelfIntersections = polygons.Any( polygon => polygon.SelfIntersecting );
            if( anySelfIntersections )
            {
                throw new InvalidOperationException( "Self intersecting polygon generated." );
            }

            return polygons;
        }

        /// <summary>
        ///     Inserts the intersection vectors.
        /// </summary>
        /// <param name="polygonVectors">The polygon vectors.</param>
        /// <param name="intersectionLines">The intersection lines.</param>
        /// <returns></returns>
        private List<vector> InsertIntersectionVectors( IReadOnlyList<vector> polygonVectors,
            IReadOnlyCollection<Tuple<vector, vector, vector>> intersectionLines )
        {
            // Returns the outline with each crossing inserted after the vertex that starts its
            // edge, walking the edges in order and then the closing edge. With S on edge 0-1 and E
            // on edge 2-3 of the square (0,0),(4,0),(4,4),(0,4), the result is
            // [(0,0),S,(4,0),(4,4),E,(0,4)].
            var results = new List<vector>();
            var skip = 0;

            var intersectedVectors =
                intersectionLines.Select( intersectionLine => intersectionLine.Item1 ).Distinct().ToList();

            for( var index = 0; index < polygonVectors.Count; index++ )
            {
                var goNext = false;
                var current = polygonVectors[index];
                var next = new vector();
                results.Add( current );
                ++skip;

                if( skip < polygonVectors.Count )
                {
                    next = polygonVectors[skip];
                    goNext = true;
                }

                if( goNext )
                {
                    var intersects = GetIntersects( current, next, intersectionLines );
                    if( intersects.Any() )
                    {
                        if( intersects.Count == 2 )
                        {
                            // The next intersection has been found, so add vector for current vertex
                            results.Add( current );

                            // When one edge carries both crossings, they go in nearest-first
                            // order, the remaining vertices follow unchanged, and the walk stops.
                            // The repeated current vertex is removed by the final Distinct.
                            var orderedIntersections = intersects.OrderClosestToPoint( current );

                            results.AddRange( orderedIntersections );
                            results.AddRange( polygonVectors.Skip( index + 1 ) );
                            break;
                        }

                        // With at most two tuples, an edge reports one or two crossings, so
                        // Single() here sees exactly one.
                        results.Add( intersects.Single() );
                    }
                }
                else
                {
                    // On the last vertex, the closing edge is checked only if some crossing is
                    // still missing from the result.
                    var intersectionExistsInBothLists =
                        intersectedVectors.Count( intersectionVector => results.Contains( intersectionVector ) );
                    if( intersectionExistsInBothLists == intersectedVectors.Count )
                    {
                        continue;
                    }

                    var current1 = current;
                    var first = polygonVectors.First();
                    var intersects = GetIntersects( current1, first, intersectionLines );

                    // The next intersection has been found, so add vector for current vertex
                    if( intersects.Any() )
                    {
                        var orderedIntersections = intersects.OrderClosestToPoint( current );
                        results.AddRange( orderedIntersections );
                    }
                }
            }

            // Distinct removes repeats, such as the current vertex added twice above or a crossing
            // that coincides with a vertex.
            return results.Distinct().ToList();
        }

        /// <summary>
        /// Builds the two pieces for a polyline whose clipped path has more than two points. The
        /// first piece is always the full outline with the crossings inserted; the second is the
        /// path closed by the outline vertices between the crossings. Returns false with an empty
        /// list only when the path has two points or fewer, and true otherwise.
        /// </summary>
        private bool CanUpdateOriginalAndCreateNewPolygon( polygon original, IReadOnlyCollection<Tuple<vector, vector, vector>> intersectionLines,
            List<vector> intersections, List<PolygonIntersection> polygonIntersections, out List<polygon> polygons )
        {
            // This function will only work under the following conditions:
            //  Line one and two, cut the polygon neatly in two even if one or both lines goes outside the polygon on either side
            //  They do not have to cross each other

            var orderedVectors = InsertIntersectionVectors( original.Vertex, intersectionLines );

            // Create last polygon with polygon
            var lastPolygonVectors = new List<vector>();
            // Segment endpoints, in order and without repeats, give the cutting path as clipped by
            // GetPolygonIntersections.
            foreach (var intersection in polygonIntersections)
            {
                if( lastPolygonVectors.Contains( intersection.StartVector ) == false )
                {
                    lastPolygonVectors.Add( intersection.StartVector );
                }

                if( lastPolygonVectors.Contains( intersection.EndVector ) == false )
                {
                    lastPolygonVectors.Add( intersection.EndVector );
                }
            }

            // A path of two points or fewer has no bend, and the caller falls back to the general
            // split.
            if( lastPolygonVectors.Count <= 2 )
            {
                polygons = new List<polygon>();
                return false;
            }

            var intersection1 = intersections.First();
            var intersection2 = intersections.Last();

            // Prepare link lists
            var orderedPolygonCircularLinkedList = new CircularLinkedList<vector>( lastPolygonVectors );
            // Circular lists give wrap-around neighbours, so a node at either end of a list still
            // has a previous and a next node.
            var orderedVectorsCircularLinkedList = new CircularLinkedList<vector>( orderedVectors );

            // Initialize linked list items
            var firstIntersectionNode = orderedVectorsCircularLinkedList.Find( intersection1 );
            var prevVector = orderedVectorsCircularLinkedList.PreviousOrLast( firstIntersectionNode );
            var nextVector = orderedVectorsCircularLinkedList.NextOrFirst( firstIntersectionNode );

            var polygonIntersectionNode = orderedPolygonCircularLinkedList.Find( intersection1 );
            var polygonNextVector = orderedPolygonCircularLinkedList.NextOrFirst( polygonIntersectionNode );

            // Determine scan direction for porting polygon
            var endIntersectionNode = orderedPolygonCircularLinkedList.Find( intersection2 );
            var orderedPolygonVectorsIntersectionNode = orderedVectorsCircularLinkedList.Find( intersection2 );
            var polygonPrevVector = orderedPolygonCircularLinkedList.PreviousOrLast( endIntersectionNode );
            var tempIntersectionNext = orderedVectorsCircularLinkedList.PreviousOrLast( orderedPolygonVectorsIntersectionNode );
            var tempIntersectionPrev = orderedVectorsCircularLinkedList.NextOrFirst( orderedPolygonVectorsIntersectionNode );

            // The turn from GetTurn is compared with the turns formed at intersection2 by the path
            // point before it and each of intersection2's outline neighbours: the one before it
            // (clockwiseTurn) and the one after it (counterClockwiseTurn). scanClockwise is true
            // only on a match with clockwiseTurn.
            var turn = TurnUtility.GetTurn( lastPolygonVectors, intersection2, intersection1, polygonNextVector.Value, prevVector.Value,
                nextVector.Value );
            var clockwiseTurn = TurnUtility.CalculateTurn( polygonPrevVector.Value, intersection2, tempIntersectionNext.Value );
            var counterClockwiseTurn = TurnUtility.CalculateTurn( polygonPrevVector.Value, intersection2, tempIntersectionPrev.Value );

            var scanClockwise = false;
            if( turn == clockwiseTurn )
            {
                scanClockwise = true;
            }
            else if( turn == counterClockwiseTurn )
            {
                scanClockwise = false;
            }

            // The outline vertices between intersection2 and intersection1 are appended to the
            // path; scanClockwise selects the call with the false argument.
            var betweenList1 = scanClockwise ? orderedVectors.Between( intersection2, intersection1, false ) :
                orderedVectors.Between( intersection2, intersection1 );

            // A copy of the bare path is kept for the second attempt below.
            var betweenList2 = new List<vector>( lastPolygonVectors );
            lastPolygonVectors.AddRange( betweenList1 );

            var firstPolygon = new polygon( orderedVectors );
            var lastPolygon = new polygon( lastPolygonVectors );

            // Check if second list fits inside the first one
            var relativeIntersectionTest = lastPolygon.Intersection( firstPolygon, true );

            // If the path-plus-arc polygon, tested against the full outline, gives OutsideOn, it
            // is accepted. Otherwise the other Between variant is appended to the saved path copy,
            // and that result is returned without a further test.
            if( relativeIntersectionTest == IntersectionType.OutsideOn )
            {
                polygons = CreatePolygons( new[] {orderedVectors, lastPolygonVectors} );
                return true;
            }

            if( !scanClockwise )
            {
                betweenList1 = orderedVectors.Between( intersection2, intersection1, false );
            }
            else
            {
                betweenList1 = orderedVectors.Between( intersection2, intersection1 );
            }

            betweenList2.AddRange( betweenList1 );

            polygons = CreatePolygons( new[] {orderedVectors, betweenList2} );
            return true;
        }

        /// <summary>
        /// Builds the same tuples as the straight-line Cut: the first and last crossing, each
        /// paired with the line's anchor and the anchor plus the ray.
        /// </summary>
        private static List<Tuple<vector, vector, vector>> GetIntersectionLines( line cuttingLine, List<vector> intersectionVectors )
        {
            var intersectionLines = new List<Tuple<vector, vector, vector>>();
            var cuttingLinePoint = cuttingLine.point;
            var cuttingLinePoint2 = cuttingLine.point + cuttingLine.ray;

            intersectionLines.Add( new Tuple<vector, vector, vector>( intersectionVectors.First(), cuttingLinePoint, cuttingLinePoint2 ) );
            intersectionLines.Add( new Tuple<vector, vector, vector>( intersectionVectors.Last(), cuttingLinePoint, cuttingLinePoint2 ) );
            return intersectionLines;
        }
    }
}
