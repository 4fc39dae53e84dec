/*
 * Holds license details as plain settable properties and a string-keyed feature table instead of
 * reading them from a document. The typed feature accessors inherited from License all go through
 * GetRawFeature, which reads Features, so filling Features is what makes those accessors return
 * values. LicenseStateDescription turns the Validity value, which is set from outside, into a
 * resource string.
 */
using Silhouette.License.Properties;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Silhouette.License
{
    public class FastSCANLicense : License
    {
        /// <summary>
        /// Backing store for Features; stays null until Features is first read or assigned.
        /// </summary>
        private Dictionary<string, String> featureValues;

        protected override string SignatureData
        {
            get { throw new NotSupportedException("FKB (49065) This needs more work"); }
        }

        public override string ProductName
        {
            get { throw new NotSupportedException("FKB (49065) This needs more work"); }
        }

        public override string LicenseStateDescription
        {
            get
            {
                // Maps each known state to its resource text; any other LicenseState value falls
                // through to the unknown text.
                switch (Validity)
                {
                    case LicenseState.Valid:
                        return Resources.LicenseStateValid;

                    case LicenseState.Expired:
                        return Resources.LicenseStateExpired;

                    case LicenseState.NotForThisDevice:
                        return Resources.LicenseStateNotForThisDevice;

                    case LicenseState.TamperedWith:
                        return Resources.LicenseStateTamperedWith;

                    default:
                        return Resources.LicenseStateUnknown;
                }
            }
        }

        public override string Customer { get; set; }

        public override DateTime Created { get; set; }

        public DateTime StartDate { get; set; }

        public override DateTime? Expires { get; set; }

        public override DateTime? WarrantyExpires { get; set; }

        public override string ClientCode { get; set; }

        public string ContactName { get; set; }

        public string ContactAddress { get; set; }

        public string ContactPhone { get; set; }

        public string ContactEmail { get; set; }

        public string MacAddress { get; set; }

        public string ProcessorId { get; set; }

        public string HardDriveSerialNumber { get; set; }

        public string Company { get; set; }

        public string Product { get; set; }

        protected override LicenseState Validate()
        {
            throw new NotSupportedException("FKB (49065) This needs more work");
        }

        public override string GetRawFeature(string featureName)
        {
            string value;
            // TryGetValue leaves value null when the name is absent, so a missing feature returns
            // null, which the typed accessors in License treat as not present.
            Features.TryGetValue(featureName, out value);
            return value;
        }

        public Dictionary<string, String> Features
        {
            // Created on first read, so Features never returns null; assigning null just makes the
            // next read create a new empty table.
            get { return featureValues ?? (featureValues = new Dictionary<string, string>()); }
            set { featureValues = value; }
        }
    }
}
