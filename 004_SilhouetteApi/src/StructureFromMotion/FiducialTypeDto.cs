using System;

namespace Silhouette.Api.StructureFromMotion
{
    /// <summary>
    /// Transport shape for a reference sticker type; Id stays null on create and the service
    /// rejects a create that supplies one.
    /// </summary>
    public class FiducialTypeDto
    {
        public Guid? Id { get; set; }

        public string ShortName { get; set; }

        public string Brand { get; set; }

        public string? SupplierDescription { get; set; }

        /// <summary>
        /// Diameter in millimetres; create accepts only 10 to 20 with at most two decimals.
        /// </summary>
        public decimal Diameter { get; set; }

        public string? PurchasingDetails { get; set; }

        public bool IsSystemDefault { get; set; }

        public bool Enabled { get; set; }
    }
}
