using System;

namespace Silhouette.AuditLog
{
    /// <summary>
    /// The AuditLogControl id of each audited table field, one nested class per table. Each id is
    /// derived from the table and field name by AuditLogControlId.Get.
    /// </summary>
    public static class AuditLogControlIds
    {
        /// <summary>
        /// Each field hashes the text "Table.field" exactly as written here, for example
        /// "AccessGroup.canAccessAllUnits". An id depends only on that text and on the namespace in
        /// AuditLogControlId. Adding, removing or reordering fields leaves the other ids unchanged,
        /// but changing a string, even only its case, gives a different id. The fields of a nested
        /// class are worked out at most once, no later than that class's first use, at the cost of
        /// one SHA-1 hash each.
        /// </summary>
        public static class AccessGroup
        {
            public static readonly Guid CanAccessAllUnits = AuditLogControlId.Get("AccessGroup", "canAccessAllUnits");
            public static readonly Guid Description = AuditLogControlId.Get("AccessGroup", "description");
            public static readonly Guid Id = AuditLogControlId.Get("AccessGroup", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AccessGroup", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AccessGroup", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("AccessGroup", "name");
        }

        public static class AccessGroupUnit
        {
            public static readonly Guid AccessGroupFk = AuditLogControlId.Get("AccessGroupUnit", "accessGroupFk");
            public static readonly Guid Id = AuditLogControlId.Get("AccessGroupUnit", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AccessGroupUnit", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AccessGroupUnit", "modSyncState");
            public static readonly Guid UnitFk = AuditLogControlId.Get("AccessGroupUnit", "unitFk");
        }

        public static class Anatomy
        {
            public static readonly Guid Abbreviation = AuditLogControlId.Get("Anatomy", "abbreviation");
            public static readonly Guid AllowText = AuditLogControlId.Get("Anatomy", "allowText");
            public static readonly Guid Code = AuditLogControlId.Get("Anatomy", "code");
            public static readonly Guid DisplayText = AuditLogControlId.Get("Anatomy", "displayText");
            public static readonly Guid Id = AuditLogControlId.Get("Anatomy", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Anatomy", "isDeleted");
            public static readonly Guid Level = AuditLogControlId.Get("Anatomy", "level");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Anatomy", "modSyncState");
            public static readonly Guid ParentId = AuditLogControlId.Get("Anatomy", "parentId");
            public static readonly Guid SortOrder = AuditLogControlId.Get("Anatomy", "sortOrder");
            public static readonly Guid Text = AuditLogControlId.Get("Anatomy", "text");
            public static readonly Guid XCoordinate = AuditLogControlId.Get("Anatomy", "xCoordinate");
            public static readonly Guid YCoordinate = AuditLogControlId.Get("Anatomy", "yCoordinate");
        }

        public static class AssessmentAction
        {
            public static readonly Guid ActionType = AuditLogControlId.Get("AssessmentAction", "actionType");
            public static readonly Guid AllUnits = AuditLogControlId.Get("AssessmentAction", "allUnits");
            public static readonly Guid AssessmentTypeFk = AuditLogControlId.Get("AssessmentAction", "assessmentTypeFk");
            public static readonly Guid Condition = AuditLogControlId.Get("AssessmentAction", "condition");
            public static readonly Guid Description = AuditLogControlId.Get("AssessmentAction", "description");
            public static readonly Guid Id = AuditLogControlId.Get("AssessmentAction", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AssessmentAction", "isDeleted");
            public static readonly Guid MaxDefinitionVersion = AuditLogControlId.Get("AssessmentAction", "maxDefinitionVersion");
            public static readonly Guid MinDefinitionVersion = AuditLogControlId.Get("AssessmentAction", "minDefinitionVersion");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AssessmentAction", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("AssessmentAction", "name");
            public static readonly Guid Status = AuditLogControlId.Get("AssessmentAction", "status");
            public static readonly Guid TriggerType = AuditLogControlId.Get("AssessmentAction", "triggerType");
        }

        public static class AssessmentActionOutputEmail
        {
            public static readonly Guid AssessmentActionFk = AuditLogControlId.Get("AssessmentActionOutputEmail", "assessmentActionFk");
            public static readonly Guid AttachReport = AuditLogControlId.Get("AssessmentActionOutputEmail", "attachReport");
            public static readonly Guid EmailTemplateFileFk = AuditLogControlId.Get("AssessmentActionOutputEmail", "emailTemplateFileFk");
            public static readonly Guid Id = AuditLogControlId.Get("AssessmentActionOutputEmail", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AssessmentActionOutputEmail", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AssessmentActionOutputEmail", "modSyncState");
        }

        public static class AssessmentActionOutputEmailRecipientGroup
        {
            public static readonly Guid AssessmentActionOutputEmailFk = AuditLogControlId.Get("AssessmentActionOutputEmailRecipientGroup", "assessmentActionOutputEmailFk");
            public static readonly Guid Id = AuditLogControlId.Get("AssessmentActionOutputEmailRecipientGroup", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AssessmentActionOutputEmailRecipientGroup", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AssessmentActionOutputEmailRecipientGroup", "modSyncState");
            public static readonly Guid RecipientGroupFk = AuditLogControlId.Get("AssessmentActionOutputEmailRecipientGroup", "recipientGroupFk");
        }

        public static class AssessmentActionUnit
        {
            public static readonly Guid AssessmentActionFk = AuditLogControlId.Get("AssessmentActionUnit", "assessmentActionFk");
            public static readonly Guid Id = AuditLogControlId.Get("AssessmentActionUnit", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AssessmentActionUnit", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AssessmentActionUnit", "modSyncState");
            public static readonly Guid UnitFk = AuditLogControlId.Get("AssessmentActionUnit", "unitFk");
        }

        public static class AssessmentSignature
        {
            public static readonly Guid FullName = AuditLogControlId.Get("AssessmentSignature", "fullName");
            public static readonly Guid Id = AuditLogControlId.Get("AssessmentSignature", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AssessmentSignature", "isDeleted");
            public static readonly Guid MedicalCredentials = AuditLogControlId.Get("AssessmentSignature", "medicalCredentials");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AssessmentSignature", "modSyncState");
            public static readonly Guid SeriesFk = AuditLogControlId.Get("AssessmentSignature", "seriesFk");
            public static readonly Guid SignedDate = AuditLogControlId.Get("AssessmentSignature", "signedDate");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("AssessmentSignature", "staffUserFk");
        }

        public static class AssessmentType
        {
            public static readonly Guid Abbreviation = AuditLogControlId.Get("AssessmentType", "abbreviation");
            public static readonly Guid ApplicationRights = AuditLogControlId.Get("AssessmentType", "applicationRights");
            public static readonly Guid CanIncludeInProgressNote = AuditLogControlId.Get("AssessmentType", "canIncludeInProgressNote");
            public static readonly Guid Id = AuditLogControlId.Get("AssessmentType", "id");
            public static readonly Guid IsAllNotesIncluded = AuditLogControlId.Get("AssessmentType", "isAllNotesIncluded");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AssessmentType", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AssessmentType", "modSyncState");
            public static readonly Guid OrderIndex = AuditLogControlId.Get("AssessmentType", "orderIndex");
            /// <summary>
            /// Inside this class, Type names this field, so System.Type has to be written in full.
            /// </summary>
            public static readonly Guid Type = AuditLogControlId.Get("AssessmentType", "type");
        }

        public static class AssessmentTypeVersion
        {
            public static readonly Guid AssessmentTypeFk = AuditLogControlId.Get("AssessmentTypeVersion", "assessmentTypeFk");
            public static readonly Guid DefinitionVersion = AuditLogControlId.Get("AssessmentTypeVersion", "definitionVersion");
            public static readonly Guid Description = AuditLogControlId.Get("AssessmentTypeVersion", "description");
            public static readonly Guid Id = AuditLogControlId.Get("AssessmentTypeVersion", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AssessmentTypeVersion", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AssessmentTypeVersion", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("AssessmentTypeVersion", "name");
            public static readonly Guid PublishDate = AuditLogControlId.Get("AssessmentTypeVersion", "publishDate");
            public static readonly Guid ReportNameTemplate = AuditLogControlId.Get("AssessmentTypeVersion", "reportNameTemplate");
            public static readonly Guid ReportTemplateFk = AuditLogControlId.Get("AssessmentTypeVersion", "reportTemplateFk");
            public static readonly Guid RetiredDate = AuditLogControlId.Get("AssessmentTypeVersion", "retiredDate");
            public static readonly Guid VersionType = AuditLogControlId.Get("AssessmentTypeVersion", "versionType");
        }

        public static class AttributeFile
        {
            public static readonly Guid FileName = AuditLogControlId.Get("AttributeFile", "fileName");
            public static readonly Guid FileType = AuditLogControlId.Get("AttributeFile", "fileType");
            public static readonly Guid Id = AuditLogControlId.Get("AttributeFile", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AttributeFile", "isDeleted");
            public static readonly Guid MimeType = AuditLogControlId.Get("AttributeFile", "mimeType");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AttributeFile", "modSyncState");
            public static readonly Guid UploadedDate = AuditLogControlId.Get("AttributeFile", "uploadedDate");
        }

        public static class AttributeLookup
        {
            public static readonly Guid AttributeLookupKey = AuditLogControlId.Get("AttributeLookup", "attributeLookupKey");
            public static readonly Guid AttributeTypeFk = AuditLogControlId.Get("AttributeLookup", "attributeTypeFk");
            public static readonly Guid Code = AuditLogControlId.Get("AttributeLookup", "code");
            public static readonly Guid Id = AuditLogControlId.Get("AttributeLookup", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AttributeLookup", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AttributeLookup", "modSyncState");
            public static readonly Guid OrderIndex = AuditLogControlId.Get("AttributeLookup", "orderIndex");
            public static readonly Guid Text = AuditLogControlId.Get("AttributeLookup", "text");
            public static readonly Guid Value = AuditLogControlId.Get("AttributeLookup", "value");
        }

        public static class AttributeSet
        {
            public static readonly Guid AttributeSetKey = AuditLogControlId.Get("AttributeSet", "attributeSetKey");
            public static readonly Guid Description = AuditLogControlId.Get("AttributeSet", "description");
            public static readonly Guid EditorInfo = AuditLogControlId.Get("AttributeSet", "editorInfo");
            public static readonly Guid Id = AuditLogControlId.Get("AttributeSet", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AttributeSet", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AttributeSet", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("AttributeSet", "name");
            public static readonly Guid PatientNoteAssessmentTypeFk = AuditLogControlId.Get("AttributeSet", "patientNoteAssessmentTypeFk");
            public static readonly Guid PublishDate = AuditLogControlId.Get("AttributeSet", "publishDate");
            /// <summary>
            /// Inside this class, Type names this field, so System.Type has to be written in full.
            /// </summary>
            public static readonly Guid Type = AuditLogControlId.Get("AttributeSet", "type");
            public static readonly Guid VersionType = AuditLogControlId.Get("AttributeSet", "versionType");
            public static readonly Guid ViewerInfo = AuditLogControlId.Get("AttributeSet", "viewerInfo");
        }

        public static class AttributeSetAssessmentTypeVersion
        {
            public static readonly Guid AssessmentTypeVersionFk = AuditLogControlId.Get("AttributeSetAssessmentTypeVersion", "assessmentTypeVersionFk");
            public static readonly Guid AttributeSetFk = AuditLogControlId.Get("AttributeSetAssessmentTypeVersion", "attributeSetFk");
            public static readonly Guid Id = AuditLogControlId.Get("AttributeSetAssessmentTypeVersion", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AttributeSetAssessmentTypeVersion", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AttributeSetAssessmentTypeVersion", "modSyncState");
            public static readonly Guid OrderIndex = AuditLogControlId.Get("AttributeSetAssessmentTypeVersion", "orderIndex");
        }

        public static class AttributeSetValidation
        {
            public static readonly Guid AttributeSetFk = AuditLogControlId.Get("AttributeSetValidation", "attributeSetFk");
            public static readonly Guid DisplayAttributeTypeFk = AuditLogControlId.Get("AttributeSetValidation", "displayAttributeTypeFk");
            public static readonly Guid EvaluationOrder = AuditLogControlId.Get("AttributeSetValidation", "evaluationOrder");
            public static readonly Guid Id = AuditLogControlId.Get("AttributeSetValidation", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AttributeSetValidation", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AttributeSetValidation", "modSyncState");
            public static readonly Guid ValidationErrorMessage = AuditLogControlId.Get("AttributeSetValidation", "validationErrorMessage");
            public static readonly Guid ValidationExpression = AuditLogControlId.Get("AttributeSetValidation", "validationExpression");
        }

        public static class AttributeType
        {
            public static readonly Guid AcceptedFileTypes = AuditLogControlId.Get("AttributeType", "acceptedFileTypes");
            public static readonly Guid AllowBarcode = AuditLogControlId.Get("AttributeType", "allowBarcode");
            public static readonly Guid AttributeSetFk = AuditLogControlId.Get("AttributeType", "attributeSetFk");
            public static readonly Guid AttributeTypeKey = AuditLogControlId.Get("AttributeType", "attributeTypeKey");
            public static readonly Guid CalculatedValueDecimalPlaces = AuditLogControlId.Get("AttributeType", "calculatedValueDecimalPlaces");
            public static readonly Guid CalculatedValueExpression = AuditLogControlId.Get("AttributeType", "calculatedValueExpression");
            public static readonly Guid DataType = AuditLogControlId.Get("AttributeType", "dataType");
            public static readonly Guid Export = AuditLogControlId.Get("AttributeType", "export");
            public static readonly Guid ExportName = AuditLogControlId.Get("AttributeType", "exportName");
            public static readonly Guid FieldWidth = AuditLogControlId.Get("AttributeType", "fieldWidth");
            public static readonly Guid Id = AuditLogControlId.Get("AttributeType", "id");
            public static readonly Guid IdDigits = AuditLogControlId.Get("AttributeType", "idDigits");
            public static readonly Guid IdPrefix = AuditLogControlId.Get("AttributeType", "idPrefix");
            public static readonly Guid Identifier = AuditLogControlId.Get("AttributeType", "identifier");
            public static readonly Guid ImageCaptureSource = AuditLogControlId.Get("AttributeType", "imageCaptureSource");
            public static readonly Guid InfoEditMode = AuditLogControlId.Get("AttributeType", "infoEditMode");
            public static readonly Guid InfoViewMode = AuditLogControlId.Get("AttributeType", "infoViewMode");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AttributeType", "isDeleted");
            public static readonly Guid IsIdAutoGenerated = AuditLogControlId.Get("AttributeType", "isIdAutoGenerated");
            public static readonly Guid IsMultiLine = AuditLogControlId.Get("AttributeType", "isMultiLine");
            public static readonly Guid IsPersistent = AuditLogControlId.Get("AttributeType", "isPersistent");
            public static readonly Guid IsRequired = AuditLogControlId.Get("AttributeType", "isRequired");
            public static readonly Guid IsVisible = AuditLogControlId.Get("AttributeType", "isVisible");
            public static readonly Guid LookupTypeFk = AuditLogControlId.Get("AttributeType", "lookupTypeFk");
            public static readonly Guid MaxValue = AuditLogControlId.Get("AttributeType", "maxValue");
            public static readonly Guid MinValue = AuditLogControlId.Get("AttributeType", "minValue");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AttributeType", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("AttributeType", "name");
            public static readonly Guid OrderIndex = AuditLogControlId.Get("AttributeType", "orderIndex");
            public static readonly Guid Step = AuditLogControlId.Get("AttributeType", "step");
            public static readonly Guid UnitString = AuditLogControlId.Get("AttributeType", "unitString");
            public static readonly Guid ValidationErrorMessage = AuditLogControlId.Get("AttributeType", "validationErrorMessage");
            public static readonly Guid ValidationRegex = AuditLogControlId.Get("AttributeType", "validationRegex");
            public static readonly Guid VariableName = AuditLogControlId.Get("AttributeType", "variableName");
            public static readonly Guid VisibilityExpression = AuditLogControlId.Get("AttributeType", "visibilityExpression");
            public static readonly Guid WarnIfNotUnique = AuditLogControlId.Get("AttributeType", "warnIfNotUnique");
        }

        /// <summary>
        /// Inside AuditLogControlIds, the name AuditLog means this nested class and hides the
        /// Silhouette.AuditLog namespace, so the namespace must be written as
        /// global::Silhouette.AuditLog here.
        /// </summary>
        public static class AuditLog
        {
            public static readonly Guid AuditLogActionFk = AuditLogControlId.Get("AuditLog", "auditLogActionFk");
            /// <summary>
            /// Hashed as "AuditLog.auditLogControlFK", with a capital "FK". "auditLogControlFk"
            /// would give a different id.
            /// </summary>
            public static readonly Guid AuditLogControlFK = AuditLogControlId.Get("AuditLog", "auditLogControlFK");
            public static readonly Guid ChangedDate = AuditLogControlId.Get("AuditLog", "changedDate");
            public static readonly Guid ClientId = AuditLogControlId.Get("AuditLog", "clientId");
            public static readonly Guid Id = AuditLogControlId.Get("AuditLog", "id");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AuditLog", "modSyncState");
            public static readonly Guid NewValue = AuditLogControlId.Get("AuditLog", "newValue");
            public static readonly Guid NewValueObjectId = AuditLogControlId.Get("AuditLog", "newValueObjectId");
            public static readonly Guid ObjectId = AuditLogControlId.Get("AuditLog", "objectId");
            public static readonly Guid OldValue = AuditLogControlId.Get("AuditLog", "oldValue");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("AuditLog", "staffUserFk");
        }

        public static class AuditLogAction
        {
            public static readonly Guid ActionDate = AuditLogControlId.Get("AuditLogAction", "actionDate");
            public static readonly Guid CentralDate = AuditLogControlId.Get("AuditLogAction", "centralDate");
            public static readonly Guid ClientId = AuditLogControlId.Get("AuditLogAction", "clientId");
            public static readonly Guid ClientIp = AuditLogControlId.Get("AuditLogAction", "clientIp");
            public static readonly Guid Description = AuditLogControlId.Get("AuditLogAction", "description");
            public static readonly Guid DeviceFk = AuditLogControlId.Get("AuditLogAction", "deviceFk");
            public static readonly Guid Id = AuditLogControlId.Get("AuditLogAction", "id");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AuditLogAction", "modSyncState");
            public static readonly Guid ObjectId = AuditLogControlId.Get("AuditLogAction", "objectId");
            public static readonly Guid RolledBack = AuditLogControlId.Get("AuditLogAction", "rolledBack");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("AuditLogAction", "staffUserFk");
            public static readonly Guid UnitFk = AuditLogControlId.Get("AuditLogAction", "unitFk");
        }

        public static class AuditLogActionType
        {
            public static readonly Guid Action = AuditLogControlId.Get("AuditLogActionType", "action");
            public static readonly Guid AuditLogActionFk = AuditLogControlId.Get("AuditLogActionType", "auditLogActionFk");
            public static readonly Guid Child = AuditLogControlId.Get("AuditLogActionType", "child");
            public static readonly Guid Id = AuditLogControlId.Get("AuditLogActionType", "id");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AuditLogActionType", "modSyncState");
            public static readonly Guid ObjectId = AuditLogControlId.Get("AuditLogActionType", "objectId");
        }

        /// <summary>
        /// This class differs from AuditLogControlId only by the final "Id". The Get calls in this
        /// file reach the class that derives the ids.
        /// </summary>
        public static class AuditLogControl
        {
            public static readonly Guid DisplayProperty = AuditLogControlId.Get("AuditLogControl", "displayProperty");
            public static readonly Guid DisplayType = AuditLogControlId.Get("AuditLogControl", "displayType");
            public static readonly Guid Id = AuditLogControlId.Get("AuditLogControl", "id");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AuditLogControl", "modSyncState");
            public static readonly Guid ObjectProperty = AuditLogControlId.Get("AuditLogControl", "objectProperty");
            public static readonly Guid ObjectType = AuditLogControlId.Get("AuditLogControl", "objectType");
        }

        public static class AuthenticationCertificate
        {
            public static readonly Guid AzureClientId = AuditLogControlId.Get("AuthenticationCertificate", "azureClientId");
            public static readonly Guid ClientCode = AuditLogControlId.Get("AuthenticationCertificate", "clientCode");
            public static readonly Guid Data = AuditLogControlId.Get("AuthenticationCertificate", "data");
            public static readonly Guid Expiry = AuditLogControlId.Get("AuthenticationCertificate", "expiry");
            public static readonly Guid Id = AuditLogControlId.Get("AuthenticationCertificate", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("AuthenticationCertificate", "isDeleted");
            public static readonly Guid IssuedAt = AuditLogControlId.Get("AuthenticationCertificate", "issuedAt");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("AuthenticationCertificate", "modSyncState");
            public static readonly Guid State = AuditLogControlId.Get("AuthenticationCertificate", "state");
            public static readonly Guid Subject = AuditLogControlId.Get("AuthenticationCertificate", "subject");
            public static readonly Guid Thumbprint = AuditLogControlId.Get("AuthenticationCertificate", "thumbprint");
        }

        public static class BackgroundTableSync
        {
            public static readonly Guid Id = AuditLogControlId.Get("BackgroundTableSync", "id");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("BackgroundTableSync", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("BackgroundTableSync", "name");
            /// <summary>
            /// Inside this class, Order names this field, so the sibling class has to be written as
            /// AuditLogControlIds.Order.
            /// </summary>
            public static readonly Guid Order = AuditLogControlId.Get("BackgroundTableSync", "order");
            public static readonly Guid State = AuditLogControlId.Get("BackgroundTableSync", "state");
            public static readonly Guid TempName = AuditLogControlId.Get("BackgroundTableSync", "tempName");
            /// <summary>
            /// "where" and "order" are hashed as plain text; that they are SQL words makes no
            /// difference to the id.
            /// </summary>
            public static readonly Guid Where = AuditLogControlId.Get("BackgroundTableSync", "where");
        }

        /// <summary>
        /// This table has no modSyncState entry, so none of its fields appear under that name.
        /// </summary>
        public static class ClinicalExport
        {
            public static readonly Guid AssessmentTypeVersionFk = AuditLogControlId.Get("ClinicalExport", "assessmentTypeVersionFk");
            public static readonly Guid CreatedDateTime = AuditLogControlId.Get("ClinicalExport", "createdDateTime");
            public static readonly Guid ExportType = AuditLogControlId.Get("ClinicalExport", "exportType");
            public static readonly Guid FileName = AuditLogControlId.Get("ClinicalExport", "fileName");
            public static readonly Guid FromDateTime = AuditLogControlId.Get("ClinicalExport", "fromDateTime");
            public static readonly Guid HangFireJobId = AuditLogControlId.Get("ClinicalExport", "hangFireJobId");
            public static readonly Guid Id = AuditLogControlId.Get("ClinicalExport", "id");
            public static readonly Guid IsDataArchive = AuditLogControlId.Get("ClinicalExport", "isDataArchive");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ClinicalExport", "isDeleted");
            public static readonly Guid PatientFk = AuditLogControlId.Get("ClinicalExport", "patientFk");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("ClinicalExport", "staffUserFk");
            public static readonly Guid Status = AuditLogControlId.Get("ClinicalExport", "status");
            public static readonly Guid ToDateTime = AuditLogControlId.Get("ClinicalExport", "toDateTime");
        }

        /// <summary>
        /// Like ClinicalExport, there is no modSyncState entry here.
        /// </summary>
        public static class ClinicalExportUnit
        {
            public static readonly Guid ClinicalExportFk = AuditLogControlId.Get("ClinicalExportUnit", "clinicalExportFk");
            public static readonly Guid Id = AuditLogControlId.Get("ClinicalExportUnit", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ClinicalExportUnit", "isDeleted");
            public static readonly Guid UnitFk = AuditLogControlId.Get("ClinicalExportUnit", "unitFk");
        }

        public static class Configuration
        {
            public static readonly Guid Id = AuditLogControlId.Get("Configuration", "id");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Configuration", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("Configuration", "name");
            public static readonly Guid SyncAllowed = AuditLogControlId.Get("Configuration", "syncAllowed");
            public static readonly Guid Value = AuditLogControlId.Get("Configuration", "value");
        }

        public static class CustomFile
        {
            public static readonly Guid Etag = AuditLogControlId.Get("CustomFile", "etag");
            public static readonly Guid Filename = AuditLogControlId.Get("CustomFile", "filename");
            public static readonly Guid Id = AuditLogControlId.Get("CustomFile", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("CustomFile", "isDeleted");
            public static readonly Guid Key = AuditLogControlId.Get("CustomFile", "key");
            public static readonly Guid MimeType = AuditLogControlId.Get("CustomFile", "mimeType");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("CustomFile", "modSyncState");
        }

        public static class Dashboard
        {
            public static readonly Guid Id = AuditLogControlId.Get("Dashboard", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Dashboard", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Dashboard", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("Dashboard", "name");
            public static readonly Guid Template = AuditLogControlId.Get("Dashboard", "template");
        }

        /// <summary>
        /// There is no modSyncState entry here either.
        /// </summary>
        public static class DataArchive
        {
            public static readonly Guid CreatedDateTime = AuditLogControlId.Get("DataArchive", "createdDateTime");
            public static readonly Guid CreatedStaffUserFk = AuditLogControlId.Get("DataArchive", "createdStaffUserFk");
            public static readonly Guid HangFireJobId = AuditLogControlId.Get("DataArchive", "hangFireJobId");
            public static readonly Guid Id = AuditLogControlId.Get("DataArchive", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("DataArchive", "isDeleted");
            public static readonly Guid Name = AuditLogControlId.Get("DataArchive", "name");
            public static readonly Guid OutputFilePath = AuditLogControlId.Get("DataArchive", "outputFilePath");
            public static readonly Guid Status = AuditLogControlId.Get("DataArchive", "status");
        }

        public static class DataArchiveUnit
        {
            public static readonly Guid DataArchiveFk = AuditLogControlId.Get("DataArchiveUnit", "dataArchiveFk");
            public static readonly Guid Id = AuditLogControlId.Get("DataArchiveUnit", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("DataArchiveUnit", "isDeleted");
            public static readonly Guid UnitFk = AuditLogControlId.Get("DataArchiveUnit", "unitFk");
        }

        public static class DefaultUnitFilter
        {
            /// <summary>
            /// Unlike the other fields here, this name starts with a capital letter. The id is that
            /// of "DefaultUnitFilter.ApplyShortlistFilter", and "applyShortlistFilter" would give
            /// another.
            /// </summary>
            public static readonly Guid ApplyShortlistFilter = AuditLogControlId.Get("DefaultUnitFilter", "ApplyShortlistFilter");
            public static readonly Guid DateOfBirth = AuditLogControlId.Get("DefaultUnitFilter", "dateOfBirth");
            public static readonly Guid Id = AuditLogControlId.Get("DefaultUnitFilter", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("DefaultUnitFilter", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("DefaultUnitFilter", "modSyncState");
            public static readonly Guid Units = AuditLogControlId.Get("DefaultUnitFilter", "units");
            public static readonly Guid UserFk = AuditLogControlId.Get("DefaultUnitFilter", "userFk");
        }

        public static class DetectedFiducial
        {
            public static readonly Guid CenterX = AuditLogControlId.Get("DetectedFiducial", "centerX");
            public static readonly Guid CenterY = AuditLogControlId.Get("DetectedFiducial", "centerY");
            public static readonly Guid Edge1X = AuditLogControlId.Get("DetectedFiducial", "edge1X");
            public static readonly Guid Edge1Y = AuditLogControlId.Get("DetectedFiducial", "edge1Y");
            public static readonly Guid Edge2X = AuditLogControlId.Get("DetectedFiducial", "edge2X");
            public static readonly Guid Edge2Y = AuditLogControlId.Get("DetectedFiducial", "edge2Y");
            public static readonly Guid Id = AuditLogControlId.Get("DetectedFiducial", "id");
            public static readonly Guid ImageCaptureFk = AuditLogControlId.Get("DetectedFiducial", "imageCaptureFk");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("DetectedFiducial", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("DetectedFiducial", "modSyncState");
            public static readonly Guid Points = AuditLogControlId.Get("DetectedFiducial", "points");
        }

        public static class Device
        {
            public static readonly Guid DeviceId = AuditLogControlId.Get("Device", "deviceId");
            public static readonly Guid Id = AuditLogControlId.Get("Device", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Device", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Device", "modSyncState");
        }

        public static class Email
        {
            public static readonly Guid Body = AuditLogControlId.Get("Email", "body");
            public static readonly Guid Created = AuditLogControlId.Get("Email", "created");
            public static readonly Guid Id = AuditLogControlId.Get("Email", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Email", "isDeleted");
            public static readonly Guid LastRetryDate = AuditLogControlId.Get("Email", "lastRetryDate");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Email", "modSyncState");
            public static readonly Guid NextRetryDate = AuditLogControlId.Get("Email", "nextRetryDate");
            public static readonly Guid RetryFrequency = AuditLogControlId.Get("Email", "retryFrequency");
            public static readonly Guid Status = AuditLogControlId.Get("Email", "status");
            public static readonly Guid Subject = AuditLogControlId.Get("Email", "subject");
            public static readonly Guid SystemEventId = AuditLogControlId.Get("Email", "systemEventId");
            public static readonly Guid To = AuditLogControlId.Get("Email", "to");
            /// <summary>
            /// Inside this class, Type names this field, so System.Type has to be written in full.
            /// </summary>
            public static readonly Guid Type = AuditLogControlId.Get("Email", "type");
        }

        public static class EmailAttachment
        {
            public static readonly Guid Attachment = AuditLogControlId.Get("EmailAttachment", "attachment");
            public static readonly Guid Created = AuditLogControlId.Get("EmailAttachment", "created");
            public static readonly Guid EmailFk = AuditLogControlId.Get("EmailAttachment", "emailFk");
            public static readonly Guid Id = AuditLogControlId.Get("EmailAttachment", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("EmailAttachment", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("EmailAttachment", "modSyncState");
        }

        /// <summary>
        /// This table has neither an isDeleted nor a modSyncState entry.
        /// </summary>
        public static class EmailStatistics
        {
            public static readonly Guid EmailsSent = AuditLogControlId.Get("EmailStatistics", "emailsSent");
            public static readonly Guid Id = AuditLogControlId.Get("EmailStatistics", "id");
            public static readonly Guid SystemEvents = AuditLogControlId.Get("EmailStatistics", "systemEvents");
        }

        public static class EmailTemplateFile
        {
            public static readonly Guid CreatedDate = AuditLogControlId.Get("EmailTemplateFile", "createdDate");
            public static readonly Guid DisplayFilename = AuditLogControlId.Get("EmailTemplateFile", "displayFilename");
            public static readonly Guid FileName = AuditLogControlId.Get("EmailTemplateFile", "fileName");
            public static readonly Guid Id = AuditLogControlId.Get("EmailTemplateFile", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("EmailTemplateFile", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("EmailTemplateFile", "modSyncState");
            public static readonly Guid Subject = AuditLogControlId.Get("EmailTemplateFile", "subject");
        }

        public static class Encounter
        {
            public static readonly Guid AssessmentTypeVersionFk = AuditLogControlId.Get("Encounter", "assessmentTypeVersionFk");
            public static readonly Guid EncounterId = AuditLogControlId.Get("Encounter", "encounterId");
            public static readonly Guid Id = AuditLogControlId.Get("Encounter", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Encounter", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Encounter", "modSyncState");
            public static readonly Guid PatientFk = AuditLogControlId.Get("Encounter", "patientFk");
        }

        public static class EncounterAttribute
        {
            public static readonly Guid AttributeTypeFk = AuditLogControlId.Get("EncounterAttribute", "attributeTypeFk");
            public static readonly Guid EncounterFk = AuditLogControlId.Get("EncounterAttribute", "encounterFk");
            public static readonly Guid Id = AuditLogControlId.Get("EncounterAttribute", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("EncounterAttribute", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("EncounterAttribute", "modSyncState");
            public static readonly Guid Value = AuditLogControlId.Get("EncounterAttribute", "value");
        }

        public static class EnvironmentVariable
        {
            public static readonly Guid Id = AuditLogControlId.Get("EnvironmentVariable", "id");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("EnvironmentVariable", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("EnvironmentVariable", "name");
            public static readonly Guid Value = AuditLogControlId.Get("EnvironmentVariable", "value");
        }

        public static class ExternalAuthenticationProvider
        {
            public static readonly Guid DisplayName = AuditLogControlId.Get("ExternalAuthenticationProvider", "displayName");
            public static readonly Guid Id = AuditLogControlId.Get("ExternalAuthenticationProvider", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ExternalAuthenticationProvider", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ExternalAuthenticationProvider", "modSyncState");
            public static readonly Guid Scheme = AuditLogControlId.Get("ExternalAuthenticationProvider", "scheme");
        }

        public static class ExternalAuthenticationProviderAccessGroupKey
        {
            public static readonly Guid AccessGroupFk = AuditLogControlId.Get("ExternalAuthenticationProviderAccessGroupKey", "accessGroupFk");
            public static readonly Guid ExternalAuthenticationProviderFk = AuditLogControlId.Get("ExternalAuthenticationProviderAccessGroupKey", "externalAuthenticationProviderFk");
            public static readonly Guid Id = AuditLogControlId.Get("ExternalAuthenticationProviderAccessGroupKey", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ExternalAuthenticationProviderAccessGroupKey", "isDeleted");
            public static readonly Guid Key = AuditLogControlId.Get("ExternalAuthenticationProviderAccessGroupKey", "key");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ExternalAuthenticationProviderAccessGroupKey", "modSyncState");
        }

        public static class ExternalAuthenticationProviderRoleKey
        {
            public static readonly Guid ExternalAuthenticationProviderFk = AuditLogControlId.Get("ExternalAuthenticationProviderRoleKey", "externalAuthenticationProviderFk");
            public static readonly Guid Id = AuditLogControlId.Get("ExternalAuthenticationProviderRoleKey", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ExternalAuthenticationProviderRoleKey", "isDeleted");
            public static readonly Guid Key = AuditLogControlId.Get("ExternalAuthenticationProviderRoleKey", "key");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ExternalAuthenticationProviderRoleKey", "modSyncState");
            public static readonly Guid RoleFk = AuditLogControlId.Get("ExternalAuthenticationProviderRoleKey", "roleFk");
        }

        public static class FiducialType
        {
            public static readonly Guid Brand = AuditLogControlId.Get("FiducialType", "brand");
            public static readonly Guid Diameter = AuditLogControlId.Get("FiducialType", "diameter");
            public static readonly Guid Enabled = AuditLogControlId.Get("FiducialType", "enabled");
            public static readonly Guid Id = AuditLogControlId.Get("FiducialType", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("FiducialType", "isDeleted");
            public static readonly Guid IsSystemDefault = AuditLogControlId.Get("FiducialType", "isSystemDefault");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("FiducialType", "modSyncState");
            public static readonly Guid PurchasingDetails = AuditLogControlId.Get("FiducialType", "purchasingDetails");
            public static readonly Guid ShortName = AuditLogControlId.Get("FiducialType", "shortName");
            public static readonly Guid SupplierDescription = AuditLogControlId.Get("FiducialType", "supplierDescription");
        }

        public static class ImageCapture
        {
            public static readonly Guid CapturedByStaffUserFk = AuditLogControlId.Get("ImageCapture", "capturedByStaffUserFk");
            public static readonly Guid Date = AuditLogControlId.Get("ImageCapture", "date");
            public static readonly Guid DeviceFk = AuditLogControlId.Get("ImageCapture", "deviceFk");
            public static readonly Guid Height = AuditLogControlId.Get("ImageCapture", "height");
            public static readonly Guid Id = AuditLogControlId.Get("ImageCapture", "id");
            public static readonly Guid ImageFormatFk = AuditLogControlId.Get("ImageCapture", "imageFormatFk");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ImageCapture", "isDeleted");
            public static readonly Guid IsTraceable = AuditLogControlId.Get("ImageCapture", "isTraceable");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ImageCapture", "modSyncState");
            public static readonly Guid PatientFk = AuditLogControlId.Get("ImageCapture", "patientFk");
            public static readonly Guid ShowInBucket = AuditLogControlId.Get("ImageCapture", "showInBucket");
            public static readonly Guid SourceImageCaptureFk = AuditLogControlId.Get("ImageCapture", "sourceImageCaptureFk");
            public static readonly Guid Width = AuditLogControlId.Get("ImageCapture", "width");
            public static readonly Guid WoundAttributeFk = AuditLogControlId.Get("ImageCapture", "woundAttributeFk");
        }

        public static class ImageCaptureStatus
        {
            public static readonly Guid Id = AuditLogControlId.Get("ImageCaptureStatus", "id");
            public static readonly Guid ImageCaptureFk = AuditLogControlId.Get("ImageCaptureStatus", "imageCaptureFk");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ImageCaptureStatus", "modSyncState");
            public static readonly Guid State = AuditLogControlId.Get("ImageCaptureStatus", "state");
        }

        public static class ImageCaptureValidation
        {
            public static readonly Guid AttributeTypeFk = AuditLogControlId.Get("ImageCaptureValidation", "attributeTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("ImageCaptureValidation", "id");
            public static readonly Guid ImageMax = AuditLogControlId.Get("ImageCaptureValidation", "imageMax");
            public static readonly Guid ImageMin = AuditLogControlId.Get("ImageCaptureValidation", "imageMin");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ImageCaptureValidation", "modSyncState");
            public static readonly Guid OutlineMax = AuditLogControlId.Get("ImageCaptureValidation", "outlineMax");
            public static readonly Guid OutlineMin = AuditLogControlId.Get("ImageCaptureValidation", "outlineMin");
            public static readonly Guid RulerMax = AuditLogControlId.Get("ImageCaptureValidation", "rulerMax");
            public static readonly Guid RulerMin = AuditLogControlId.Get("ImageCaptureValidation", "rulerMin");
        }

        public static class ImageFormat
        {
            public static readonly Guid AllowTracing = AuditLogControlId.Get("ImageFormat", "allowTracing");
            public static readonly Guid Description = AuditLogControlId.Get("ImageFormat", "description");
            public static readonly Guid Format = AuditLogControlId.Get("ImageFormat", "format");
            public static readonly Guid HasLaserDetection = AuditLogControlId.Get("ImageFormat", "hasLaserDetection");
            public static readonly Guid Id = AuditLogControlId.Get("ImageFormat", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ImageFormat", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ImageFormat", "modSyncState");
            public static readonly Guid ShowInBucket = AuditLogControlId.Get("ImageFormat", "showInBucket");
        }

        public static class IntegrationEvent
        {
            public static readonly Guid Created = AuditLogControlId.Get("IntegrationEvent", "created");
            public static readonly Guid EventData = AuditLogControlId.Get("IntegrationEvent", "eventData");
            public static readonly Guid EventType = AuditLogControlId.Get("IntegrationEvent", "eventType");
            public static readonly Guid Id = AuditLogControlId.Get("IntegrationEvent", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("IntegrationEvent", "isDeleted");
            public static readonly Guid LastRetryDate = AuditLogControlId.Get("IntegrationEvent", "lastRetryDate");
            public static readonly Guid NextRetryDate = AuditLogControlId.Get("IntegrationEvent", "nextRetryDate");
            public static readonly Guid RetryFrequency = AuditLogControlId.Get("IntegrationEvent", "retryFrequency");
            public static readonly Guid Status = AuditLogControlId.Get("IntegrationEvent", "status");
            public static readonly Guid SystemEventFk = AuditLogControlId.Get("IntegrationEvent", "systemEventFk");
        }

        public static class LoginAttemptLog
        {
            public static readonly Guid ClientId = AuditLogControlId.Get("LoginAttemptLog", "clientId");
            public static readonly Guid DateOccurred = AuditLogControlId.Get("LoginAttemptLog", "dateOccurred");
            public static readonly Guid Id = AuditLogControlId.Get("LoginAttemptLog", "id");
            public static readonly Guid Login = AuditLogControlId.Get("LoginAttemptLog", "login");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("LoginAttemptLog", "modSyncState");
            public static readonly Guid Provider = AuditLogControlId.Get("LoginAttemptLog", "provider");
            public static readonly Guid Reason = AuditLogControlId.Get("LoginAttemptLog", "reason");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("LoginAttemptLog", "staffUserFk");
        }

        public static class LookupType
        {
            public static readonly Guid Description = AuditLogControlId.Get("LookupType", "description");
            public static readonly Guid Id = AuditLogControlId.Get("LookupType", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("LookupType", "isDeleted");
            public static readonly Guid LastUpdated = AuditLogControlId.Get("LookupType", "lastUpdated");
            public static readonly Guid LastUpdatedByStaffUserFk = AuditLogControlId.Get("LookupType", "lastUpdatedByStaffUserFk");
            public static readonly Guid LookupItemCount = AuditLogControlId.Get("LookupType", "lookupItemCount");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("LookupType", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("LookupType", "name");
        }

        public static class Message
        {
            public static readonly Guid AssessmentFk = AuditLogControlId.Get("Message", "assessmentFk");
            public static readonly Guid AssessmentTypeVersionFk = AuditLogControlId.Get("Message", "assessmentTypeVersionFk");
            public static readonly Guid CreationDate = AuditLogControlId.Get("Message", "creationDate");
            public static readonly Guid Id = AuditLogControlId.Get("Message", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Message", "isDeleted");
            public static readonly Guid MessageId = AuditLogControlId.Get("Message", "messageId");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Message", "modSyncState");
            public static readonly Guid PatientFk = AuditLogControlId.Get("Message", "patientFk");
            public static readonly Guid State = AuditLogControlId.Get("Message", "state");
            public static readonly Guid Summary = AuditLogControlId.Get("Message", "summary");
            public static readonly Guid ViewedUserFk = AuditLogControlId.Get("Message", "viewedUserFk");
        }

        public static class MessageAttribute
        {
            public static readonly Guid AttributeTypeFk = AuditLogControlId.Get("MessageAttribute", "attributeTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("MessageAttribute", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("MessageAttribute", "isDeleted");
            public static readonly Guid MessageFk = AuditLogControlId.Get("MessageAttribute", "messageFk");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("MessageAttribute", "modSyncState");
            public static readonly Guid Value = AuditLogControlId.Get("MessageAttribute", "value");
        }

        public static class MessageAttributeAttributeFile
        {
            public static readonly Guid AttributeFileFk = AuditLogControlId.Get("MessageAttributeAttributeFile", "attributeFileFk");
            public static readonly Guid Id = AuditLogControlId.Get("MessageAttributeAttributeFile", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("MessageAttributeAttributeFile", "isDeleted");
            public static readonly Guid MessageAttributeFk = AuditLogControlId.Get("MessageAttributeAttributeFile", "messageAttributeFk");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("MessageAttributeAttributeFile", "modSyncState");
        }

        public static class Mobile2DImageData
        {
            public static readonly Guid AcceptedByUser = AuditLogControlId.Get("Mobile2DImageData", "acceptedByUser");
            public static readonly Guid FiducialTypeFk = AuditLogControlId.Get("Mobile2DImageData", "fiducialTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("Mobile2DImageData", "id");
            public static readonly Guid ImageCaptureFk = AuditLogControlId.Get("Mobile2DImageData", "imageCaptureFk");
            public static readonly Guid ImageScale = AuditLogControlId.Get("Mobile2DImageData", "imageScale");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Mobile2DImageData", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Mobile2DImageData", "modSyncState");
            public static readonly Guid State = AuditLogControlId.Get("Mobile2DImageData", "state");
        }

        public static class NetworkConfiguration
        {
            public static readonly Guid Id = AuditLogControlId.Get("NetworkConfiguration", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("NetworkConfiguration", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("NetworkConfiguration", "modSyncState");
            public static readonly Guid NetworkDescription = AuditLogControlId.Get("NetworkConfiguration", "networkDescription");
            public static readonly Guid NetworkKey = AuditLogControlId.Get("NetworkConfiguration", "networkKey");
            /// <summary>
            /// Hashed with the capitals as written, "NetworkConfiguration.networkSSID".
            /// </summary>
            public static readonly Guid NetworkSSID = AuditLogControlId.Get("NetworkConfiguration", "networkSSID");
            public static readonly Guid NetworkType = AuditLogControlId.Get("NetworkConfiguration", "networkType");
        }

        /// <summary>
        /// Reached as AuditLogControlIds.Order. Inside BackgroundTableSync, the bare name Order
        /// means that class's field instead.
        /// </summary>
        public static class Order
        {
            public static readonly Guid AssessmentTypeVersionFk = AuditLogControlId.Get("Order", "assessmentTypeVersionFk");
            public static readonly Guid Description = AuditLogControlId.Get("Order", "description");
            public static readonly Guid EncounterFk = AuditLogControlId.Get("Order", "encounterFk");
            public static readonly Guid ExpectedAssessmentTypeFk = AuditLogControlId.Get("Order", "expectedAssessmentTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("Order", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Order", "isDeleted");
            public static readonly Guid LastCentralChangeDate = AuditLogControlId.Get("Order", "lastCentralChangeDate");
            public static readonly Guid MaxAssessments = AuditLogControlId.Get("Order", "maxAssessments");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Order", "modSyncState");
            public static readonly Guid OrderId = AuditLogControlId.Get("Order", "orderId");
            public static readonly Guid ScheduledDateUtc = AuditLogControlId.Get("Order", "scheduledDateUtc");
            public static readonly Guid Status = AuditLogControlId.Get("Order", "status");
        }

        public static class OrderAttribute
        {
            public static readonly Guid AttributeTypeFk = AuditLogControlId.Get("OrderAttribute", "attributeTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("OrderAttribute", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("OrderAttribute", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("OrderAttribute", "modSyncState");
            public static readonly Guid OrderFk = AuditLogControlId.Get("OrderAttribute", "orderFk");
            public static readonly Guid Value = AuditLogControlId.Get("OrderAttribute", "value");
        }

        public static class OrderSeries
        {
            public static readonly Guid Id = AuditLogControlId.Get("OrderSeries", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("OrderSeries", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("OrderSeries", "modSyncState");
            public static readonly Guid OrderFk = AuditLogControlId.Get("OrderSeries", "orderFk");
            public static readonly Guid SeriesFk = AuditLogControlId.Get("OrderSeries", "seriesFk");
        }

        public static class Outline
        {
            public static readonly Guid Area = AuditLogControlId.Get("Outline", "area");
            public static readonly Guid AvgDepth = AuditLogControlId.Get("Outline", "avgDepth");
            public static readonly Guid AxisExtentMethod = AuditLogControlId.Get("Outline", "axisExtentMethod");
            public static readonly Guid Id = AuditLogControlId.Get("Outline", "id");
            public static readonly Guid ImageCaptureFk = AuditLogControlId.Get("Outline", "imageCaptureFk");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Outline", "isDeleted");
            public static readonly Guid Island = AuditLogControlId.Get("Outline", "island");
            /// <summary>
            /// The underscore is part of the hashed text, "Outline.lengthAxis_length".
            /// </summary>
            public static readonly Guid LengthAxis_length = AuditLogControlId.Get("Outline", "lengthAxis_length");
            public static readonly Guid LengthAxis_location = AuditLogControlId.Get("Outline", "lengthAxis_location");
            public static readonly Guid MaxDepth = AuditLogControlId.Get("Outline", "maxDepth");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Outline", "modSyncState");
            public static readonly Guid Perimeter = AuditLogControlId.Get("Outline", "perimeter");
            public static readonly Guid PointCount = AuditLogControlId.Get("Outline", "pointCount");
            public static readonly Guid Points = AuditLogControlId.Get("Outline", "points");
            public static readonly Guid Volume = AuditLogControlId.Get("Outline", "volume");
            public static readonly Guid WidthAxis_length = AuditLogControlId.Get("Outline", "widthAxis_length");
            public static readonly Guid WidthAxis_location = AuditLogControlId.Get("Outline", "widthAxis_location");
        }

        public static class OutlineDetectionLog
        {
            public static readonly Guid BoundaryDetectionMethod = AuditLogControlId.Get("OutlineDetectionLog", "boundaryDetectionMethod");
            public static readonly Guid Id = AuditLogControlId.Get("OutlineDetectionLog", "id");
            public static readonly Guid ImageCaptureFk = AuditLogControlId.Get("OutlineDetectionLog", "imageCaptureFk");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("OutlineDetectionLog", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("OutlineDetectionLog", "modSyncState");
            /// <summary>
            /// Inside this class, Outline names this field, so the sibling class has to be written
            /// as AuditLogControlIds.Outline.
            /// </summary>
            public static readonly Guid Outline = AuditLogControlId.Get("OutlineDetectionLog", "outline");
            public static readonly Guid OutputStatus = AuditLogControlId.Get("OutlineDetectionLog", "outputStatus");
            public static readonly Guid RegionOfInterest = AuditLogControlId.Get("OutlineDetectionLog", "regionOfInterest");
            public static readonly Guid Settings = AuditLogControlId.Get("OutlineDetectionLog", "settings");
        }

        public static class Patient
        {
            public static readonly Guid AccessCode = AuditLogControlId.Get("Patient", "accessCode");
            public static readonly Guid AddressCity = AuditLogControlId.Get("Patient", "addressCity");
            public static readonly Guid AddressCountry = AuditLogControlId.Get("Patient", "addressCountry");
            public static readonly Guid AddressPostcode = AuditLogControlId.Get("Patient", "addressPostcode");
            public static readonly Guid AddressState = AuditLogControlId.Get("Patient", "addressState");
            public static readonly Guid AddressStreet = AuditLogControlId.Get("Patient", "addressStreet");
            public static readonly Guid AddressSuburb = AuditLogControlId.Get("Patient", "addressSuburb");
            public static readonly Guid AssignedToUnitDate = AuditLogControlId.Get("Patient", "assignedToUnitDate");
            public static readonly Guid DateOfBirth = AuditLogControlId.Get("Patient", "dateOfBirth");
            public static readonly Guid DomainId = AuditLogControlId.Get("Patient", "domainId");
            public static readonly Guid FirstName = AuditLogControlId.Get("Patient", "firstName");
            public static readonly Guid HomePhone = AuditLogControlId.Get("Patient", "homePhone");
            public static readonly Guid Id = AuditLogControlId.Get("Patient", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Patient", "isDeleted");
            public static readonly Guid LastCentralChangeDate = AuditLogControlId.Get("Patient", "lastCentralChangeDate");
            public static readonly Guid LastName = AuditLogControlId.Get("Patient", "lastName");
            public static readonly Guid MiddleName = AuditLogControlId.Get("Patient", "middleName");
            public static readonly Guid MobilePhone = AuditLogControlId.Get("Patient", "mobilePhone");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Patient", "modSyncState");
            public static readonly Guid UnitFk = AuditLogControlId.Get("Patient", "unitFk");
            public static readonly Guid WorkPhone = AuditLogControlId.Get("Patient", "workPhone");
        }

        public static class PatientAttribute
        {
            public static readonly Guid AttributeTypeFk = AuditLogControlId.Get("PatientAttribute", "attributeTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("PatientAttribute", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("PatientAttribute", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("PatientAttribute", "modSyncState");
            public static readonly Guid PatientNoteFk = AuditLogControlId.Get("PatientAttribute", "patientNoteFk");
            public static readonly Guid Value = AuditLogControlId.Get("PatientAttribute", "value");
        }

        public static class PatientAttributeAttributeFile
        {
            public static readonly Guid AttributeFileFk = AuditLogControlId.Get("PatientAttributeAttributeFile", "attributeFileFk");
            public static readonly Guid Id = AuditLogControlId.Get("PatientAttributeAttributeFile", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("PatientAttributeAttributeFile", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("PatientAttributeAttributeFile", "modSyncState");
            public static readonly Guid PatientAttributeFk = AuditLogControlId.Get("PatientAttributeAttributeFile", "patientAttributeFk");
        }

        public static class PatientAttributeUserList
        {
            public static readonly Guid Id = AuditLogControlId.Get("PatientAttributeUserList", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("PatientAttributeUserList", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("PatientAttributeUserList", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("PatientAttributeUserList", "name");
            public static readonly Guid PatientAttributeFk = AuditLogControlId.Get("PatientAttributeUserList", "patientAttributeFk");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("PatientAttributeUserList", "staffUserFk");
        }

        /// <summary>
        /// This table has only these three entries: no isDeleted and no modSyncState.
        /// </summary>
        public static class PatientMergeLog
        {
            public static readonly Guid Id = AuditLogControlId.Get("PatientMergeLog", "id");
            public static readonly Guid SourcePatientFk = AuditLogControlId.Get("PatientMergeLog", "sourcePatientFk");
            public static readonly Guid TargetPatientFk = AuditLogControlId.Get("PatientMergeLog", "targetPatientFk");
        }

        public static class PatientNote
        {
            public static readonly Guid AssessmentTypeVersionFk = AuditLogControlId.Get("PatientNote", "assessmentTypeVersionFk");
            public static readonly Guid Id = AuditLogControlId.Get("PatientNote", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("PatientNote", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("PatientNote", "modSyncState");
            public static readonly Guid PatientFk = AuditLogControlId.Get("PatientNote", "patientFk");
        }

        public static class PatientShortlistCriteria
        {
            public static readonly Guid AssignedToUnitWithinDays = AuditLogControlId.Get("PatientShortlistCriteria", "assignedToUnitWithinDays");
            public static readonly Guid Id = AuditLogControlId.Get("PatientShortlistCriteria", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("PatientShortlistCriteria", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("PatientShortlistCriteria", "modSyncState");
            public static readonly Guid PinsExpireAfterDays = AuditLogControlId.Get("PatientShortlistCriteria", "pinsExpireAfterDays");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("PatientShortlistCriteria", "staffUserFk");
            public static readonly Guid ViewedWithinDays = AuditLogControlId.Get("PatientShortlistCriteria", "viewedWithinDays");
        }

        public static class PatientUnitFilter
        {
            public static readonly Guid Id = AuditLogControlId.Get("PatientUnitFilter", "id");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("PatientUnitFilter", "modSyncState");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("PatientUnitFilter", "staffUserFk");
            public static readonly Guid UnitFk = AuditLogControlId.Get("PatientUnitFilter", "unitFk");
        }

        public static class ProgressNote
        {
            public static readonly Guid CreatedInUnitFk = AuditLogControlId.Get("ProgressNote", "createdInUnitFk");
            public static readonly Guid Id = AuditLogControlId.Get("ProgressNote", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ProgressNote", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ProgressNote", "modSyncState");
            public static readonly Guid PatientFk = AuditLogControlId.Get("ProgressNote", "patientFk");
        }

        public static class ProgressNoteRevision
        {
            public static readonly Guid FileName = AuditLogControlId.Get("ProgressNoteRevision", "fileName");
            public static readonly Guid GeneratedDate = AuditLogControlId.Get("ProgressNoteRevision", "generatedDate");
            public static readonly Guid Id = AuditLogControlId.Get("ProgressNoteRevision", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ProgressNoteRevision", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ProgressNoteRevision", "modSyncState");
            public static readonly Guid ProgressNoteFk = AuditLogControlId.Get("ProgressNoteRevision", "progressNoteFk");
            public static readonly Guid Revision = AuditLogControlId.Get("ProgressNoteRevision", "revision");
            public static readonly Guid SignedByName = AuditLogControlId.Get("ProgressNoteRevision", "signedByName");
            public static readonly Guid SignedByStaffUserFk = AuditLogControlId.Get("ProgressNoteRevision", "signedByStaffUserFk");
            public static readonly Guid TimeZoneId = AuditLogControlId.Get("ProgressNoteRevision", "timeZoneId");
        }

        public static class ProgressNoteRevisionAssessmentType
        {
            public static readonly Guid AssessmentTypeFk = AuditLogControlId.Get("ProgressNoteRevisionAssessmentType", "assessmentTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("ProgressNoteRevisionAssessmentType", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ProgressNoteRevisionAssessmentType", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ProgressNoteRevisionAssessmentType", "modSyncState");
            public static readonly Guid ProgressNoteRevisionFk = AuditLogControlId.Get("ProgressNoteRevisionAssessmentType", "progressNoteRevisionFk");
        }

        public static class ProgressNoteRevisionSeries
        {
            public static readonly Guid Id = AuditLogControlId.Get("ProgressNoteRevisionSeries", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ProgressNoteRevisionSeries", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ProgressNoteRevisionSeries", "modSyncState");
            public static readonly Guid ProgressNoteRevisionFk = AuditLogControlId.Get("ProgressNoteRevisionSeries", "progressNoteRevisionFk");
            public static readonly Guid SeriesFk = AuditLogControlId.Get("ProgressNoteRevisionSeries", "seriesFk");
            public static readonly Guid SeriesServerChangeDate = AuditLogControlId.Get("ProgressNoteRevisionSeries", "seriesServerChangeDate");
        }

        public static class RecipientGroup
        {
            public static readonly Guid Description = AuditLogControlId.Get("RecipientGroup", "description");
            public static readonly Guid Id = AuditLogControlId.Get("RecipientGroup", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("RecipientGroup", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("RecipientGroup", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("RecipientGroup", "name");
        }

        public static class ReportTemplate
        {
            public static readonly Guid CreationDate = AuditLogControlId.Get("ReportTemplate", "creationDate");
            public static readonly Guid Id = AuditLogControlId.Get("ReportTemplate", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ReportTemplate", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ReportTemplate", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("ReportTemplate", "name");
        }

        public static class Role
        {
            public static readonly Guid AssessmentRights = AuditLogControlId.Get("Role", "assessmentRights");
            public static readonly Guid Description = AuditLogControlId.Get("Role", "description");
            public static readonly Guid ForcePasswordReset = AuditLogControlId.Get("Role", "forcePasswordReset");
            public static readonly Guid Id = AuditLogControlId.Get("Role", "id");
            public static readonly Guid ImagingRights = AuditLogControlId.Get("Role", "imagingRights");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Role", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Role", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("Role", "name");
            public static readonly Guid OrderRights = AuditLogControlId.Get("Role", "orderRights");
            public static readonly Guid OrganizationRights = AuditLogControlId.Get("Role", "organizationRights");
            public static readonly Guid PatientRights = AuditLogControlId.Get("Role", "patientRights");
            public static readonly Guid ProductRights = AuditLogControlId.Get("Role", "productRights");
            /// <summary>
            /// Inside this class, Type names this field, so System.Type has to be written in full.
            /// </summary>
            public static readonly Guid Type = AuditLogControlId.Get("Role", "type");
            public static readonly Guid UnitRights = AuditLogControlId.Get("Role", "unitRights");
            public static readonly Guid UserRights = AuditLogControlId.Get("Role", "userRights");
            public static readonly Guid WoundRights = AuditLogControlId.Get("Role", "woundRights");
        }

        public static class RoleAssessmentType
        {
            public static readonly Guid AssessmentTypeFk = AuditLogControlId.Get("RoleAssessmentType", "assessmentTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("RoleAssessmentType", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("RoleAssessmentType", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("RoleAssessmentType", "modSyncState");
            public static readonly Guid RoleFk = AuditLogControlId.Get("RoleAssessmentType", "roleFk");
        }

        public static class RoleAssignableRoles
        {
            public static readonly Guid AssignableRoleFk = AuditLogControlId.Get("RoleAssignableRoles", "assignableRoleFk");
            public static readonly Guid Id = AuditLogControlId.Get("RoleAssignableRoles", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("RoleAssignableRoles", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("RoleAssignableRoles", "modSyncState");
            public static readonly Guid RoleFk = AuditLogControlId.Get("RoleAssignableRoles", "roleFk");
        }

        public static class RoleDashboard
        {
            public static readonly Guid DashboardFk = AuditLogControlId.Get("RoleDashboard", "dashboardFk");
            public static readonly Guid Id = AuditLogControlId.Get("RoleDashboard", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("RoleDashboard", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("RoleDashboard", "modSyncState");
            public static readonly Guid RoleFk = AuditLogControlId.Get("RoleDashboard", "roleFk");
        }

        public static class Ruler
        {
            public static readonly Guid Id = AuditLogControlId.Get("Ruler", "id");
            public static readonly Guid ImageCaptureFk = AuditLogControlId.Get("Ruler", "imageCaptureFk");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Ruler", "isDeleted");
            public static readonly Guid Length = AuditLogControlId.Get("Ruler", "length");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Ruler", "modSyncState");
            public static readonly Guid Points = AuditLogControlId.Get("Ruler", "points");
        }

        public static class SearchDefinitionAttributeType
        {
            public static readonly Guid AttributeTypeFk = AuditLogControlId.Get("SearchDefinitionAttributeType", "attributeTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("SearchDefinitionAttributeType", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("SearchDefinitionAttributeType", "isDeleted");
            public static readonly Guid IsFilter = AuditLogControlId.Get("SearchDefinitionAttributeType", "isFilter");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("SearchDefinitionAttributeType", "modSyncState");
            public static readonly Guid OrderIndex = AuditLogControlId.Get("SearchDefinitionAttributeType", "orderIndex");
            public static readonly Guid SearchType = AuditLogControlId.Get("SearchDefinitionAttributeType", "searchType");
        }

        /// <summary>
        /// There is no isDeleted entry here.
        /// </summary>
        public static class SecurityStamp
        {
            public static readonly Guid Id = AuditLogControlId.Get("SecurityStamp", "id");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("SecurityStamp", "modSyncState");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("SecurityStamp", "staffUserFk");
        }

        public static class Series
        {
            public static readonly Guid AssessmentTypeVersionFk = AuditLogControlId.Get("Series", "assessmentTypeVersionFk");
            public static readonly Guid CreatedInUnitFk = AuditLogControlId.Get("Series", "createdInUnitFk");
            public static readonly Guid Date = AuditLogControlId.Get("Series", "date");
            public static readonly Guid Id = AuditLogControlId.Get("Series", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Series", "isDeleted");
            public static readonly Guid LastCentralChangeDate = AuditLogControlId.Get("Series", "lastCentralChangeDate");
            public static readonly Guid LastSavedAnatomyFk = AuditLogControlId.Get("Series", "lastSavedAnatomyFk");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Series", "modSyncState");
            public static readonly Guid PatientFk = AuditLogControlId.Get("Series", "patientFk");
            public static readonly Guid TimeZoneId = AuditLogControlId.Get("Series", "timeZoneId");
            public static readonly Guid WoundFk = AuditLogControlId.Get("Series", "woundFk");
        }

        public static class SoftwareVersion
        {
            public static readonly Guid CabName = AuditLogControlId.Get("SoftwareVersion", "cabName");
            public static readonly Guid DateInstalled = AuditLogControlId.Get("SoftwareVersion", "dateInstalled");
            public static readonly Guid DeviceType = AuditLogControlId.Get("SoftwareVersion", "deviceType");
            public static readonly Guid FileHash = AuditLogControlId.Get("SoftwareVersion", "fileHash");
            public static readonly Guid Id = AuditLogControlId.Get("SoftwareVersion", "id");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("SoftwareVersion", "modSyncState");
            public static readonly Guid Version = AuditLogControlId.Get("SoftwareVersion", "version");
        }

        public static class StaffUser
        {
            public static readonly Guid DetailsChangeDate = AuditLogControlId.Get("StaffUser", "detailsChangeDate");
            /// <summary>
            /// Inside StaffUser, Email names this field, so the sibling class has to be written as
            /// AuditLogControlIds.Email.
            /// </summary>
            public static readonly Guid Email = AuditLogControlId.Get("StaffUser", "email");
            public static readonly Guid ExternalAuthenticationProviderFk = AuditLogControlId.Get("StaffUser", "externalAuthenticationProviderFk");
            public static readonly Guid FirstName = AuditLogControlId.Get("StaffUser", "firstName");
            public static readonly Guid Id = AuditLogControlId.Get("StaffUser", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("StaffUser", "isDeleted");
            public static readonly Guid LastName = AuditLogControlId.Get("StaffUser", "lastName");
            public static readonly Guid Login = AuditLogControlId.Get("StaffUser", "login");
            public static readonly Guid MedicalCredentials = AuditLogControlId.Get("StaffUser", "medicalCredentials");
            public static readonly Guid MiddleName = AuditLogControlId.Get("StaffUser", "middleName");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("StaffUser", "modSyncState");
            public static readonly Guid Phone = AuditLogControlId.Get("StaffUser", "phone");
            public static readonly Guid Status = AuditLogControlId.Get("StaffUser", "status");
            public static readonly Guid StatusChangeDate = AuditLogControlId.Get("StaffUser", "statusChangeDate");
            /// <summary>
            /// Inside this class, Type names this field, so System.Type has to be written in full.
            /// </summary>
            public static readonly Guid Type = AuditLogControlId.Get("StaffUser", "type");
        }

        public static class StaffUserAccessGroup
        {
            public static readonly Guid AccessGroupFk = AuditLogControlId.Get("StaffUserAccessGroup", "accessGroupFk");
            public static readonly Guid Id = AuditLogControlId.Get("StaffUserAccessGroup", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("StaffUserAccessGroup", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("StaffUserAccessGroup", "modSyncState");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("StaffUserAccessGroup", "staffUserFk");
        }

        public static class StaffUserPassword
        {
            public static readonly Guid Id = AuditLogControlId.Get("StaffUserPassword", "id");
            public static readonly Guid LastPasswordChangeDate = AuditLogControlId.Get("StaffUserPassword", "lastPasswordChangeDate");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("StaffUserPassword", "modSyncState");
            public static readonly Guid Password = AuditLogControlId.Get("StaffUserPassword", "password");
            public static readonly Guid PasswordSalt = AuditLogControlId.Get("StaffUserPassword", "passwordSalt");
            public static readonly Guid PasswordVersion = AuditLogControlId.Get("StaffUserPassword", "passwordVersion");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("StaffUserPassword", "staffUserFk");
        }

        public static class StaffUserPatient
        {
            public static readonly Guid AccessStatus = AuditLogControlId.Get("StaffUserPatient", "accessStatus");
            public static readonly Guid Id = AuditLogControlId.Get("StaffUserPatient", "id");
            public static readonly Guid InvalidAccessAttempts = AuditLogControlId.Get("StaffUserPatient", "invalidAccessAttempts");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("StaffUserPatient", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("StaffUserPatient", "modSyncState");
            public static readonly Guid PatientFk = AuditLogControlId.Get("StaffUserPatient", "patientFk");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("StaffUserPatient", "staffUserFk");
        }

        public static class StaffUserPatientShortlistPin
        {
            public static readonly Guid Id = AuditLogControlId.Get("StaffUserPatientShortlistPin", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("StaffUserPatientShortlistPin", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("StaffUserPatientShortlistPin", "modSyncState");
            public static readonly Guid PatientFk = AuditLogControlId.Get("StaffUserPatientShortlistPin", "patientFk");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("StaffUserPatientShortlistPin", "staffUserFk");
        }

        public static class StaffUserRecipientGroup
        {
            public static readonly Guid Id = AuditLogControlId.Get("StaffUserRecipientGroup", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("StaffUserRecipientGroup", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("StaffUserRecipientGroup", "modSyncState");
            public static readonly Guid RecipientGroupFk = AuditLogControlId.Get("StaffUserRecipientGroup", "recipientGroupFk");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("StaffUserRecipientGroup", "staffUserFk");
        }

        public static class StaffUserRole
        {
            public static readonly Guid Id = AuditLogControlId.Get("StaffUserRole", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("StaffUserRole", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("StaffUserRole", "modSyncState");
            public static readonly Guid RoleFk = AuditLogControlId.Get("StaffUserRole", "roleFk");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("StaffUserRole", "staffUserFk");
        }

        public static class StaffUserSettings
        {
            public static readonly Guid DefaultFiducialTypeFk = AuditLogControlId.Get("StaffUserSettings", "defaultFiducialTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("StaffUserSettings", "id");
            public static readonly Guid LastNetworkFk = AuditLogControlId.Get("StaffUserSettings", "lastNetworkFk");
            public static readonly Guid LastQueuedWelcomeEmailDate = AuditLogControlId.Get("StaffUserSettings", "lastQueuedWelcomeEmailDate");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("StaffUserSettings", "modSyncState");
            public static readonly Guid ShowMobile2DFirstUse = AuditLogControlId.Get("StaffUserSettings", "showMobile2DFirstUse");
            public static readonly Guid ShowMobile3DFirstUse = AuditLogControlId.Get("StaffUserSettings", "showMobile3DFirstUse");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("StaffUserSettings", "staffUserFk");
        }

        public static class SurfaceModelImage
        {
            public static readonly Guid ErrorLog = AuditLogControlId.Get("SurfaceModelImage", "errorLog");
            public static readonly Guid FeatureExtractionJobId = AuditLogControlId.Get("SurfaceModelImage", "featureExtractionJobId");
            public static readonly Guid Id = AuditLogControlId.Get("SurfaceModelImage", "id");
            public static readonly Guid ImageIndex = AuditLogControlId.Get("SurfaceModelImage", "imageIndex");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("SurfaceModelImage", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("SurfaceModelImage", "modSyncState");
            /// <summary>
            /// The id depends on this exact spelling, "overridenParameters".
            /// </summary>
            public static readonly Guid OverridenParameters = AuditLogControlId.Get("SurfaceModelImage", "overridenParameters");
            public static readonly Guid ProcessResult = AuditLogControlId.Get("SurfaceModelImage", "processResult");
            public static readonly Guid State = AuditLogControlId.Get("SurfaceModelImage", "state");
            public static readonly Guid SurfaceModelImageSetFk = AuditLogControlId.Get("SurfaceModelImage", "surfaceModelImageSetFk");
        }

        public static class SurfaceModelImageSet
        {
            public static readonly Guid AcceptedByUser = AuditLogControlId.Get("SurfaceModelImageSet", "acceptedByUser");
            public static readonly Guid ErrorLog = AuditLogControlId.Get("SurfaceModelImageSet", "errorLog");
            public static readonly Guid FeatureMatchingJobId = AuditLogControlId.Get("SurfaceModelImageSet", "featureMatchingJobId");
            public static readonly Guid FiducialTypeFk = AuditLogControlId.Get("SurfaceModelImageSet", "fiducialTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("SurfaceModelImageSet", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("SurfaceModelImageSet", "isDeleted");
            public static readonly Guid MainImageFk = AuditLogControlId.Get("SurfaceModelImageSet", "mainImageFk");
            public static readonly Guid MainImageRotation = AuditLogControlId.Get("SurfaceModelImageSet", "mainImageRotation");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("SurfaceModelImageSet", "modSyncState");
            /// <summary>
            /// The id depends on this exact spelling, "overridenParameters", which is the same as
            /// in SurfaceModelImage.
            /// </summary>
            public static readonly Guid OverridenParameters = AuditLogControlId.Get("SurfaceModelImageSet", "overridenParameters");
            public static readonly Guid ProcessResult = AuditLogControlId.Get("SurfaceModelImageSet", "processResult");
            public static readonly Guid ProcessResultCode = AuditLogControlId.Get("SurfaceModelImageSet", "processResultCode");
            public static readonly Guid State = AuditLogControlId.Get("SurfaceModelImageSet", "state");
            public static readonly Guid SurfaceModelVersionFk = AuditLogControlId.Get("SurfaceModelImageSet", "surfaceModelVersionFk");
        }

        public static class SurfaceModelMatchingResults
        {
            public static readonly Guid Camera = AuditLogControlId.Get("SurfaceModelMatchingResults", "camera");
            public static readonly Guid Id = AuditLogControlId.Get("SurfaceModelMatchingResults", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("SurfaceModelMatchingResults", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("SurfaceModelMatchingResults", "modSyncState");
            public static readonly Guid PointCloud = AuditLogControlId.Get("SurfaceModelMatchingResults", "pointCloud");
            public static readonly Guid SurfaceModelImageSetFk = AuditLogControlId.Get("SurfaceModelMatchingResults", "surfaceModelImageSetFk");
        }

        public static class SurfaceModelVersion
        {
            public static readonly Guid Description = AuditLogControlId.Get("SurfaceModelVersion", "description");
            public static readonly Guid Id = AuditLogControlId.Get("SurfaceModelVersion", "id");
            public static readonly Guid ImageCount = AuditLogControlId.Get("SurfaceModelVersion", "imageCount");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("SurfaceModelVersion", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("SurfaceModelVersion", "modSyncState");
            public static readonly Guid ProcessingVersionNumber = AuditLogControlId.Get("SurfaceModelVersion", "processingVersionNumber");
            public static readonly Guid VersionNumber = AuditLogControlId.Get("SurfaceModelVersion", "versionNumber");
        }

        /// <summary>
        /// This table has no isDeleted or modSyncState entry.
        /// </summary>
        public static class SyncConflictLog
        {
            public static readonly Guid ConflictType = AuditLogControlId.Get("SyncConflictLog", "conflictType");
            public static readonly Guid ConnectLastCentralChangeDate = AuditLogControlId.Get("SyncConflictLog", "connectLastCentralChangeDate");
            public static readonly Guid Description = AuditLogControlId.Get("SyncConflictLog", "description");
            public static readonly Guid DeviceId = AuditLogControlId.Get("SyncConflictLog", "deviceId");
            public static readonly Guid Id = AuditLogControlId.Get("SyncConflictLog", "id");
            public static readonly Guid ObjectId = AuditLogControlId.Get("SyncConflictLog", "objectId");
            public static readonly Guid ObjectType = AuditLogControlId.Get("SyncConflictLog", "objectType");
        }

        public static class SystemEvent
        {
            public static readonly Guid CreatedDate = AuditLogControlId.Get("SystemEvent", "createdDate");
            public static readonly Guid Data = AuditLogControlId.Get("SystemEvent", "data");
            public static readonly Guid EventType = AuditLogControlId.Get("SystemEvent", "eventType");
            public static readonly Guid Id = AuditLogControlId.Get("SystemEvent", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("SystemEvent", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("SystemEvent", "modSyncState");
            public static readonly Guid ObjectId = AuditLogControlId.Get("SystemEvent", "objectId");
            public static readonly Guid ProcessedDate = AuditLogControlId.Get("SystemEvent", "processedDate");
        }

        public static class TimelineSummary
        {
            public static readonly Guid AssessmentTypeVersionFk = AuditLogControlId.Get("TimelineSummary", "assessmentTypeVersionFk");
            public static readonly Guid AttributeTypeFk = AuditLogControlId.Get("TimelineSummary", "attributeTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("TimelineSummary", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("TimelineSummary", "isDeleted");
            public static readonly Guid Label = AuditLogControlId.Get("TimelineSummary", "label");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("TimelineSummary", "modSyncState");
            public static readonly Guid OrderIndex = AuditLogControlId.Get("TimelineSummary", "orderIndex");
        }

        public static class Unit
        {
            public static readonly Guid Address = AuditLogControlId.Get("Unit", "address");
            public static readonly Guid Id = AuditLogControlId.Get("Unit", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Unit", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Unit", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("Unit", "name");
            public static readonly Guid ShowOrders = AuditLogControlId.Get("Unit", "showOrders");
        }

        public static class ViewLog
        {
            public static readonly Guid ActivityType = AuditLogControlId.Get("ViewLog", "activityType");
            public static readonly Guid ClientId = AuditLogControlId.Get("ViewLog", "clientId");
            public static readonly Guid Id = AuditLogControlId.Get("ViewLog", "id");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ViewLog", "modSyncState");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("ViewLog", "staffUserFk");
            public static readonly Guid ViewedDate = AuditLogControlId.Get("ViewLog", "viewedDate");
        }

        public static class ViewLogPatient
        {
            public static readonly Guid DeviceFk = AuditLogControlId.Get("ViewLogPatient", "deviceFk");
            public static readonly Guid Id = AuditLogControlId.Get("ViewLogPatient", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("ViewLogPatient", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("ViewLogPatient", "modSyncState");
            public static readonly Guid PatientFk = AuditLogControlId.Get("ViewLogPatient", "patientFk");
            public static readonly Guid ViewLogFk = AuditLogControlId.Get("ViewLogPatient", "viewLogFk");
        }

        public static class Wound
        {
            public static readonly Guid AnatomyFk = AuditLogControlId.Get("Wound", "anatomyFk");
            public static readonly Guid AuxText = AuditLogControlId.Get("Wound", "auxText");
            public static readonly Guid BaselineDate = AuditLogControlId.Get("Wound", "baselineDate");
            public static readonly Guid BaselineTimeZoneId = AuditLogControlId.Get("Wound", "baselineTimeZoneId");
            public static readonly Guid Id = AuditLogControlId.Get("Wound", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("Wound", "isDeleted");
            public static readonly Guid LastCentralChangeDate = AuditLogControlId.Get("Wound", "lastCentralChangeDate");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("Wound", "modSyncState");
            public static readonly Guid PatientFk = AuditLogControlId.Get("Wound", "patientFk");
            public static readonly Guid WoundIndex = AuditLogControlId.Get("Wound", "woundIndex");
        }

        public static class WoundAttribute
        {
            public static readonly Guid AttributeTypeFk = AuditLogControlId.Get("WoundAttribute", "attributeTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("WoundAttribute", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("WoundAttribute", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("WoundAttribute", "modSyncState");
            public static readonly Guid SeriesFk = AuditLogControlId.Get("WoundAttribute", "seriesFk");
            public static readonly Guid Value = AuditLogControlId.Get("WoundAttribute", "value");
        }

        public static class WoundAttributeAttributeFile
        {
            public static readonly Guid AttributeFileFk = AuditLogControlId.Get("WoundAttributeAttributeFile", "attributeFileFk");
            public static readonly Guid Id = AuditLogControlId.Get("WoundAttributeAttributeFile", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("WoundAttributeAttributeFile", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("WoundAttributeAttributeFile", "modSyncState");
            public static readonly Guid WoundAttributeFk = AuditLogControlId.Get("WoundAttributeAttributeFile", "woundAttributeFk");
        }

        public static class WoundAttributeUserList
        {
            public static readonly Guid Id = AuditLogControlId.Get("WoundAttributeUserList", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("WoundAttributeUserList", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("WoundAttributeUserList", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("WoundAttributeUserList", "name");
            public static readonly Guid StaffUserFk = AuditLogControlId.Get("WoundAttributeUserList", "staffUserFk");
            public static readonly Guid WoundAttributeFk = AuditLogControlId.Get("WoundAttributeUserList", "woundAttributeFk");
        }

        public static class WoundGraph
        {
            public static readonly Guid AttributeTypeKey = AuditLogControlId.Get("WoundGraph", "attributeTypeKey");
            public static readonly Guid Id = AuditLogControlId.Get("WoundGraph", "id");
            public static readonly Guid IsAreaReductionVisible = AuditLogControlId.Get("WoundGraph", "isAreaReductionVisible");
            public static readonly Guid IsAreaVisible = AuditLogControlId.Get("WoundGraph", "isAreaVisible");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("WoundGraph", "isDeleted");
            public static readonly Guid IsMaxDepthVisible = AuditLogControlId.Get("WoundGraph", "isMaxDepthVisible");
            public static readonly Guid IsMeanDepthVisible = AuditLogControlId.Get("WoundGraph", "isMeanDepthVisible");
            public static readonly Guid IsPerimeterVisible = AuditLogControlId.Get("WoundGraph", "isPerimeterVisible");
            public static readonly Guid IsVolumeVisible = AuditLogControlId.Get("WoundGraph", "isVolumeVisible");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("WoundGraph", "modSyncState");
            public static readonly Guid Name = AuditLogControlId.Get("WoundGraph", "name");
            public static readonly Guid OrderIndex = AuditLogControlId.Get("WoundGraph", "orderIndex");
        }

        public static class WoundState
        {
            public static readonly Guid AssessmentTypeVersionFk = AuditLogControlId.Get("WoundState", "assessmentTypeVersionFk");
            public static readonly Guid AttributeLookupFk = AuditLogControlId.Get("WoundState", "attributeLookupFk");
            public static readonly Guid Date = AuditLogControlId.Get("WoundState", "date");
            public static readonly Guid Id = AuditLogControlId.Get("WoundState", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("WoundState", "isDeleted");
            public static readonly Guid LastCentralChangeDate = AuditLogControlId.Get("WoundState", "lastCentralChangeDate");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("WoundState", "modSyncState");
            public static readonly Guid SeriesFk = AuditLogControlId.Get("WoundState", "seriesFk");
            public static readonly Guid TimeZoneId = AuditLogControlId.Get("WoundState", "timeZoneId");
            public static readonly Guid WoundFk = AuditLogControlId.Get("WoundState", "woundFk");
        }

        public static class WoundStateAttribute
        {
            public static readonly Guid AttributeTypeFk = AuditLogControlId.Get("WoundStateAttribute", "attributeTypeFk");
            public static readonly Guid Id = AuditLogControlId.Get("WoundStateAttribute", "id");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("WoundStateAttribute", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("WoundStateAttribute", "modSyncState");
            public static readonly Guid Value = AuditLogControlId.Get("WoundStateAttribute", "value");
            public static readonly Guid WoundStateFk = AuditLogControlId.Get("WoundStateAttribute", "woundStateFk");
        }

        public static class WoundStateDisplay
        {
            public static readonly Guid AttributeLookupFk = AuditLogControlId.Get("WoundStateDisplay", "attributeLookupFk");
            public static readonly Guid Id = AuditLogControlId.Get("WoundStateDisplay", "id");
            public static readonly Guid IsActive = AuditLogControlId.Get("WoundStateDisplay", "isActive");
            public static readonly Guid IsDeleted = AuditLogControlId.Get("WoundStateDisplay", "isDeleted");
            public static readonly Guid ModSyncState = AuditLogControlId.Get("WoundStateDisplay", "modSyncState");
        }
    }
}
