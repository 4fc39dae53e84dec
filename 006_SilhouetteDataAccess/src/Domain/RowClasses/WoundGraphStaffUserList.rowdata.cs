namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using Framework;
    using NodaTime;

    /// <summary>
    /// Row of the WoundGraphStaffUserList table: one staff user's place and visible measures on a
    /// wound graph.
    /// </summary>
    public class WoundGraphStaffUserList_rowdata : RowDataBase
    {
        /// <summary>col:id</summary>
        public Guid id { get; set; }

        /// <summary>col:woundGraphFk</summary>
        public Guid woundGraphFk { get; set; }

        /// <summary>col:staffUserFk</summary>
        public Guid? staffUserFk { get; set; }

        /// <summary>col:orderIndex</summary>
        public Int32 orderIndex { get; set; }

        /// <summary>col:isAreaVisible</summary>
        public Boolean isAreaVisible { get; set; }

        /// <summary>col:isMeanDepthVisible</summary>
        public Boolean isMeanDepthVisible { get; set; }

        /// <summary>col:isMaxDepthVisible</summary>
        public Boolean isMaxDepthVisible { get; set; }

        /// <summary>col:isVolumeVisible</summary>
        public Boolean isVolumeVisible { get; set; }

        /// <summary>col:isPerimeterVisible</summary>
        public Boolean isPerimeterVisible { get; set; }

        /// <summary>col:isDeleted</summary>
        public Boolean isDeleted { get; set; }

        /// <summary>col:modSyncState</summary>
        public Int32 modSyncState { get; set; }

        /// <summary>col:serverChangeDate</summary>
        public Instant serverChangeDate { get; set; }

        /// <summary>col:isAreaReductionVisible</summary>
        public Boolean isAreaReductionVisible { get; set; }

        /// <summary>col:isGestationalAgeCorrected</summary>
        public Boolean isGestationalAgeCorrected { get; set; }

        /// <summary>
        /// A new row gets a fresh id, the New sync state and Instant.MinValue as its change date,
        /// which stays until something sets it.
        /// </summary>
        public WoundGraphStaffUserList_rowdata()
            : this(Guid.NewGuid(), (Int32)ModSyncState.New, Instant.MinValue)
        {
        }

        /// <summary>
        /// isDeleted starts false; staffUserFk stays null and every visibility flag keeps its
        /// default of false until set.
        /// </summary>
        public WoundGraphStaffUserList_rowdata(Guid id, Int32 modSyncState, Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;
        }
    }
}
