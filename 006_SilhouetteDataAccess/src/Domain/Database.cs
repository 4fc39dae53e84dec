/*
 * Database wraps one IDataAccess and forwards connection requests, transaction control, the schema
 * version and a large set of per-table accessors to it. A static, replaceable factory delegate
 * supplies the process-wide Instance. The raw command helpers each get a ConnectionWrapper from
 * the data access. They bind the command to that wrapper's connection and transaction, run it, and
 * dispose the wrapper when the using block ends. Disposing the Database disposes the wrapped data
 * access once, if that object implements IDisposable.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    public sealed class Database : IDisposable
    {
        /// <summary>
        /// Signature of the factory that produces the shared Database; it takes no arguments, so
        /// any configuration must be captured by the assigned delegate.
        /// </summary>
        public delegate Database DatabaseInstance();
        /// <summary>
        /// The default delegate returns null, so Instance yields null until startup code assigns a
        /// real factory. Assigning null to this property itself would make any read of Instance
        /// throw a NullReferenceException.
        /// </summary>
        public static DatabaseInstance DatabaseInstanceRetriever { get; set; }
            = delegate { return null; };

        /// <summary>
        /// Every accessor, transaction call and command helper goes through this object. The
        /// constructor guarantees it is never null.
        /// </summary>
        private readonly IDataAccess dal;
        /// <summary>
        /// Guards Dispose so that a second call does nothing.
        /// </summary>
        private bool alreadyDisposed;

        public Database(IDataAccess dataAccess)
        {
            // Rejects a null data access at construction, so no member needs its own null check
            // later.
            dal = dataAccess ?? throw new ArgumentNullException("dataAccess");
        }

        /// <summary>
        /// Returns the wrapper unchanged from the data access. The helpers below hold it in a using
        /// block, and other callers should do the same.
        /// </summary>
        public ConnectionWrapper GetConnection()
        {
            return dal.GetConnection();
        }

        /// <summary>
        /// The retriever is invoked on every read, not cached. Whether two reads return the same
        /// object depends entirely on the assigned delegate.
        /// </summary>
        public static Database Instance => DatabaseInstanceRetriever();

        /// <summary>
        /// Commit and rollback below take no transaction argument, so they act on whatever
        /// transaction the data access is tracking after this call.
        /// </summary>
        public IDbTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return dal.BeginTransaction(isolationLevel);
        }

        public void CommitTransaction()
        {
            dal.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            dal.RollbackTransaction();
        }

        /// <summary>
        /// Read straight from the data access on every access, with no caching here.
        /// </summary>
        public Version SchemaVersion => dal.SchemaVersion;
        /// <summary>
        /// Each accessor re-reads the matching member of the data access on every use. Internal
        /// accessors are reachable only inside this assembly; public ones form the external
        /// surface.
        /// </summary>
        internal IPatientAttribute_dataAccess PatientAttribute => dal.PatientAttribute;
        internal IAttributeType_dataAccess AttributeType => dal.AttributeType;
        internal IAttributeSet_dataAccess AttributeSet => dal.AttributeSet;
        internal IAttributeSetValidation_dataAccess AttributeSetValidation => dal.AttributeSetValidation;
        internal IAuditLogControl_dataAccess AuditLogControl => dal.AuditLogControl;
        internal IAuditLog_dataAccess AuditLog => dal.AuditLog;
        internal IViewLog_dataAccess ViewLog => dal.ViewLog;
        internal IAssessmentType_dataAccess AssessmentType => dal.AssessmentType;
        internal IAttributeSetAssessmentTypeVersion_dataAccess AttributeSetAssessmentTypeVersion => dal.AttributeSetAssessmentTypeVersion;
        internal IRoleAssessmentType_dataAccess RoleAssessmentType => dal.RoleAssessmentType;
        internal IAttributeLookup_dataAccess AttributeLookup => dal.AttributeLookup;
        internal IWoundAttribute_dataAccess WoundAttribute => dal.WoundAttribute;
        internal IStaffUser_dataAccess StaffUser => dal.StaffUser;
        internal IStaffUserSettings_dataAccess StaffUserSettings => dal.StaffUserSettings;
        internal IStaffUserPatient_dataAccess StaffUserPatient => dal.StaffUserPatient;
        internal IRole_dataAccess Role => dal.Role;
        internal IPasswordHistory_dataAccess PasswordHistory => dal.PasswordHistory;
        internal IUnit_dataAccess Unit => dal.Unit;
        internal ISoftwareVersion_dataAccess SoftwareVersion => dal.SoftwareVersion;
        internal IOutline_dataAccess Outline => dal.Outline;
        /// <summary>
        /// ImageCapture is public, unlike the internal accessors around it, so code outside the
        /// assembly can reach it.
        /// </summary>
        public IImageCapture_dataAccess ImageCapture => dal.ImageCapture;
        internal ILoginAttemptLog_dataAccess LoginAttemptLog => dal.LoginAttemptLog;
        internal IWound_dataAccess Wound => dal.Wound;
        internal ISeries_dataAccess Series => dal.Series;
        internal IPatient_dataAccess Patient => dal.Patient;
        internal IAnatomy_dataAccess Anatomy => dal.Anatomy;
        internal IRuler_dataAccess Ruler => dal.Ruler;
        internal IWoundState_dataAccess WoundState => dal.WoundState;
        internal INetworkConfiguration_dataAccess NetworkConfiguration => dal.NetworkConfiguration;
        /// <summary>
        /// Images is typed IImageAccess rather than a *_dataAccess interface, but it is forwarded
        /// in the same way.
        /// </summary>
        public IImageAccess Images => dal.Images;
        public IEnvironmentVariable_dataAccess EnvironmentVariable => dal.EnvironmentVariable;
        public IImageCaptureValidation_dataAccess ImageCaptureValidation => dal.ImageCaptureValidation;
        public IWoundGraph_dataAccess WoundGraph => dal.WoundGraph;
        public IBackgroundTableSync_dataAccess BackgroundTableSync => dal.BackgroundTableSync;
        public IImageFormat_dataAccess ImageFormat => dal.ImageFormat;
        public ISystemEvent_dataAccess SystemEvent => dal.SystemEvent;
        public IStaffUserRecipientGroup_dataAccess StaffUserRecipientGroup => dal.StaffUserRecipientGroup;
        public IEmail_dataAccess Email => dal.Email;
        public IEmailAttachment_dataAccess EmailAttachment => dal.EmailAttachment;
        public IEmailTemplateFile_dataAccess EmailTemplateFile => dal.EmailTemplateFile;
        public IRecipientGroup_dataAccess RecipientGroup => dal.RecipientGroup;
        public IEmailStatistics_dataAccess EmailStatistics => dal.EmailStatistics;
        public IClinicalExport_dataAccess ClinicalExport => dal.ClinicalExport;
        public IClinicalExportUnit_dataAccess ClinicalExportUnit => dal.ClinicalExportUnit;
        public IViewLogPatient_dataAccess ViewLogPatient => dal.ViewLogPatient;
        public IAuditLogAction_dataAccess AuditLogAction => dal.AuditLogAction;
        public ISyncConflictLog_dataAccess SyncConflictLog => dal.SyncConflictLog;
        public IWoundStateAttribute_dataAccess WoundStateAttribute => dal.WoundStateAttribute;
        public IWoundStateDisplay_dataAccess WoundStateDisplay => dal.WoundStateDisplay;
        public IOutlineDetectionLog_dataAccess OutlineDetectionLog => dal.OutlineDetectionLog;
        public IAssessmentAction_dataAccess AssessmentAction => dal.AssessmentAction;
        public IConfiguration_dataAccess Configuration => dal.Configuration;
        public IAssessmentActionOutputEmail_dataAccess AssessmentActionOutputEmail => dal.AssessmentActionOutputEmail;
        public IAssessmentActionOutputEmailRecipientGroup_dataAccess AssessmentActionOutputEmailRecipientGroup => dal.AssessmentActionOutputEmailRecipientGroup;
        public IAssessmentActionUnit_dataAccess AssessmentActionUnit => dal.AssessmentActionUnit;
        public IIntegrationEvent_dataAccess IntegrationEvent => dal.IntegrationEvent;
        public IEncounter_dataAccess Encounter => dal.Encounter;
        public IEncounterAttribute_dataAccess EncounterAttribute => dal.EncounterAttribute;
        public IOrder_dataAccess Order => dal.Order;
        public IOrderAttribute_dataAccess OrderAttribute => dal.OrderAttribute;
        public IOrderSeries_dataAccess OrderSeries => dal.OrderSeries;
        public ISearchDefinitionAttributeType_dataAccess SearchDefinitionAttributeType => dal.SearchDefinitionAttributeType;
        public IPatientMergeLog_dataAccess PatientMergeLog => dal.PatientMergeLog;
        public IDevice_dataAccess Device => dal.Device;
        public IDataArchive_dataAccess DataArchive => dal.DataArchive;
        public IDataArchiveUnit_dataAccess DataArchiveUnit => dal.DataArchiveUnit;
        public IFiducialType_dataAccess FiducialType => dal.FiducialType;
        public ISurfaceModelVersion_dataAccess SurfaceModelVersion => dal.SurfaceModelVersion;
        public ISurfaceModelImageSet_dataAccess SurfaceModelImageSet => dal.SurfaceModelImageSet;
        public ISurfaceModelImage_dataAccess SurfaceModelImage => dal.SurfaceModelImage;
        public IDetectedFiducial_dataAccess DetectedFiducial => dal.DetectedFiducial;
        public ISurfaceModelMatchingResults_dataAccess SurfaceModelMatchingResults => dal.SurfaceModelMatchingResults;
        public IExternalAuthenticationProvider_dataAccess ExternalAuthenticationProvider => dal.ExternalAuthenticationProvider;
        public IExternalAuthenticationProviderRoleKey_dataAccess ExternalAuthenticationProviderRoleKey => dal.ExternalAuthenticationProviderRoleKey;
        public IStaffUserPassword_dataAccess StaffUserPassword => dal.StaffUserPassword;
        public IDefaultUnitFilter_dataAccess DefaultUnitFilter => dal.DefaultUnitFilter;
        public IPatientShortlistCriteria_dataAccess PatientShortlistCriteria => dal.PatientShortlistCriteria;
        public IPatientUnitFilter_dataAccess PatientUnitFilter => dal.PatientUnitFilter;
        public IAccessGroup_dataAccess AccessGroup => dal.AccessGroup;
        public IAccessGroupUnit_dataAccess AccessGroupUnit => dal.AccessGroupUnit;
        public IStaffUserAccessGroup_dataAccess StaffUserAccessGroup => dal.StaffUserAccessGroup;
        public IStaffUserPatientShortlistPin_dataAccess StaffUserPatientShortlistPin => dal.StaffUserPatientShortlistPin;
        public IExternalAuthenticationProviderAccessGroupKey_dataAccess ExternalAuthenticationProviderAccessGroupKey => dal.ExternalAuthenticationProviderAccessGroupKey;
        public IStaffUserRole_dataAccess StaffUserRole => dal.StaffUserRole;
        public IMobile2DImageData_dataAccess Mobile2DImageData => dal.Mobile2DImageData;
        public IAuditLogActionType_dataAccess AuditLogActionType => dal.AuditLogActionType;
        public IRoleAssignableRoles_dataAccess RoleAssignableRoles => dal.RoleAssignableRoles;
        public IAssessmentTypeVersion_dataAccess AssessmentTypeVersion => dal.AssessmentTypeVersion;
        public IReportTemplate_dataAccess ReportTemplate => dal.ReportTemplate;
        public IAuthenticationCertificate_dataAccess AuthenticationCertificate => dal.AuthenticationCertificate;
        public IPatientNote_dataAccess PatientNote => dal.PatientNote;
        public ITimelineSummary_dataAccess TimelineSummary => dal.TimelineSummary;
        public IAttributeFile_dataAccess AttributeFile => dal.AttributeFile;
        public IDashboard_dataAccess Dashboard => dal.Dashboard;
        public IRoleDashboard_dataAccess RoleDashboard => dal.RoleDashboard;
        public IPatientAttributeAttributeFile_dataAccess PatientAttributeAttributeFile => dal.PatientAttributeAttributeFile;
        public IWoundAttributeAttributeFile_dataAccess WoundAttributeAttributeFile => dal.WoundAttributeAttributeFile;
        public IAssessmentSignature_dataAccess AssessmentSignature => dal.AssessmentSignature;
        public IPatientAttributeUserList_dataAccess PatientAttributeUserList => dal.PatientAttributeUserList;
        public IWoundAttributeUserList_dataAccess WoundAttributeUserList => dal.WoundAttributeUserList;
        public IProgressNote_dataAccess ProgressNote => dal.ProgressNote;
        public IProgressNoteRevision_dataAccess ProgressNoteRevision => dal.ProgressNoteRevision;
        public IProgressNoteRevisionSeries_dataAccess ProgressNoteRevisionSeries => dal.ProgressNoteRevisionSeries;
        public IProgressNoteRevisionAssessmentType_dataAccess ProgressNoteRevisionAssessmentType => dal.ProgressNoteRevisionAssessmentType;
        public IMessage_dataAccess Message => dal.Message;
        public IMessageAttribute_dataAccess MessageAttribute => dal.MessageAttribute;
        public IMessageAttributeAttributeFile_dataAccess MessageAttributeAttributeFile => dal.MessageAttributeAttributeFile;
        public ICustomFile_dataAccess CustomFile => dal.CustomFile;
        public ILookupType_dataAccess LookupType => dal.LookupType;
        public IImageCaptureStatus_dataAccess ImageCaptureStatus => dal.ImageCaptureStatus;

        /// <summary>
        /// Forwarded like the others; it is separated from the block above only by a blank line.
        /// </summary>
        public ISecurityStamp_dataAccess SecurityStamp => dal.SecurityStamp;

        /// <summary>
        /// The script runs on the connection and transaction current in the data access. If a
        /// transaction is open, the script joins it, and the wrapper is disposed once
        /// DatabaseScript.ExecuteScript returns.
        /// </summary>
        public void ExecuteScript(string sql)
        {
            using (var executor = dal.GetConnection())
                DatabaseScript.ExecuteScript(executor.Connection, executor.Transaction, sql);
        }

        /// <summary>
        /// Binds the command through WrapCommand, then loads every row into a DataTable before
        /// returning. The reader is disposed first and the wrapper second, because nested using
        /// blocks unwind in reverse order.
        /// </summary>
        public DataTable ExecuteQuery(IDbCommand command)
        {
            using (WrapCommand(dal, command))
            using (var reader = command.ExecuteReader())
            {
                var table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        /// <summary>
        /// Builds a command on the connection from a first wrapper, then hands it to the overload
        /// below. That overload asks the data access for another wrapper and rebinds the command's
        /// connection and transaction, while the first wrapper stays open until this method ends.
        /// </summary>
        public int ExecuteNonQuery(string commandText)
        {
            using (var wrapper = GetConnection())
            using (var cmd = wrapper.Connection.CreateCommand())
            {
                cmd.CommandText = commandText;
                return ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// WrapCommand assigns the connection and transaction, overwriting any the caller set on
        /// the command. The return value is the rows-affected count reported by the provider.
        /// </summary>
        public int ExecuteNonQuery(IDbCommand command)
        {
            using (WrapCommand(dal, command))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Execute the command with any parameters and return the number of rows affected.
        /// </summary>
        public async Task<int> ExecuteNonQueryAsync(System.Data.SqlClient.SqlCommand command)
        {
            // The await sits inside the using block, so the wrapper is disposed only after the
            // asynchronous execution completes, not when the Task is first returned.
            using (WrapCommand(dal, command))
            {
                return await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Returns the provider's raw first-column, first-row value. Under ADO.NET this is null
        /// when there are no rows and DBNull when the value is SQL NULL, and callers must handle
        /// both.
        /// </summary>
        public object ExecuteScalar(IDbCommand command)
        {
            using (WrapCommand(dal, command))
            {
                return command.ExecuteScalar();
            }
        }
        /// <summary>
        /// Unlike ExecuteNonQuery(string), this method binds through the private WrapCommand
        /// overload. The command therefore reuses the wrapper it was created from instead of
        /// requesting a second one. Conversion of the raw result to T is left to
        /// DatabaseUtil.Parse.
        /// </summary>
        public T ExecuteScalar<T>(string commandText)
        {
            using (var wrapper = GetConnection())
            using (var cmd = wrapper.Connection.CreateCommand())
            {
                cmd.CommandText = commandText;
                using (WrapCommand(wrapper, cmd))
                {
                    var value = cmd.ExecuteScalar();
                    return DatabaseUtil.Parse<T>(value);
                }
            }
        }

        /// <summary>
        /// Wraps command so it will use the current transaction and connection
        /// </summary>
        /// <param name="dataAccess">An instance of the data access.</param>
        /// <param name="command">The command to wrap.</param>
        /// <returns>A wrapper of the connection.</returns>
        /// <remarks>Use a using statement to ensure transaction resources are correctly disposed of.</remarks>
        internal static ConnectionWrapper WrapCommand(IDataAccess dataAccess, IDbCommand command)
        {
            // Obtains a new wrapper and returns it so the caller can dispose it with using.
            // Setting Transaction is what enlists the command in the current transaction. With
            // SqlClient, running a command on a connection that has a pending local transaction,
            // without setting Transaction, throws InvalidOperationException.
            var wrapper = dataAccess.GetConnection();
            command.Connection = wrapper.Connection;
            command.Transaction = wrapper.Transaction;
            return wrapper;
        }

        /// <summary>
        /// Binds the command to a wrapper the caller already holds, without asking the data access
        /// again. It returns that same wrapper so it fits the same using pattern as the public
        /// overload.
        /// </summary>
        private static ConnectionWrapper WrapCommand(ConnectionWrapper wrapper, IDbCommand command)
        {
            command.Connection = wrapper.Connection;
            command.Transaction = wrapper.Transaction;
            return wrapper;
        }

        #region Destructors
        /// <summary>
        /// The flag is set before any disposal work, so a repeated call returns early even if
        /// disposing the data access throws. Only Dispose() calls this method, so disposing is
        /// always true here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (alreadyDisposed)
                return;

            alreadyDisposed = true;

            if (disposing)
                (dal as IDisposable)?.Dispose();
        }

        public void Dispose()
        {
            // Passes true so that the wrapped data access is disposed along with the Database.
            Dispose(true);
        }
        #endregion
    }
}
