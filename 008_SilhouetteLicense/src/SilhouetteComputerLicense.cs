/*
 * Ties a license to one machine through a serverId XML element that holds its MAC address,
 * processor ID and volume serial number. AddXmlNodes builds that element for a new document,
 * optionally filled from this machine, and ProcessXml finds it in a loaded one. One of the two
 * must run before the three properties are used, because the properties read and write the cached
 * nodes directly. SignatureData is the three values joined, and Validate, after the base checks,
 * requires at least two of them to match the running machine.
 */
using System;
using System.Xml;

namespace Silhouette.License
{
    public abstract class SilhouetteComputerLicense : SilhouetteLicense
    {
        private const string ServerIdElement = "serverId";
        private const string MacAddressElement = "macAddress";
        private const string ProcessorIdElement = "processorId";
        private const string HardDriveSerialNoElement = "hardDriveSerialNo";
        /// <summary>
        /// Cached nodes inside the document; setting a property edits the XML itself, so changes
        /// show up in the document's content.
        /// </summary>
        private XmlNode serverIdNode;
        private XmlNode macAddressNode;
        private XmlNode processorIdNode;
        private  XmlNode hardDriveSerialNumberNode;

        protected SilhouetteComputerLicense() { }
        protected SilhouetteComputerLicense(String filename)
			: base(filename)
        {   
        }

        protected SilhouetteComputerLicense(bool createInMemory)
			: base(createInMemory)
        { 
        }

        /// <summary>
        /// Reads and writes the cached node's text, so the node must already have been set by
        /// AddXmlNodes or ProcessXml.
        /// </summary>
        public string MacAddress
        {
            get { return macAddressNode.InnerText; }
            set { macAddressNode.InnerText = value; }
        }

        public string ProcessorId
        {
            get { return processorIdNode.InnerText; }
            set { processorIdNode.InnerText = value; }
        }

        public string HardDriveSerialNumber
        {
            get { return hardDriveSerialNumberNode.InnerText; }
            set { hardDriveSerialNumberNode.InnerText = value; }
        }


        /// <summary>
        /// The three device elements are children of serverId, not of the root, which is where
        /// ProcessXml looks for them.
        /// </summary>
        protected override void AddXmlNodes(XmlDocument xmlDocument, XmlNode rootNode, bool populateWithCurrentDeviceId)
        {
            serverIdNode = xmlDocument.CreateElement(SilhouetteComputerLicense.ServerIdElement);
            rootNode.AppendChild(serverIdNode);

            macAddressNode = xmlDocument.CreateElement(SilhouetteComputerLicense.MacAddressElement);
            serverIdNode.AppendChild(macAddressNode);

            processorIdNode = xmlDocument.CreateElement(SilhouetteComputerLicense.ProcessorIdElement);
            serverIdNode.AppendChild(processorIdNode);

            hardDriveSerialNumberNode = xmlDocument.CreateElement(SilhouetteComputerLicense.HardDriveSerialNoElement);
            serverIdNode.AppendChild(hardDriveSerialNumberNode);

            // Filling comes after the nodes exist, because the property setters write into them.
            if (populateWithCurrentDeviceId)
            {
                MacAddress = Utilities.GetMacAddress();
                ProcessorId = Utilities.GetProcessorId();
                HardDriveSerialNumber = Utilities.GetVolumeSerialNumber();
            }

        }

        protected override void ProcessXml(XmlNode rootNode)
        {
            // Each lookup searches for a direct child by element name, so the three device
            // elements must sit directly inside serverId, and serverId directly under the root.
            serverIdNode = rootNode.SelectSingleNode(SilhouetteComputerLicense.ServerIdElement);
            if (serverIdNode == null)
            {
                ThrowMissingElementException(SilhouetteComputerLicense.ServerIdElement);
            }
            macAddressNode = serverIdNode.SelectSingleNode(SilhouetteComputerLicense.MacAddressElement);
            if (macAddressNode == null)
            {
                ThrowMissingElementException(SilhouetteComputerLicense.MacAddressElement);
            }
            processorIdNode = serverIdNode.SelectSingleNode(SilhouetteComputerLicense.ProcessorIdElement);
            if (processorIdNode == null)
            {
                ThrowMissingElementException(SilhouetteComputerLicense.ProcessorIdElement);
            }
            hardDriveSerialNumberNode = serverIdNode.SelectSingleNode(SilhouetteComputerLicense.HardDriveSerialNoElement);
            if (hardDriveSerialNumberNode == null)
            {
                ThrowMissingElementException(SilhouetteComputerLicense.HardDriveSerialNoElement);
            }
        }

        protected override string SignatureData
        {
            get
            {
                // Joined in this order with no separator, so changing any of the three values
                // changes this text.
                return MacAddress + ProcessorId + HardDriveSerialNumber;
            }
        }

        protected override LicenseState Validate()
        {
            // Base checks run first and any failure is returned unchanged, so the device check
            // happens only for an otherwise valid license.
            LicenseState result = base.Validate();
            if (result != LicenseState.Valid)
            {
                return result;
            }

            int matchCount = 0;

            // A local value that could not be read (null) never counts as a match.
            string localProcessorId = Utilities.GetProcessorId();
            if (localProcessorId != null && localProcessorId.Equals(ProcessorId)) matchCount++;
            string localMacAddress = Utilities.GetMacAddress();
            if (localMacAddress != null && localMacAddress.Equals(MacAddress)) matchCount++;
            string localVolumeSerialNumber = Utilities.GetVolumeSerialNumber();
            if (localVolumeSerialNumber != null && localVolumeSerialNumber.Equals(HardDriveSerialNumber)) matchCount++;

            // Two of the three must match, so one changed component, such as a replaced network
            // card, still leaves the license valid; two changes give NotForThisDevice.
            if (matchCount < 2)
            {
                return LicenseState.NotForThisDevice;
            }

            return LicenseState.Valid;
        }
    }
}
