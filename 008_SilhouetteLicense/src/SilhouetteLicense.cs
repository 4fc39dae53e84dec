using Silhouette.License.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Silhouette.License
{
    /// <summary>
    /// Licence held in an XML file. The file names the product, customer, client code, dates,
    /// trial flag and features, and carries an RSA signature over them. A licence is refused unless
    /// its dates and device checks pass and its signature verifies against the public key in the
    /// resources. A missing file gives an in-memory trial licence with no trial days left.
    /// </summary>
    public abstract class SilhouetteLicense : License
    {
        private const string LicenseElement = "license";
        private const string ProductElement = "product";
        private const string CustomerElement = "customer";
        private const string ClientCodeElement = "clientCode";
        private const string CreatedElement = "created";
        private const string ExpiresElement = "expires";
        private const string WarrantyExpiresElement = "warrantyExpires";
        private const string TrialElement = "trial";
        private const string FeaturesElement = "features";
        private const string FeatureElement = "feature";
        private const string SignatureElement = "signature";
        private XmlDocument xmlDocument;
        private XmlNode productNode;
        private XmlNode customerNode;
        private XmlNode clientCodeNode;
        private XmlNode createdNode;
        private XmlNode expiresNode;
        private XmlNode warrantyExpiresNode;
        private XmlNode trialNode;
        private XmlNode featuresNode;
        private XmlNode signatureNode;

        protected SilhouetteLicense()
            : this(true)
        {
        }

        /// <summary>
        /// Loads and validates the licence file. A file that does not exist gives a trial licence
        /// that has already expired.
        /// </summary>
        protected SilhouetteLicense(String filename)
        {
            if (!File.Exists(filename))
            {
                CreateXml();
                trialNode.InnerText = XmlConvert.ToString(true);
                Created = DateTime.UtcNow;
                Expires = Created;
            }
            else
            {
                xmlDocument = new XmlDocument();
                xmlDocument.Load(filename);
                ProcessLicenseXml(xmlDocument.DocumentElement);
            }

            Validity = CheckValidity();
        }

        /// <summary>
        /// Creates a new, unsigned licence for this device in memory.
        /// </summary>
        protected SilhouetteLicense(bool createInMemory)
        {
            if (createInMemory)
            {
                CreateXml();
                Created = DateTime.UtcNow;
            }

            Validity = CheckValidity();
        }

        public bool IsTrial
        {
            get { return trialNode != null && trialNode.InnerText.Trim().Length > 0 && XmlConvert.ToBoolean(trialNode.InnerText.Trim()); }
        }

        public override string LicenseStateDescription
        {
            get
            {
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

        public override string Customer
        {
            get { return customerNode?.InnerText; }
            set { customerNode.InnerText = value; }
        }

        public override string ClientCode
        {
            get { return clientCodeNode?.InnerText; }
            set { clientCodeNode.InnerText = value; }
        }

        public override DateTime Created
        {
            get { return ReadDate(createdNode) ?? DateTime.MinValue; }
            set { createdNode.InnerText = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc); }
        }

        public override DateTime? Expires
        {
            get { return ReadDate(expiresNode); }
            set { ExpiresNode.InnerText = value.HasValue ? XmlConvert.ToString(value.Value, XmlDateTimeSerializationMode.Utc) : string.Empty; }
        }

        public override DateTime? WarrantyExpires
        {
            get { return ReadDate(warrantyExpiresNode); }
            set { WarrantyExpiresNode.InnerText = value.HasValue ? XmlConvert.ToString(value.Value, XmlDateTimeSerializationMode.Utc) : string.Empty; }
        }

        /// <summary>
        /// Every feature the file lists, in the "name" or "name:value" form, whatever the licence's
        /// state.
        /// </summary>
        public List<string> GetRawFeatures()
        {
            var result = new List<string>();
            if (featuresNode != null)
            {
                foreach (XmlNode featureNode in featuresNode.SelectNodes(FeatureElement))
                {
                    result.Add(featureNode.InnerText);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the feature's "name" or "name:value" text, or null when the licence does not hold
        /// it. A licence that is not valid grants no feature.
        /// </summary>
        public override string GetRawFeature(string featureName)
        {
            if (Validity != LicenseState.Valid)
            {
                return null;
            }

            return GetRawFeatures().FirstOrDefault(f => f == featureName || f.StartsWith(featureName + ":", StringComparison.Ordinal));
        }

        /// <summary>
        /// Adds the elements a subclass keeps under the root of a new licence.
        /// </summary>
        protected virtual void AddXmlNodes(XmlDocument xmlDocument, XmlNode rootNode, bool populateWithCurrentDeviceId)
        {
        }

        /// <summary>
        /// Finds the elements a subclass keeps under the root of a loaded licence.
        /// </summary>
        protected virtual void ProcessXml(XmlNode rootNode)
        {
        }

        protected void ThrowMissingElementException(string elementName)
        {
            throw new XmlException(string.Format("The license file has no '{0}' element.", elementName));
        }

        /// <summary>
        /// The product must be this one and the licence must not have expired.
        /// </summary>
        protected override LicenseState Validate()
        {
            if (productNode == null || productNode.InnerText != ProductName)
            {
                return LicenseState.NotForThisDevice;
            }

            if (Expires.HasValue && DateTime.UtcNow >= Expires.Value)
            {
                return LicenseState.Expired;
            }

            return LicenseState.Valid;
        }

        /// <summary>
        /// A licence that passes Validate is still refused unless its signature verifies.
        /// </summary>
        private LicenseState CheckValidity()
        {
            var result = Validate();
            if (result == LicenseState.Valid && !SignatureIsValid())
            {
                return LicenseState.TamperedWith;
            }

            return result;
        }

        private bool SignatureIsValid()
        {
            var publicKey = Resources.LicensePublicKey;
            var signature = signatureNode?.InnerText.Trim();
            if (string.IsNullOrEmpty(publicKey) || string.IsNullOrEmpty(signature))
            {
                return false;
            }

            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicKey);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(SignedText), "SHA256", Convert.FromBase64String(signature));
                }
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// The text the signature covers: every licence value, one per line, then the subclass's
        /// SignatureData.
        /// </summary>
        private string SignedText
        {
            get
            {
                var builder = new StringBuilder();
                builder.AppendLine(productNode.InnerText);
                builder.AppendLine(Customer);
                builder.AppendLine(ClientCode);
                builder.AppendLine(createdNode.InnerText);
                builder.AppendLine(expiresNode?.InnerText);
                builder.AppendLine(warrantyExpiresNode?.InnerText);
                builder.AppendLine(trialNode?.InnerText);
                foreach (var feature in GetRawFeatures())
                {
                    builder.AppendLine(feature);
                }

                builder.Append(SignatureData);
                return builder.ToString();
            }
        }

        private void CreateXml()
        {
            xmlDocument = new XmlDocument();
            var rootNode = xmlDocument.CreateElement(LicenseElement);
            xmlDocument.AppendChild(rootNode);

            productNode = AddNode(rootNode, ProductElement);
            productNode.InnerText = ProductName;
            customerNode = AddNode(rootNode, CustomerElement);
            clientCodeNode = AddNode(rootNode, ClientCodeElement);
            createdNode = AddNode(rootNode, CreatedElement);
            expiresNode = AddNode(rootNode, ExpiresElement);
            warrantyExpiresNode = AddNode(rootNode, WarrantyExpiresElement);
            trialNode = AddNode(rootNode, TrialElement);
            featuresNode = AddNode(rootNode, FeaturesElement);

            AddXmlNodes(xmlDocument, rootNode, true);

            signatureNode = AddNode(rootNode, SignatureElement);
        }

        /// <summary>
        /// Product, customer, client code and created date are required; the other elements may be
        /// left out.
        /// </summary>
        private void ProcessLicenseXml(XmlNode rootNode)
        {
            if (rootNode == null || rootNode.Name != LicenseElement)
            {
                ThrowMissingElementException(LicenseElement);
            }

            productNode = rootNode.SelectSingleNode(ProductElement);
            if (productNode == null)
            {
                ThrowMissingElementException(ProductElement);
            }
            customerNode = rootNode.SelectSingleNode(CustomerElement);
            if (customerNode == null)
            {
                ThrowMissingElementException(CustomerElement);
            }
            clientCodeNode = rootNode.SelectSingleNode(ClientCodeElement);
            if (clientCodeNode == null)
            {
                ThrowMissingElementException(ClientCodeElement);
            }
            createdNode = rootNode.SelectSingleNode(CreatedElement);
            if (createdNode == null)
            {
                ThrowMissingElementException(CreatedElement);
            }
            expiresNode = rootNode.SelectSingleNode(ExpiresElement);
            warrantyExpiresNode = rootNode.SelectSingleNode(WarrantyExpiresElement);
            trialNode = rootNode.SelectSingleNode(TrialElement);
            featuresNode = rootNode.SelectSingleNode(FeaturesElement);
            signatureNode = rootNode.SelectSingleNode(SignatureElement);

            ProcessXml(rootNode);
        }

        private XmlNode ExpiresNode
        {
            get { return expiresNode ?? (expiresNode = AddNode(xmlDocument.DocumentElement, ExpiresElement)); }
        }

        private XmlNode WarrantyExpiresNode
        {
            get { return warrantyExpiresNode ?? (warrantyExpiresNode = AddNode(xmlDocument.DocumentElement, WarrantyExpiresElement)); }
        }

        private XmlNode AddNode(XmlNode parentNode, string elementName)
        {
            var node = xmlDocument.CreateElement(elementName);
            parentNode.AppendChild(node);
            return node;
        }

        private static DateTime? ReadDate(XmlNode node)
        {
            if (node == null || node.InnerText.Trim().Length == 0)
            {
                return null;
            }

            return XmlConvert.ToDateTime(node.InnerText.Trim(), XmlDateTimeSerializationMode.Utc);
        }
    }
}
