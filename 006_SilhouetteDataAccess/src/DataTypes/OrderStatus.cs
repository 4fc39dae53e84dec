namespace Silhouette.DataAccess.DataTypes
{
    public enum OrderStatus
    {
        /// <summary>
        /// Completed is zero, so an unset status reads as Completed, not Active.
        /// </summary>
        Active = 1,
        Completed = 0,
        Deleted = 2,
        /// <summary>An integration assessment that names no order.</summary>
        NoStatus = 3
    }
}
