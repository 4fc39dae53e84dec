namespace Galtetec.Geometry
{
	/// <summary>
	/// Gives information about the intersection result of a vector and a line or a line and an line segment or a path, etc.
	/// </summary>
	public enum IntersectionResult
	{
		/// <summary>
		/// Default, the horizontal line extendet towards minus infinite 
		/// cuts the object an even amount of times
		/// </summary>
		Outside = -1,

		/// <summary>
		/// The Point is on one of the edges of the object
		/// </summary>
		On = 0,
		
		/// <summary>
		/// The horizontal line extendet towards minus infinite 
		/// cuts the object an uneven amount of times.
		/// </summary>
		Inside = 1
	}

    /// <summary>
    /// Extensive description of a polygon - can be used when as extended norm
    /// </summary>
    public enum IntersectionType
    {
        /// <summary>
        /// Default, the starting vector of a line is outside of the object
        /// </summary>
        Outside = -1,

        /// <summary>
        /// Line and Object are touching each other
        /// </summary>
        OverLapping = 0,

        /// <summary>
        /// Stating vector of the line is inside the object
        /// </summary>
        Inside = 1,

        /// <summary>
        /// Start vector of line is inside, ending of line is on.
        /// </summary>
        InsideOn = 3,

        /// <summary>
        /// Both start and ending vector are on to the line.
        /// </summary>
        OutsideOn = 4
    }

    /// <summary>
    /// Give information about the turn done by an algorithm: left, or right
    /// </summary>
    public enum Turn
    {
        /// <summary>
        /// You will/did turn leftwards
        /// </summary>
        Left = 0,
        
        /// <summary>
        /// You will/did turn rightwards
        /// </summary>
        Right = 1, 

        /// <summary>
        /// You went straight before, or now.
        /// </summary>
        Straight = 2

    }

    /// <summary>
    /// Direction in which vector lists are sorted.
    /// </summary>
    public enum VectorSortDir
    {
        /// <summary>
        /// Sort vector lists with rising values.
        /// </summary>
        Up = 0,

        /// <summary>
        /// Sort vector lists with falling values.
        /// </summary>
        Down = 1
    }

    /// <summary>
    /// Which parameter of the vector should be sorted?
    /// </summary>
    public enum VectorSortMode
    {
        /// <summary>
        /// Use the x variable to sort
        /// </summary>
        x = 0,

        /// <summary>
        /// Use the y variable to sort
        /// </summary>
        y = 1,
       
        /// <summary>
        /// Use the z variable to sort
        /// </summary>
        z = 2,
       
        /// <summary>
        /// Use the vectors length to sort
        /// </summary>
        norm = 3
    }

    /// <summary>
    /// Gives the horizontal direction of a ray or a line.
    /// </summary>
    public enum Westwardsness
    {
        /// <summary>
        /// Default, points westwards
        /// </summary>
        West = 0,

        /// <summary>
        /// Parallel vertical line. infitite dy/dx 
        /// </summary>
        Vertical = 1,

        /// <summary>
        /// Points eastwards
        /// </summary>
        East = 2
    }
}
