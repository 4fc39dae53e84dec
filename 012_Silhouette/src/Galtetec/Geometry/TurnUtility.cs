using System.Collections.Generic;

namespace Galtetec.Geometry
{
    /// <summary>
    /// Which way a path turns in the x-y plane.
    /// </summary>
    public static class TurnUtility
    {
        /// <summary>
        /// The turn at b going from a to b to c: Left when the cross product of (b - a) and
        /// (c - b) is positive, Right when negative, Straight when zero.
        /// </summary>
        public static Turn CalculateTurn(vector a, vector b, vector c)
        {
            double cross = (b.x - a.x) * (c.y - b.y) - (b.y - a.y) * (c.x - b.x);
            if (cross > 0)
                return Turn.Left;
            if (cross < 0)
                return Turn.Right;
            return Turn.Straight;
        }
    
        /// <summary>
        /// The turn the outline makes into the cutting path at the first crossing: from the
        /// outline's vertex before the crossing, through the crossing, to the path's next vertex.
        /// Where that is straight, the turn from the path's next vertex through the crossing to the
        /// outline's vertex after it.
        /// </summary>
        public static Turn GetTurn(List<vector> path, vector endCrossing, vector startCrossing, vector pathNext, vector outlinePrevious, vector outlineNext)
        {
            var turn = CalculateTurn(outlinePrevious, startCrossing, pathNext);
            return turn != Turn.Straight ? turn : CalculateTurn(pathNext, startCrossing, outlineNext);
        }
    }
}
