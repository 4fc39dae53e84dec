using System;

namespace Silhouette.DataAccess.DataTypes
{
    //keep this as a struct for now, if anyone wants to add more to it it will need to be refactored to make it immutable by using a private field and public read only property,
    //but then we wont be able to use a nice lazy constructor
    public struct DomainObjectStatusResult
    {
        /// <summary>
        /// Merged requires a target id, because the result must say which object it was merged
        /// into. Other statuses may carry an id or null.
        /// </summary>
        public DomainObjectStatusResult(DomainObjectStatus domainObjectStatus, Guid? targetObjectId = null)
        {
            if (domainObjectStatus == DomainObjectStatus.Merged && targetObjectId == null)
            {
                // This is thrown at construction, so a Merged result without a target can never
                // exist.
                throw new ArgumentException("When the domain object status is merged then a target object Id is required.");
            }
            // Both properties are get-only, so they can only be assigned here.
            DomainObjectStatus = domainObjectStatus;
            TargetObjectId = targetObjectId;
        }

        public DomainObjectStatus DomainObjectStatus { get; }
        public Guid? TargetObjectId { get; }        
    }
}
