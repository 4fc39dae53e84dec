/*
 * Holds every boundary of one scan in a flat list and derives parent and child links and
 * validation errors from the polygon geometry whenever that list changes. AddBoundary,
 * ReplaceBoundary and DeleteBoundary edit the list and then call RebuildModel. RebuildModel clears
 * all links and errors, checks self-intersection, classifies each boundary against the others with
 * ClassifyBoundary, and then runs the nesting, tissue, wound-area and child-error checks in that
 * order. All checks record through SetError into three shared, deduplicated lists, and the Error
 * property reduces them to one value. Point queries choose boundaries by squared distance and
 * point-in-polygon results, while FindIntersections and Cut work from a two-point line or a
 * polygon; Cut returns changed and new boundaries without adding them to the list or rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galtetec.Geometry;
using Silhouette.Processing.Utility;
// File that contains all boundaries for a given scan

namespace Silhouette.Processing.SurfaceModelling
{
    public class ScanBoundaryModel
    {
        /// <summary>
        /// The owned, flat list of boundaries. Children and Parents links are recomputed from it on
        /// every rebuild, and its order breaks ties in the distance queries and affects which
        /// parents CheckForChildErrors reaches.
        /// </summary>
        private List<ModelBoundary> modelBoundaries = new List<ModelBoundary>();
        /// <summary>
        /// Each boundary that received at least one error in the last rebuild, listed once; only
        /// SetError adds to it.
        /// </summary>
        private List<ModelBoundary> errorsInModelBoundaries = new List<ModelBoundary>();
        /// <summary>
        /// Distinct error kinds found across the whole model in the last rebuild; an empty list
        /// means the edit methods report success.
        /// </summary>
        private List<BoundaryError> errors = new List<BoundaryError>();

        /// <summary>
        /// These properties hand out the live lists, so changes made through them skip RebuildModel
        /// and leave links and errors stale until the next rebuild.
        /// </summary>
        public List<ModelBoundary> ModelBoundaries => modelBoundaries;

        public List<ModelBoundary> ErrorsInModelBoundaries => errorsInModelBoundaries;

        public List<BoundaryError> Errors => errors;

        /// <summary>
        /// Reduces the error list to one value. It returns None when the list is empty and
        /// WoundAreaIncreased whenever that is present. Otherwise it returns the first
        /// BoundaryError field, in reflection order, that the list contains.
        /// </summary>
        public BoundaryError Error
        {
            get
            {
                if (errors.Count == 0)
                {
                    return BoundaryError.None;
                }

                if (errors.Contains(BoundaryError.WoundAreaIncreased))
                {
                    return BoundaryError.WoundAreaIncreased; // report this as the most important error
                }

                // The None value only supplies the enum type to GetEnumValues. For example, errors
                // holding both ChildError and SelfIntersection return whichever of the two comes
                // first among the fields.
                BoundaryError none = BoundaryError.None;
                IEnumerable<Enum> enumValues = GetEnumValues(none);
                foreach (BoundaryError element in enumValues)
                {
                    if (element != BoundaryError.None && errors.Contains(element))
                    {
                        return element;
                    }
                }

                // Reached only when no recorded error matches a named member other than None.
                return BoundaryError.None;
            }
        }

        public ScanBoundaryModel()
        {
        }

        /// <summary>
        /// Deep-copies another model in two passes. The first pass clones each boundary with its
        /// own vector list and maps each original to its clone. The second rebuilds Children and
        /// Parents through that map, so the copy's links point only at clones. Every child and
        /// parent must itself be in from.ModelBoundaries, or the lookup throws
        /// KeyNotFoundException, and a boundary listed twice makes Add throw. The model-level error
        /// lists start empty until a rebuild.
        /// </summary>
        public ScanBoundaryModel(ScanBoundaryModel from)
        {
            Dictionary<ModelBoundary, ModelBoundary> boundaryLookup = new Dictionary<ModelBoundary, ModelBoundary>();

            foreach (ModelBoundary boundary in from.ModelBoundaries)
            {
                ModelBoundary newBoundary = new ModelBoundary(vectors: new List<vector>(boundary.Vectors), boundaryType: boundary.BoundaryType);
                this.ModelBoundaries.Add(newBoundary);
                boundaryLookup.Add(boundary, newBoundary);
            }

            foreach (ModelBoundary boundary in from.ModelBoundaries)
            {
                ModelBoundary newBoundary = boundaryLookup[boundary];

                newBoundary.Children = new List<ModelBoundary>();
                foreach (ModelBoundary childBoundary in boundary.Children)
                {
                    newBoundary.Children.Add(boundaryLookup[childBoundary]);
                }

                newBoundary.Parents = new List<ModelBoundary>();
                foreach (ModelBoundary parentBoundary in boundary.Parents)
                {
                    newBoundary.Parents.Add(boundaryLookup[parentBoundary]);
                }

                // Per-boundary errors, Result and ResultTag are carried over so the copy shows the
                // same state without rebuilding.
                newBoundary.Errors = new List<BoundaryError>(boundary.Errors);
                newBoundary.Result = boundary.Result;
                newBoundary.ResultTag = boundary.ResultTag;
            }
        }

        /// <summary>
        /// Only the boundary list is emptied. errors and errorsInModelBoundaries keep the last
        /// rebuild's values, so Error keeps reporting them until the next rebuild.
        /// </summary>
        public void Clear()
        {
            modelBoundaries.Clear();
        }

        /// <summary>
        /// Adds the boundary once, then always rebuilds, even when it was already present. Returns
        /// true only if the rebuilt model has no errors.
        /// </summary>
        public bool AddBoundary(ModelBoundary boundary)
        {
            if (!modelBoundaries.Contains(boundary))
            {
                modelBoundaries.Add(boundary);
            }

            RebuildModel();

            return !Errors.Any();
        }

        /// <summary>
        /// The old boundary is removed if present, the new one appended if absent, and the model is
        /// rebuilt. Passing the same boundary twice moves it to the end of the list.
        /// </summary>
        public bool ReplaceBoundary(ModelBoundary oldBoundary, ModelBoundary newBoundary)
        {
            if (modelBoundaries.Contains(oldBoundary))
            {
                modelBoundaries.Remove(oldBoundary);
            }

            if (!modelBoundaries.Contains(newBoundary))
            {
                modelBoundaries.Add(newBoundary);
            }

            RebuildModel();

            return errors.Count == 0;
        }

        /// <summary>
        /// Rebuilds only when the boundary was in the list; otherwise the return value reflects the
        /// errors of the previous rebuild.
        /// </summary>
        public bool DeleteBoundary(ModelBoundary boundary)
        {
            if (modelBoundaries.Contains(boundary))
            {
                modelBoundaries.Remove(boundary);
                RebuildModel();
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Finds the nearest boundary within the specified range. If there are any children, it will return the lowest level child underneath the point
        /// </summary>
        /// <param name="point">point</param>
        /// <param name="distanceThreshold">distance threshold to search for boundaries</param>
        /// <returns>the nearest (most inner) model boundary</returns>
        public ModelBoundary NearestBoundary(vector point, int distanceThreshold = 10)
        {
            // The threshold is compared with squared distances, so the default 10 accepts
            // boundaries within about 3.16 units of the point. Among those, the boundary with the
            // smallest squared distance to its nearest point wins, and list order breaks ties.
            if (modelBoundaries == null || !modelBoundaries.Any())
            {
                return null;
            }

            List<Tuple<ModelBoundary, double, IntersectionResult>> distancesToPoint = GetModelBoundaryDistancesToPoint(point, distanceThreshold);
            if (!distancesToPoint.Any())
            {
                return null;
            }

            Tuple<ModelBoundary, double, IntersectionResult> closestBoundary = distancesToPoint.OrderBy(result => result.Item2).First();
            return closestBoundary.Item1;
        }

        /// <summary>
        /// Find the location that is within a boundary.  If not inside a boundary, then find the boundary closest to the point. (Within specified range).  If the point is outside and closest to the boundary lines, it will return the parent boundary of that boundary line
        /// </summary>
        /// <param name="point">point</param>
        /// <param name="distanceThreshold">distance threshold to search</param>
        /// <returns>the nearest (most inner) model boundary</returns>
        public ModelBoundary NearestBoundaryInsideOrOn(vector point, int distanceThreshold = 10)
        {
            // Uses the same squared-distance candidates. Boundaries whose polygon contains the
            // point are preferred: first the closest one without children, then the closest with a
            // Parent, then the closest of any. Only when none contains the point is the closest
            // boundary reporting On returned, and null comes back when neither exists.
            if (modelBoundaries == null || !modelBoundaries.Any())
            {
                return null;
            }

            List<Tuple<ModelBoundary, double, IntersectionResult>> distancesToPoint = GetModelBoundaryDistancesToPoint(point, distanceThreshold);
            if (distancesToPoint == null || !distancesToPoint.Any())
            {
                return null;
            }

            // get the closest point that is Inside or On
            List<Tuple<ModelBoundary, double, IntersectionResult>> onInsideMatches = distancesToPoint.Where(result => result.Item3 == IntersectionResult.Inside).ToList();
            if (onInsideMatches.Any())
            {
                // Example: a point inside wound W at squared distance 2 and inside W's childless
                // child C at squared distance 5 returns C. W is excluded by the leaf filter, which
                // runs before distance decides.
                Tuple<ModelBoundary, double, IntersectionResult> onInsideMatch = onInsideMatches.OrderBy(result => result.Item2).FirstOrDefault(result => result.Item1.Children == null || !result.Item1.Children.Any());
                if (onInsideMatch != null)
                {
                    return onInsideMatch.Item1;
                }

                onInsideMatch = onInsideMatches.OrderBy(result => result.Item2).FirstOrDefault(result => result.Item1.Parent != null);
                if (onInsideMatch != null)
                {
                    return onInsideMatch.Item1;
                }

                return onInsideMatches.OrderBy(result => result.Item2).Select(result => result.Item1).FirstOrDefault();
            }

            return distancesToPoint.Where(result => result.Item3 == IntersectionResult.On).OrderBy(result => result.Item2).Select(result => result.Item1).FirstOrDefault();
        }

        /// <summary>
        /// Rebuild the boundary model and validates the models
        /// </summary>
        /// <returns>error message. as of 8/2/17 - there is no need to report multiple error messages to the user</returns>
        public BoundaryError RebuildAndValidateModel()
        {
            // Runs the same rebuild as the edit methods, but reports the single highest-priority
            // error through Error instead of a bool.
            RebuildModel();
            return Error;
        }

        private List<Tuple<ModelBoundary, double, IntersectionResult>> GetModelBoundaryDistancesToPoint(vector point, int distanceThreshold)
        {
            // Each tuple holds the boundary, the squared distance from the point to the boundary's
            // nearest point, and whether the point lies inside, on or outside its polygon. Only
            // boundaries within the squared threshold get the containment test.
            List<Tuple<ModelBoundary, double, IntersectionResult>> resultingBoundaries = new List<Tuple<ModelBoundary, double, IntersectionResult>>();
            foreach (ModelBoundary boundary in modelBoundaries)
            {
                vector nearestPointOnBoundary = boundary.NearestPoint(point);
                double distanceSquared = (nearestPointOnBoundary - point).NormSqr;
                if (distanceSquared <= distanceThreshold)
                {
                    polygon shape = new polygon(boundary.Vectors);
                    // The polygon's point-test result is cast directly to IntersectionResult, so
                    // the numeric values of the two must line up.
                    IntersectionResult intersectionResult = (IntersectionResult)shape.Intersection(point);
                    resultingBoundaries.Add(item: Tuple.Create(item1: boundary, item2: distanceSquared, item3: intersectionResult));
                }
            }

            return resultingBoundaries;
        }

        /// <summary>
        /// Records an error in all three places at once, each without duplicates, so repeated
        /// checks on the same boundary leave a single entry.
        /// </summary>
        private void SetError(ModelBoundary boundary, BoundaryError error)
        {
            if (!boundary.Errors.Contains(error))
            {
                boundary.Errors.Add(error);
            }

            if (!errors.Contains(error))
            {
                errors.Add(error);
            }

            if (!errorsInModelBoundaries.Contains(boundary))
            {
                errorsInModelBoundaries.Add(boundary);
            }
        }

        /// <summary>
        /// The model is the tree structure of layer infomration for wounds and tissue.
        /// This method rebuilds the tree structure.
        /// </summary>
        private void RebuildModel()
        {
            // Every rebuild starts from nothing. All errors and all Children and Parents links are
            // dropped, so afterwards the lists hold only what this pass derives.
            errorsInModelBoundaries.Clear();
            errors.Clear();
            foreach (ModelBoundary modelBoundary in modelBoundaries)
            {
                modelBoundary.Errors.Clear();

                // remove children and parents - will reconstruct the two properties that we actually use below (as described in class docstrings)
                modelBoundary.Children.Clear();
                modelBoundary.Parents.Clear();
            }

            // Self-intersection is checked first. When any boundary self-intersects, the rebuild
            // stops here, leaving every boundary without links and only SelfIntersection errors
            // recorded.
            CheckForSelfIntersectingModels();

            // die early - tests below will likely be incorrect with bad polygons
            if (errors.Count > 0)
            {
                return;
            }

            // Each boundary is classified against all the others. Overlapping neighbours give it
            // NeighbourIntersection, and its inner and outer lists become its Children and
            // Parents.
            foreach (ModelBoundary modelBoundary in modelBoundaries)
            {
                // child/parent/intersects classification
                ClassifyBoundary(boundaryBeingTested: modelBoundary, inner: out List<ModelBoundary> inner, outer: out List<ModelBoundary> outer, intersects: out List<ModelBoundary> intersects);

                // do the error(s) first, since we may want to do more painting on sub-boundaries
                if (intersects.Count > 0)
                {
                    SetError(boundary: modelBoundary, error: BoundaryError.NeighbourIntersection);
                }

                if (inner.Any()) // shouldn't contain children
                {
                    modelBoundary.Children.AddRange(inner);
                }

                if (outer.Any()) // shouldn't contain parents
                {
                    modelBoundary.Parents.AddRange(outer);
                }
            }

            // The remaining checks read the links built above. ChildError runs last so it can see
            // errors from every other check.
            CheckForNestingLevelExceeded();

            CheckForTissueFragmentOutsideOfWounds();

            CheckForWoundBoundaryAreaIncreases();

            CheckForChildErrors();
        }

        /// <summary>
        /// Checks flag and determines if the model is self intersecting
        /// </summary>
        private void CheckForSelfIntersectingModels()
        {
            // Reads the SelfIntersecting flag each boundary already carries; no geometry is
            // computed here.
            foreach (ModelBoundary modelBoundary in modelBoundaries)
            {
                // check flag and determines if this model is self intersecting
                if (modelBoundary.SelfIntersecting)
                {
                    SetError(boundary: modelBoundary, error: BoundaryError.SelfIntersection);
                }
            }
        }

        /// <summary>
        /// Collects top-level wounds, meaning a null Parent or empty Parents, that are neither
        /// islands nor cut from a wound, and tests every other boundary against each one. A
        /// boundary touching one of them from outside (OutsideOn) gets WoundAreaIncreased. The
        /// search stops at the first hit, so at most one boundary is flagged per rebuild.
        /// </summary>
        private void CheckForWoundBoundaryAreaIncreases()
        {
            List<ModelBoundary> woundBoundaries = modelBoundaries.Where(boundary => (boundary.Parent == null || boundary.Parents == null || !(boundary.Parents.Any())) && boundary.BoundaryType == BoundaryType.Wound && !boundary.IsIsland && !boundary.IsCutFromWound).ToList();
            bool increasingError = false; // to exit both loops (note this could be done w/ a do loop)
            // nonWounds also includes wounds that failed the filter above, such as child wounds,
            // islands and pieces cut from a wound.
            List<ModelBoundary> nonWounds = modelBoundaries.Where(boundary => !(woundBoundaries.Contains(boundary))).ToList();
            foreach (ModelBoundary woundBoundary in woundBoundaries)
            {
                List<vector> woundBoundaryVectors = woundBoundary.Vectors;
                polygon woundPolygon = new polygon(woundBoundaryVectors);

                foreach (ModelBoundary nonWoundConnected in nonWounds)
                {
                    polygon nonWoundPolygon = new polygon(nonWoundConnected.Vectors);
                    IntersectionType intersectionTypeNonWoundToWound = GetIntersectionType(shape: woundPolygon, shapeUnderTest: nonWoundPolygon);
                    if (intersectionTypeNonWoundToWound == IntersectionType.OutsideOn)
                    {
                        SetError(boundary: nonWoundConnected, error: BoundaryError.WoundAreaIncreased);
                        increasingError = true;
                        break;
                    }
                }

                if (increasingError)
                {
                    break; // both for loops are finished
                }
            }
        }

        /// <summary>
        /// Any tissue boundary still without a Parent after classification gets
        /// TissueFragmentOutsideWound.
        /// </summary>
        private void CheckForTissueFragmentOutsideOfWounds()
        {
            foreach (ModelBoundary modelBoundary in modelBoundaries)
            {
                if (modelBoundary.Parent == null && modelBoundary.BoundaryType == BoundaryType.Tissue)
                {
                    SetError(boundary: modelBoundary, error: BoundaryError.TissueFragmentOutsideWound);
                }
            }
        }

        /// <summary>
        /// A parent with several faulty children gets ChildError once, because SetError
        /// deduplicates. The loop makes a single pass in list order, so a ChildError added here
        /// marks the next parent up only when that parent comes later in the list.
        /// </summary>
        private void CheckForChildErrors()
        {
            foreach (ModelBoundary modelBoundary in modelBoundaries)
            {
                foreach (ModelBoundary child in modelBoundary.Children)
                {
                    // Any child with one or more errors marks its parent.
                    if (child.Errors.Count() > 0)
                    {
                        SetError(boundary: modelBoundary, error: BoundaryError.ChildError);
                    }
                }
            }
        }

        /// <summary>
        /// Applies ValidNesting to every boundary, using the Parent links set during
        /// classification.
        /// </summary>
        private void CheckForNestingLevelExceeded()
        {
            foreach (ModelBoundary modelBoundary in modelBoundaries)
            {
                if (!ValidNesting(modelBoundary))
                {
                    SetError(boundary: modelBoundary, error: BoundaryError.NestingLevelExceeded);
                }
            }
        }

        /// <summary>
        /// Tissue always passes. Any other boundary fails when its Parent and that parent's Parent
        /// are both wounds. For example, in a wound inside a wound inside a wound, the innermost is
        /// flagged, while two levels of wounds pass.
        /// </summary>
        private static bool ValidNesting(ModelBoundary boundary)
        {
            // tissue segments are allowed to create new wounds (flag is for severed boundary - not allowed )

            if (boundary.BoundaryType == BoundaryType.Tissue)
            {
                return true;
            }

            // we have run into a problem with ROIs on tissue - we need this check
            if (boundary.Parent?.Parent != null && boundary.Parent.BoundaryType == BoundaryType.Wound && boundary.Parent.Parent.BoundaryType == BoundaryType.Wound)
            {
                return false;
            }

            return true;
        }

        // core logic on how models relate to eachother
        public void ClassifyBoundary(ModelBoundary boundaryBeingTested, out List<ModelBoundary> inner, out List<ModelBoundary> outer, out List<ModelBoundary> intersects)
        {
            _ = boundaryBeingTested.Vectors.Count; // count
            // The result for each pair describes the other boundary relative to the tested one.
            // Inside or InsideOn makes it a candidate child, and OverLapping makes it an
            // intersecting neighbour. Outside or OutsideOn makes it a candidate parent, but only
            // once the reverse test confirms the tested boundary lies within it.
            polygon polygonToTest = new polygon(boundaryBeingTested.Vectors);

            inner = new List<ModelBoundary>();
            outer = new List<ModelBoundary>();
            intersects = new List<ModelBoundary>();

            foreach (ModelBoundary modelBoundary in modelBoundaries.Where(boundary => boundary != boundaryBeingTested))
            {
                polygon shape = new polygon(modelBoundary.Vectors);

                IntersectionType intersectionType = GetIntersectionType(shape: polygonToTest, shapeUnderTest: shape);

                switch (intersectionType)
                {
                    case IntersectionType.OverLapping:
                        intersects.Add(modelBoundary);
                        break;

                        // modelBoundary is child (inner) to boundaryBeingTested 
                        // as long as we don't already have another InsideOn intersection going already
                    case IntersectionType.Inside:
                    case IntersectionType.InsideOn:
                        if (!inner.Any())
                        {
                            inner.Add(modelBoundary);
                        } // Take BoundaryBeingtested and test against current inners to see if it is now an outer to an inner check 
                        else
                        {
                            // Once two or more inners exist, any inner found inside another inner
                            // is dropped, so only direct children remain. Example: wound W
                            // contains A and A contains B; after both are seen, B is skipped and
                            // W's inner list is [A], while B becomes A's child when A is tested.
                            inner.Add(modelBoundary);

                            // look if any single inner WOULD fit inside any OTHER inner (strictly), as that is now the outer
                            List<ModelBoundary> skip = new List<ModelBoundary>();
                            foreach (ModelBoundary in2 in inner)
                            {
                                polygon polyIn2 = new polygon(in2.Vectors);

                                foreach (ModelBoundary in3 in inner.Where(boundary => boundary != in2))
                                {
                                    polygon polyIn3 = new polygon(in3.Vectors);

                                    IntersectionType whosInside = GetIntersectionType(shape: polyIn2, shapeUnderTest: polyIn3);
                                    if (whosInside == IntersectionType.Inside || whosInside == IntersectionType.InsideOn)
                                    {
                                        // it's outside
                                        skip.Add(in3);
                                    }
                                }
                            }

                            inner = inner.Except(skip).ToList();
                        }

                        break;

                    // modelBoundary is either (strictly) outside of boundaryBeingTested or ON it (comparing boundaries; note that the boundaryBeingTested is outer in this context)
                    // ignore test against itself - might not be strictly necessary, but would lead to incorrect state
                    case IntersectionType.Outside :
                    case IntersectionType.OutsideOn:
                        // ignore fully connected outer tissues - we can't tile up tissue with wounds anyway
                        if (intersectionType == IntersectionType.OutsideOn && modelBoundary.BoundaryType != BoundaryType.Wound)
                        {
                            break;
                        }

                        // The reverse test decides whether the tested boundary lies within this
                        // one; a boundary merely beside it is not added.
                        IntersectionType moreOuter = GetIntersectionType(shape: shape, shapeUnderTest: polygonToTest);
                        if (moreOuter == IntersectionType.Inside || moreOuter == IntersectionType.InsideOn)
                        {
                            if (!outer.Any()) // none current
                            {
                                outer.Add(modelBoundary);
                            }
                            else // Need to determine which is the most Outer Outer
                            {
                                // outer never holds more than one boundary. The first enclosing
                                // candidate is kept, and a later one replaces it only when the
                                // comparison with the current entry reports Inside or InsideOn.
                                polygon currOuter = new polygon(outer.First().Vectors);

                                // if Outer (outer) is outside of current Outer so new one is more outer than current Outer
                                intersectionType = GetIntersectionType(shape: currOuter, shapeUnderTest: shape);
                                if (intersectionType == IntersectionType.Inside || intersectionType == IntersectionType.InsideOn)
                                {
                                    outer[0] = modelBoundary;
                                }
                            }
                        }

                        break;
                }
            }

            return;
        }

        /// <summary>
        /// Lists the polygon boundaries (more than two vectors) that the cutting boundary crosses.
        /// A two-point cutting boundary is one line and a longer one is its chain of edges. A
        /// boundary qualifies only when exactly two intersection values come back in total, and a
        /// cutting boundary with fewer than two vectors yields an empty list.
        /// </summary>
        public List<ModelBoundary> FindIntersections(ModelBoundary cuttingBoundary)
        {
            List<ModelBoundary> boundaries = new List<ModelBoundary>();
            if (cuttingBoundary.Vectors.Count == 2) // line
            {
                vector fromVector = cuttingBoundary.Vectors[0];
                vector toVector = cuttingBoundary.Vectors[1];
                line line = CreateLineFromVectors(fromVector, toVector);

                foreach (ModelBoundary modelBoundary in modelBoundaries.Where(boundary => boundary != cuttingBoundary && boundary.Vectors.Count > 2))
                {
                    polygon shape = new polygon(modelBoundary.Vectors);
                    double[] intersections = shape.Intersection(line);
                    if (intersections != null && intersections.Length == 2)
                    {
                        boundaries.Add(modelBoundary);
                    }
                }
            }
            else if (cuttingBoundary.Vectors.Count > 2) // polygon
            {
                foreach (ModelBoundary boundary in modelBoundaries.Where(boundary => boundary != cuttingBoundary && boundary.Vectors.Count > 2))
                {
                    polygon shape = new polygon(boundary.Vectors);
                    // The chain has no edge from the last vector back to the first, so a crossing
                    // on that closing side is not counted.
                    IEnumerable<line> lines = BuildLinesFromVectors(cuttingBoundary.Vectors);
                    List<double> intersections = new List<double>();
                    foreach (line line in lines)
                    {
                        double[] results = shape.Intersection(line);
                        if (results != null && results.Any())
                        {
                            intersections.AddRange(results);
                        }
                    }

                    if (intersections.Count == 2)
                    {
                        boundaries.Add(boundary);
                    }
                }
            }

            // With more than one hit, the first top-level wound found is removed from the result;
            // a single hit is returned even if it is that wound. Example: a line crossing outer
            // wound W and inner tissue T returns [T].
            if (boundaries.Count > 1)
            {
                ModelBoundary firstWoundBoundary = boundaries.FirstOrDefault(boundary => boundary.BoundaryType == BoundaryType.Wound && (boundary.Parents == null || !boundary.Parents.Any()));
                if (firstWoundBoundary != null)
                {
                    boundaries.Remove(firstWoundBoundary);
                }
            }

            return boundaries;
        }

        // response effected boundaries = bc
        public List<ModelBoundary> Cut(ModelBoundary boundary, ModelBoundary cuttingModel)
        {
            // Splits one boundary with a line or polygon and returns the pieces; the model list is
            // neither updated nor rebuilt here. Null arguments throw, and a cutting boundary with
            // fewer than two vectors returns the input alone.
            if (boundary == null)
            {
                throw new ArgumentNullException(paramName: "boundary", message: "A model boundary is required.");
            }

            if (cuttingModel == null)
            {
                throw new ArgumentNullException(paramName: "cuttingModel", message: "A cutting model boundary is required.");
            }

            bool wasLine = cuttingModel.Vectors.Count == 2;
            bool wasPolygon = cuttingModel.Vectors.Count > 2;
            bool interiorBoundaryConvertedToOuter = false;

            // return the input boundary if we have no cutting lines or polygons
            if (!wasLine && !wasPolygon)
            {
                return new List<ModelBoundary>() { boundary };
            }

            // Outermost means a wound with a null Parent or empty Parents, the same test the
            // wound-area check and MapPolygonsToModelBoundaries use.
            bool isOriginalBoundaryOutermost = boundary.BoundaryType == BoundaryType.Wound && (boundary.Parent == null || boundary.Parents == null || !(boundary.Parents.Any()));
            polygon shape = new polygon(boundary.Vectors);

            PolygonSplitter polygonSplitter = new PolygonSplitter();
            List<polygon> polygons;
            if (wasLine)
            {
                vector fromVector = cuttingModel.Vectors[0];
                vector toVector = cuttingModel.Vectors[1];

                line cuttingLine = CreateLineFromVectors(fromVector, toVector);
                polygons = polygonSplitter.Cut(shape, cuttingLine);
            }
            else
            {
                polygon cuttingPolygon = new polygon(cuttingModel.Vectors);
                polygons = polygonSplitter.Cut(shape, cuttingPolygon);
            }

            // For an outermost wound, the last split polygon is compared with the original in both
            // directions. If both results are OutsideOn, or the original-to-piece result is
            // InsideOn while the reverse is OutsideOn, the first polygon is replaced by the
            // original outline with the cut's intersection points inserted. The original boundary
            // is then forced to take that outline.
            if (isOriginalBoundaryOutermost)
            {
                polygon insidePolygon = polygons.Last();
                IntersectionType intersectionOriginalToInsert = shape.Intersection(insidePolygon, true);
                IntersectionType intersectionInsertToOriginal = insidePolygon.Intersection(shape, true); // inside on inside on originalboundary
                if ((intersectionOriginalToInsert == IntersectionType.OutsideOn && intersectionInsertToOriginal == IntersectionType.OutsideOn)
                    || (intersectionOriginalToInsert == IntersectionType.InsideOn && intersectionInsertToOriginal == IntersectionType.OutsideOn))
                {
                    if (wasLine)
                    {
                        vector fromVector = cuttingModel.Vectors[0];
                        vector toVector = cuttingModel.Vectors[1];

                        line cuttingLine = CreateLineFromVectors(fromVector, toVector);
                        polygon newInnerPolygon = polygonSplitter.InsertIntersectionPoints(shape, cuttingLine);
                        polygons[0] = newInnerPolygon;
                        interiorBoundaryConvertedToOuter = true;
                    }
                    else
                    {
                        polygon cuttingPolygon = new polygon(cuttingModel.Vectors);
                        polygon newInteriorPolygon = polygonSplitter.InsertIntersectionPoints(shape, cuttingPolygon);
                        polygons[0] = newInteriorPolygon;
                        interiorBoundaryConvertedToOuter = true;
                    }
                }
            }

            // The flag makes MapPolygonsToModelBoundaries overwrite the original's vectors even
            // though it is outermost.
            return MapPolygonsToModelBoundaries(boundary: boundary, polygons: polygons, forceUpdateToOriginalPolygon: interiorBoundaryConvertedToOuter);
        }

        // option to have a model that is hierarchical with levels vs tree
        public List<ModelBoundary> GenerateHierarchicalList()
        {
            // Roots are the boundaries with no Parent; they go to ModelBoundaryUtility.Flatten,
            // whose list is returned as is. The local name hides the field of the same name.
            List<ModelBoundary> outerBoundries = ModelBoundaries.Where(x => x.Parent == null).ToList();
            List<ModelBoundary> modelBoundaries = ModelBoundaryUtility.Flatten(parents: outerBoundries);

            return modelBoundaries;
        }

        /// <summary>
        /// Argument order matters: the result describes shapeUnderTest relative to shape. Swapping
        /// the arguments answers the reverse question, which is what ClassifyBoundary does for its
        /// outer test.
        /// </summary>
        private static IntersectionType GetIntersectionType(polygon shape, polygon shapeUnderTest)
        {
            return shape.Intersection(shapeUnderTest, true);
        }

        // 1. Update original boundary with outer polygon from split
        // 2. Map the inner polygons if any to new model boundaries
        private static List<ModelBoundary> MapPolygonsToModelBoundaries(ModelBoundary boundary, IReadOnlyList<polygon> polygons, bool forceUpdateToOriginalPolygon)
        {
            // The first polygon always belongs to the original boundary, which is changed in
            // place. Its vectors are replaced by that polygon's vertices, unless it is an
            // outermost wound and the update is not forced. Each later polygon becomes a new
            // Wound, marked IsCutFromWound when the original was outermost, which keeps it out of
            // the wound-area check. Example: an outermost wound split into three polygons returns
            // the unchanged original plus two cut wounds.
            List<ModelBoundary> resultBoundaries = new List<ModelBoundary>();
            bool isOriginalBoundaryOutermost = boundary.BoundaryType == BoundaryType.Wound && (boundary.Parent == null || boundary.Parents == null || !(boundary.Parents.Any()));

            if (polygons != null && polygons.Any())
            {
                for (int i = 0; i < polygons.Count; ++i)
                {
                    List<vector> vertex = polygons[i].Vertex;

                    if (i == 0)
                    {
                        if (forceUpdateToOriginalPolygon)
                        {
                            boundary.Vectors = new List<vector>();
                            boundary.Vectors.AddRange(vertex);
                            resultBoundaries.Add(boundary);
                        }
                        else if (isOriginalBoundaryOutermost)
                        {
                            resultBoundaries.Add(boundary);
                        }
                        else
                        {
                            boundary.Vectors = new List<vector>();
                            boundary.Vectors.AddRange(vertex);
                            resultBoundaries.Add(boundary);
                        }
                    }
                    else
                    {
                        ModelBoundary newInnerWound = new ModelBoundary(vertex, BoundaryType.Wound) { IsCutFromWound = isOriginalBoundaryOutermost };
                        resultBoundaries.Add(newInnerWound);
                    }
                }
            }
            else
            {
                // With no polygons from the splitter, the original is returned unchanged.
                resultBoundaries.Add(boundary);
            }

            return resultBoundaries;
        }

        private IEnumerable<Enum> GetEnumValues(Enum enumeration)
        {
            // Reflects over the public static fields of the argument's type, which for an enum are
            // its named members. The argument only supplies the type, because GetValue on a static
            // field ignores the instance passed.
            List<Enum> enumValues = new List<Enum>();
            Type enumType = enumeration.GetType();

            FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (FieldInfo f in fields)
            {
                enumValues.Add((Enum)f.GetValue(enumeration));
            }

            return enumValues;
        }

        private IEnumerable<line> BuildLinesFromVectors(IReadOnlyList<vector> vectors)
        {
            // Turns n vectors into n-1 lines, each starting at one vector and pointing to the next
            // by their difference; no closing line is made. Example: (0,0), (4,0), (4,3) give a
            // line from (0,0) with direction (4,0) and one from (4,0) with direction (0,3).
            List<line> lines = new List<line>();
            int i = 0;
            foreach (vector fromVector in vectors)
            {
                ++i;
                // i already indexes the next vector, so the last vector starts no line.
                if (i >= vectors.Count)
                {
                    break;
                }

                vector toVector = vectors[i];
                double x = toVector.x - fromVector.x;
                double y = toVector.y - fromVector.y;

                lines.Add(new line(fromVector, new vector(x, y)));
            }

            return lines;
        }

        private static line CreateLineFromVectors(vector fromVector, vector toVector)
        {
            // The line gets the start point and the difference to the end point as its direction;
            // for (1,2) to (4,6) the direction is (3,4).
            double x = toVector.x - fromVector.x;
            double y = toVector.y - fromVector.y;

            vector direction = new vector(x, y);

            line line = new line(fromVector, direction);

            return line;
        }
    }
}
