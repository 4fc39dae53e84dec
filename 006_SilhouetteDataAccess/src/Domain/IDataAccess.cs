using System.Data;

namespace Silhouette.DataAccess.Domain
{
    using System;
    using Framework;
    using Interfaces;

    /// <summary>
    /// Single entry point to the database, holding one connection, its transaction and a
    /// data-access object per table.
    /// </summary>
    public interface IDataAccess
    {
        /// <summary>
        /// Returns the wrapper around the connection that commands and transactions here run on.
        /// </summary>
        ConnectionWrapper GetConnection();

        /// <summary>
        /// Builds a command for the given SQL text. Values should go in as command parameters, not
        /// be joined into the text.
        /// </summary>
        IDbCommand CreateCommand(string sql);

        /// <summary>
        /// Starts a transaction at the given isolation level. CommitTransaction or
        /// RollbackTransaction should end it before another begins.
        /// </summary>
        IDbTransaction BeginTransaction(IsolationLevel isolationLevel);

        /// <summary>
        /// Commits the transaction begun by BeginTransaction.
        /// </summary>
        void CommitTransaction();

        /// <summary>
        /// Discards everything written since BeginTransaction. Call it on failure so partial writes
        /// are not kept.
        /// </summary>
        void RollbackTransaction();

        /// <summary>
        /// Schema version of the connected database, so callers can check it is compatible before
        /// using tables that may not exist yet.
        /// </summary>
        Version SchemaVersion { get; }

        /// <summary>
        /// Attribute values recorded against patients.
        /// </summary>
        IPatientAttribute_dataAccess PatientAttribute { get; }

        /// <summary>
        /// Definitions of attribute types, shared by patient, wound and assessment attributes.
        /// </summary>
        IAttributeType_dataAccess AttributeType { get; }

        /// <summary>
        /// Attribute sets that group attribute types.
        /// </summary>
        IAttributeSet_dataAccess AttributeSet { get; }

        /// <summary>
        /// Validation rules tied to attribute sets.
        /// </summary>
        IAttributeSetValidation_dataAccess AttributeSetValidation { get; }

        /// <summary>
        /// Assessment types that define what a clinician records.
        /// </summary>
        IAssessmentType_dataAccess AssessmentType { get; }

        /// <summary>
        /// Links attribute sets to particular assessment type versions.
        /// </summary>
        IAttributeSetAssessmentTypeVersion_dataAccess AttributeSetAssessmentTypeVersion { get; }

        /// <summary>
        /// Which roles may use which assessment types.
        /// </summary>
        IRoleAssessmentType_dataAccess RoleAssessmentType { get; }

        /// <summary>
        /// Lookup values offered for lookup-style attributes.
        /// </summary>
        IAttributeLookup_dataAccess AttributeLookup { get; }

        /// <summary>
        /// Settings that control which changes the audit log records.
        /// </summary>
        IAuditLogControl_dataAccess AuditLogControl { get; }

        /// <summary>
        /// Audit log of changes to records.
        /// </summary>
        IAuditLog_dataAccess AuditLog { get; }

        /// <summary>
        /// Log of views of patient data.
        /// </summary>
        IViewLog_dataAccess ViewLog { get; }

        /// <summary>
        /// Attribute values recorded against wounds.
        /// </summary>
        IWoundAttribute_dataAccess WoundAttribute { get; }

        /// <summary>
        /// Staff user accounts.
        /// </summary>
        IStaffUser_dataAccess StaffUser { get; }

        /// <summary>
        /// Per-user settings for staff users.
        /// </summary>
        IStaffUserSettings_dataAccess StaffUserSettings { get; }

        /// <summary>
        /// Links between staff users and patients.
        /// </summary>
        IStaffUserPatient_dataAccess StaffUserPatient { get; }

        /// <summary>
        /// Roles, which carry the permission flags in IUserPermissions.
        /// </summary>
        IRole_dataAccess Role { get; }

        /// <summary>
        /// Earlier passwords kept so a user cannot reuse them.
        /// </summary>
        IPasswordHistory_dataAccess PasswordHistory { get; }

        /// <summary>
        /// Units that patients and users belong to.
        /// </summary>
        IUnit_dataAccess Unit { get; }

        /// <summary>
        /// Software versions known to the system.
        /// </summary>
        ISoftwareVersion_dataAccess SoftwareVersion { get; }

        /// <summary>
        /// Wound outlines traced on images.
        /// </summary>
        IOutline_dataAccess Outline { get; }

        /// <summary>
        /// Image captures. Their local or remote availability is tracked by ImageCaptureState.
        /// </summary>
        IImageCapture_dataAccess ImageCapture { get; }

        /// <summary>
        /// Record of login attempts.
        /// </summary>
        ILoginAttemptLog_dataAccess LoginAttemptLog { get; }

        /// <summary>
        /// Wounds recorded against patients.
        /// </summary>
        IWound_dataAccess Wound { get; }

        /// <summary>
        /// Series, which group image captures and assessment data.
        /// </summary>
        ISeries_dataAccess Series { get; }

        /// <summary>
        /// Patient records.
        /// </summary>
        IPatient_dataAccess Patient { get; }

        /// <summary>
        /// Anatomy tree used to place wounds on the body.
        /// </summary>
        IAnatomy_dataAccess Anatomy { get; }

        /// <summary>
        /// Ruler data used for image measurement.
        /// </summary>
        IRuler_dataAccess Ruler { get; }

        /// <summary>
        /// Wound state records.
        /// </summary>
        IWoundState_dataAccess WoundState { get; }

        /// <summary>
        /// Wireless network settings. Their security type is held as NetworkType.
        /// </summary>
        INetworkConfiguration_dataAccess NetworkConfiguration { get; }

        /// <summary>
        /// Access to image content, as distinct from the ImageCapture table rows.
        /// </summary>
        IImageAccess Images { get; }

        /// <summary>
        /// Environment variables stored in the database.
        /// </summary>
        IEnvironmentVariable_dataAccess EnvironmentVariable { get; }

        /// <summary>
        /// Validation records for image captures.
        /// </summary>
        IImageCaptureValidation_dataAccess ImageCaptureValidation { get; }

        /// <summary>
        /// Tracking for background table synchronisation.
        /// </summary>
        IBackgroundTableSync_dataAccess BackgroundTableSync { get; }

        /// <summary>
        /// Wound graph data.
        /// </summary>
        IWoundGraph_dataAccess WoundGraph { get; }

        /// <summary>
        /// The image format data access inteface
        /// </summary>
        IImageFormat_dataAccess ImageFormat { get; }

        /// <summary>
        /// Data Access for logging System Events
        /// </summary>
        ISystemEvent_dataAccess SystemEvent { get; }
        /// <summary>
        /// Declare the Recipient Group data access file
        /// </summary>
        IStaffUserRecipientGroup_dataAccess StaffUserRecipientGroup { get; }

        /// <summary>
        /// Email Data Access Interface
        /// </summary>
        IEmail_dataAccess Email { get; }

        /// <summary>
        /// Attachments sent with emails.
        /// </summary>
        IEmailAttachment_dataAccess EmailAttachment { get; }

        /// <summary>
        /// Template files used to build emails.
        /// </summary>
        IEmailTemplateFile_dataAccess EmailTemplateFile { get; }

        /// <summary>
        /// Declare the recipient group data access control
        /// </summary>
        IRecipientGroup_dataAccess RecipientGroup { get; }
        /// <summary>
        /// Email Statistics Data Access Interface
        /// </summary>
        IEmailStatistics_dataAccess EmailStatistics { get; }

        /// <summary>
        /// clinical export
        /// </summary>
        IClinicalExport_dataAccess ClinicalExport { get; }

        /// <summary>
        /// Units covered by a clinical export.
        /// </summary>
        IClinicalExportUnit_dataAccess ClinicalExportUnit { get; }
        /// <summary>
        /// Data Access file for ViewLogPatient table
        /// </summary>
        IViewLogPatient_dataAccess ViewLogPatient { get; }
        /// <summary>
        /// Audit Log Action Data Access Inteface
        /// </summary>
        IAuditLogAction_dataAccess AuditLogAction { get; }

        /// <summary>
        /// Defines the access to the <see cref="SyncConflictLog"/> data access
        /// </summary>
        ISyncConflictLog_dataAccess SyncConflictLog { get; }
        /// <summary>
        /// Entity declaration for table wound_state_attribute
        /// </summary>
        IWoundStateAttribute_dataAccess WoundStateAttribute { get; }

        /// <summary>
        /// Display settings for wound states.
        /// </summary>
        IWoundStateDisplay_dataAccess WoundStateDisplay { get; }
        /// <summary>
        /// Data Access file for outline_detection_log table
        /// </summary>
        IOutlineDetectionLog_dataAccess OutlineDetectionLog { get; }
        /// <summary>
        /// Configuration values stored in the database.
        /// </summary>
        IConfiguration_dataAccess Configuration { get; }

        /// <summary>
        /// Interface for performing database operations on the AssessmentAction table
        /// </summary>
        IAssessmentAction_dataAccess AssessmentAction { get; }

        /// <summary>
        /// Interface for performing database operations on the AssessmentActionOutputEmail table
        /// </summary>
        IAssessmentActionOutputEmail_dataAccess AssessmentActionOutputEmail { get; }

        /// <summary>
        /// Interface for performing database operations on the AssessmentActionOutputEmailRecipientGroup table
        /// </summary>
        IAssessmentActionOutputEmailRecipientGroup_dataAccess AssessmentActionOutputEmailRecipientGroup { get; }

        /// <summary>
        /// Interface for performing database operations on the AssessmentActionUnit table
        /// </summary>
        IAssessmentActionUnit_dataAccess AssessmentActionUnit { get; }

        /// <summary>
        /// Interface for performing database operations on the IntegrationEvent table
        /// </summary>
        IIntegrationEvent_dataAccess IntegrationEvent { get; }


        /// <summary>
        /// Interface for performing database operations on the Encounter table
        /// </summary>
        IEncounter_dataAccess Encounter { get; }

        /// <summary>
        /// Interface for performing database operations on the EncounterAttribute table
        /// </summary>
        IEncounterAttribute_dataAccess EncounterAttribute { get; }

        /// <summary>
        /// Interface for performing database operations on the Order table
        /// </summary>
        IOrder_dataAccess Order { get; }

        /// <summary>
        /// Interface for performing database operations on the OrderAttribute table
        /// </summary>
        IOrderAttribute_dataAccess OrderAttribute { get; }

        /// <summary>
        /// Interface for performing database operations on the OrderSeries table
        /// </summary>
        IOrderSeries_dataAccess OrderSeries { get; }

        /// <summary>
        /// Interface for performing database operations on the search_definition_attribute_type table
        /// </summary>
        ISearchDefinitionAttributeType_dataAccess SearchDefinitionAttributeType { get; }

        /// <summary>
        /// Interface for performing database operations on the patient_merge_log table
        /// </summary>
        IPatientMergeLog_dataAccess PatientMergeLog { get; }

        /// <summary>
        /// Interface for performing database operations on the Devices table.
        /// </summary>
        IDevice_dataAccess Device { get; }

        /// <summary>
        /// Interface for performing database operations on the Device Data Archive table.
        /// </summary>
        IDataArchive_dataAccess DataArchive { get; }

        /// <summary>
        /// Interface for performing database operations on the Device Data Archive Unit table.
        /// </summary>
        IDataArchiveUnit_dataAccess DataArchiveUnit { get; }

        /// <summary>
        /// Interface for performing database operations on the FiducialType table.
        /// </summary>
        IFiducialType_dataAccess FiducialType { get; }

        /// <summary>
        /// Interface for performing database operations on the SurfaceModelVersion table.
        /// </summary>
        ISurfaceModelVersion_dataAccess SurfaceModelVersion { get; }

        /// <summary>
        /// Interface for performing database operations on the SurfaceModelImageSet table.
        /// </summary>
        ISurfaceModelImageSet_dataAccess SurfaceModelImageSet { get; }

        /// <summary>
        /// Interface for performing database operation on the SurfaceModelImage table
        /// </summary>
        ISurfaceModelImage_dataAccess SurfaceModelImage { get; }

        /// <summary>
        /// Interface for performing database operations on the DetectedFiducial table.
        /// </summary>
        IDetectedFiducial_dataAccess DetectedFiducial { get; }

        /// <summary>
        /// Interface for performing database operation on the SurfaceModelMatchingResults table
        /// </summary>
        ISurfaceModelMatchingResults_dataAccess SurfaceModelMatchingResults { get; }

        /// <summary>
        /// Defines the access to the <see cref="ExternalAuthenticationProvider"/> data access
        /// </summary>
        IExternalAuthenticationProvider_dataAccess ExternalAuthenticationProvider { get; }

        /// <summary>
        /// Defines the access to the <see cref="ExternalAuthenticationProviderRoleKey"/> data access
        /// </summary>
        IExternalAuthenticationProviderRoleKey_dataAccess ExternalAuthenticationProviderRoleKey { get; }

        /// <summary>
        /// Defines the access to the <see cref="StaffUserPassword"/> data access
        /// </summary>
        IStaffUserPassword_dataAccess StaffUserPassword { get; }

        /// <summary>
        /// Token Service supplied access to the DefaultUnitFilter data access.
        /// </summary>
        IDefaultUnitFilter_dataAccess DefaultUnitFilter { get; }

        /// <summary>
        /// Token Service supplied access to the PatientShortlistCriteria data access.
        /// </summary>
        IPatientShortlistCriteria_dataAccess PatientShortlistCriteria { get; }

        /// <summary>
        /// Token Service supplied access to the PatientUnitFilter data access.
        /// </summary>
        IPatientUnitFilter_dataAccess PatientUnitFilter { get; }

        /// <summary>
        /// Defines the access to the <see cref="AccessGroup"/> data access
        /// </summary>
        IAccessGroup_dataAccess AccessGroup { get; }

        /// <summary>
        /// Defines the access to the <see cref="AccessGroupUnit"/> data access
        /// </summary>
        IAccessGroupUnit_dataAccess AccessGroupUnit { get; }

        /// <summary>
        /// Defines the access to the <see cref="StaffUserAccessGroup"/> data access
        /// </summary>
        IStaffUserAccessGroup_dataAccess StaffUserAccessGroup { get; }

        /// <summary>
        /// Defines the access to the <see cref="ExternalAuthenticationProviderAccessGroupKey"/> data access
        /// </summary>
        IExternalAuthenticationProviderAccessGroupKey_dataAccess ExternalAuthenticationProviderAccessGroupKey { get; }

        /// <summary>
        /// Declares the <see cref="StaffUserPatientShortlistPin" /> Data Access
        /// </summary>
        IStaffUserPatientShortlistPin_dataAccess StaffUserPatientShortlistPin { get; }

        /// <summary>
        /// Defines the access to the <see cref="StaffUserRole"/> data access
        /// </summary>
        IStaffUserRole_dataAccess StaffUserRole { get; }

        /// <summary>
        /// Interface for performing database operations on the Mobile 2D Image Data table.
        /// </summary>
        IMobile2DImageData_dataAccess Mobile2DImageData { get; }

        /// <summary>
        /// Interface for performing database operations on the AuditLogActionType table.
        /// </summary>
        IAuditLogActionType_dataAccess AuditLogActionType { get; }

        /// <summary>
        /// Interface for performing database operations on the RoleAssignableRoles table.
        /// </summary>
        IRoleAssignableRoles_dataAccess RoleAssignableRoles { get; }

        /// <summary>
        /// Defines the access to the <see cref="AuthenticationCertificate"/> data access
        /// </summary>
        IAuthenticationCertificate_dataAccess AuthenticationCertificate { get; }

        /// <summary>
        /// Interface for performing database operations on the Assessment Type Version Table.
        /// </summary>
        IAssessmentTypeVersion_dataAccess AssessmentTypeVersion { get; }

        /// <summary>
        /// Interface for performing database operations on the ReportTemplate Table.
        /// </summary>
        IReportTemplate_dataAccess ReportTemplate { get; }

        /// <summary>
        /// Interface for performing database operations on the Patient Note table.
        /// </summary>
        IPatientNote_dataAccess PatientNote { get; }

        /// <summary>
        /// Interface for performing database operations on the <see cref="TimelineSummary"/> entity
        /// </summary>
        ITimelineSummary_dataAccess TimelineSummary { get; }

        /// <summary>
        /// Defines the access to the <see cref="AttributeFile"/> data access
        /// </summary>
        IAttributeFile_dataAccess AttributeFile { get; }

        /// <summary>
        /// Defines the access to the <see cref="PatientAttributeAttributeFile"/> data access
        /// </summary>
        IPatientAttributeAttributeFile_dataAccess PatientAttributeAttributeFile { get; }

        /// <summary>
        /// Defines the access to the <see cref="WoundAttributeAttributeFile"/> data access
        /// </summary>
        IWoundAttributeAttributeFile_dataAccess WoundAttributeAttributeFile { get; }

        /// <summary>
        /// Defines the access to the <see cref="AssessmentSignature"/> data access
        /// </summary>
        IAssessmentSignature_dataAccess AssessmentSignature { get; }

        /// <summary>
        /// Data access for wound_attribute_user_list table
        /// </summary>
        IWoundAttributeUserList_dataAccess WoundAttributeUserList { get; }

        /// <summary>
        /// Data access for patient_attribute_user_list table
        /// </summary>
        IPatientAttributeUserList_dataAccess PatientAttributeUserList { get; }

        /// <summary>
        /// Interface for performing database operations on the ProgressNote table.
        /// </summary>
        IProgressNote_dataAccess ProgressNote { get; }

        /// <summary>
        /// Interface for performing database operations on the ProgressNoteRevision table.
        /// </summary>
        IProgressNoteRevision_dataAccess ProgressNoteRevision { get; }

        /// <summary>
        /// Interface for performing database operations on the ProgressNoteRevisionSeries table.
        /// </summary>
        IProgressNoteRevisionSeries_dataAccess ProgressNoteRevisionSeries { get; }

        /// <summary>
        /// Interface for performing database operations on the ProgressNoteRevisionAssessmentType table.
        /// </summary>
        IProgressNoteRevisionAssessmentType_dataAccess ProgressNoteRevisionAssessmentType { get; }

        /// <summary>
        /// Interface for performing database operations on the Dashboard table.
        /// </summary>
        IDashboard_dataAccess Dashboard { get; }

        /// <summary>
        /// Interface for performing database operations on the RoleDashboard table.
        /// </summary>
        IRoleDashboard_dataAccess RoleDashboard { get; }

        /// <summary>
        /// Interface for performing database operations on the Message-Attribute-Attribute File table.
        /// </summary>
        IMessageAttributeAttributeFile_dataAccess MessageAttributeAttributeFile { get; }

        /// <summary>
        /// Interface for performing database operations on the Message table.
        /// </summary>
        IMessage_dataAccess Message { get; }

        /// <summary>
        /// Interface for performing database operations on the Message Attribute table.
        /// </summary>
        IMessageAttribute_dataAccess MessageAttribute { get; }

        /// <summary>
        /// Interface for performing database operations on the Custom File table.
        /// </summary>
        ICustomFile_dataAccess CustomFile { get; }

        /// <summary>
        /// Interface for performing database operations on the Lookup Type table.
        /// </summary>
        ILookupType_dataAccess LookupType { get; }

        /// <summary>
        /// Interface for performing database operations on the Image Capture Status table.
        /// </summary>
        IImageCaptureStatus_dataAccess ImageCaptureStatus { get; }

        /// <summary>
        /// Interface for performing database operations on the Security Stamp table.
        /// </summary>
        ISecurityStamp_dataAccess SecurityStamp { get; }
    }
}
