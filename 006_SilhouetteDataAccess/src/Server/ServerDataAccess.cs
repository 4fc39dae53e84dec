/*
 * Serves as the server-side IDataAccess: one object that hands out the per-table data access
 * objects and owns the SQL Server connection and transaction they run on. Each table property
 * builds its object on first read, passing this instance and, for some, the clock or NodaTime's
 * TZDB zone provider, and returns the same object after that. Those objects reach the database
 * through GetConnection and CreateCommand. GetConnection reuses the open transaction when
 * BeginTransaction has started one, and otherwise opens a new connection at READ COMMITTED.
 * Transactions nest by count: each BeginTransaction is matched by one CommitTransaction or
 * RollbackTransaction, and only the call that brings the count back to zero ends the transaction
 * and disposes its connection, while Dispose rolls back whatever is still open.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using NodaTime;
using Silhouette.Common.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Server.Domain;

namespace Silhouette.DataAccess.Server
{
    /// <summary>
    /// Model for accessing and manipulating data in the database through DAO's
    /// </summary>
    internal sealed class ServerDataAccess : IDataAccess, IDisposable
    {
        /// <summary>
        /// Used for every connection this object opens, both in CreateConnection and in
        /// SchemaVersion. The constructor only stores it, so a malformed value is reported by
        /// SqlConnection the first time a connection is built from it, not at construction.
        /// </summary>
        private readonly string connectionString;
        /// <summary>
        /// The constructor rejects null. The same instance goes to every data access object below
        /// that takes a clock (WoundAttribute, Wound, WoundState, SurfaceModelImageSet,
        /// Mobile2DImageData, Dashboard, LookupType, ProgressNoteRevision), so all of them read the
        /// current time from one source.
        /// </summary>
        private readonly IClock clock;

        /// <summary>
        /// Cache for the lazily built per-table objects. Each field starts null and is set by its
        /// matching property on the first read; after that the property returns the same object for
        /// the life of this instance.
        /// </summary>
        private IPatientAttribute_dataAccess patientAttribute;
        private IAttributeType_dataAccess attributeType;
        private IAttributeSet_dataAccess attributeSet;
        private IAttributeSetValidation_dataAccess attributeSetValidation;
        private IAttributeLookup_dataAccess attributeLookup;
        private IWoundAttribute_dataAccess woundAttribute;
        private IStaffUser_dataAccess staffUser;
        private IStaffUserSettings_dataAccess staffUserSettings;
        private IRole_dataAccess role;
        private IPasswordHistory_dataAccess passwordHistory;
        private IUnit_dataAccess unit;
        private ISoftwareVersion_dataAccess softwareVersion;
        private IOutline_dataAccess outline;
        private IImageCapture_dataAccess imageCapture;
        private ILoginAttemptLog_dataAccess loginAttemptLog;
        private IWound_dataAccess wound;
        private ISeries_dataAccess series;
        private IPatient_dataAccess patient;
        private IAnatomy_dataAccess anatomy;
        private IRuler_dataAccess ruler;
        private IAuditLogControl_dataAccess auditLogControl;
        private IAuditLog_dataAccess auditLog;
        private IViewLog_dataAccess viewLog;
        private IWoundState_dataAccess woundState;
        private INetworkConfiguration_dataAccess networkConfiguration;
        /// <summary>
        /// Unlike the fields around it, this one is assigned once in the constructor and is never
        /// built lazily; the Images property hands it out unchanged.
        /// </summary>
        private IImageAccess images;
        private IEnvironmentVariable_dataAccess enivronmentVariable;
        private IImageCaptureValidation_dataAccess imageCaptureValidation;
        private IAssessmentType_dataAccess assessmentType;
        /// <summary>
        /// Backs the AttributeSetAssessmentTypeVersion property even though the field name has no
        /// Version part.
        /// </summary>
        private IAttributeSetAssessmentTypeVersion_dataAccess attributeSetAssessmentType;
        private IRoleAssessmentType_dataAccess roleAssessmentType;
        private IWoundGraph_dataAccess woundGraph;
        private IBackgroundTableSync_dataAccess backgroundTableSync;
        private IImageFormat_dataAccess imageFormat;
        private ISystemEvent_dataAccess systemEvent;
        private IStaffUserRecipientGroup_dataAccess staffUserRecipientGroup;
        private IEmail_dataAccess email;
        private IEmailAttachment_dataAccess emailAttachment;
        private IEmailTemplateFile_dataAccess emailTemplateFile;
        private IRecipientGroup_dataAccess recipientGroup;
        private IEmailStatistics_dataAccess emailStatistics;
        private IClinicalExport_dataAccess clinicalExport;
        private IClinicalExportUnit_dataAccess clinicalExportUnit;
        private IViewLogPatient_dataAccess viewLogPatient;
        private IAuditLogAction_dataAccess auditLogAction;
        private ISyncConflictLog_dataAccess syncConflictLog;
        private IWoundStateAttribute_dataAccess woundStateAttribute;
        private IWoundStateDisplay_dataAccess woundStateDisplay;
        private IOutlineDetectionLog_dataAccess outlineDetectionLog;
        private IConfiguration_dataAccess configuration;
        private IAssessmentAction_dataAccess assessmentAction;
        private IAssessmentActionOutputEmail_dataAccess assessmentActionOutputEmail;
        private IAssessmentActionOutputEmailRecipientGroup_dataAccess assessmentActionOutputEmailRecipientGroup;
        private IAssessmentActionUnit_dataAccess assessmentActionUnit;
        private IIntegrationEvent_dataAccess integrationEvent;
        private IEncounter_dataAccess encounter;
        private IEncounterAttribute_dataAccess encounterAttribute;
        private IOrder_dataAccess order;
        private IOrderAttribute_dataAccess orderAttribute;
        private IOrderSeries_dataAccess orderSeries;
        private ISearchDefinitionAttributeType_dataAccess searchDefinitionAttributeType;
        private IPatientMergeLog_dataAccess patientMergeLog;
        private IDevice_dataAccess device;
        private IStaffUserPatient_dataAccess staffUserPatient;
        private IDataArchive_dataAccess dataArchive;
        private IDataArchiveUnit_dataAccess dataArchiveUnit;
        private IFiducialType_dataAccess fiducialType;
        private ISurfaceModelVersion_dataAccess surfaceModelVersion;
        private ISurfaceModelImageSet_dataAccess surfaceModelImageSet;
        private ISurfaceModelImage_dataAccess surfaceModelImage;
        private IDetectedFiducial_dataAccess detectedFiducial;
        private ISurfaceModelMatchingResults_dataAccess surfaceModelMatchingResults;
        private IExternalAuthenticationProvider_dataAccess externalAuthenticationProvider;
        private IExternalAuthenticationProviderRoleKey_dataAccess externalAuthenticationProviderRoleKey;
        private IStaffUserPassword_dataAccess staffUserPassword;
        private IDefaultUnitFilter_dataAccess defaultUnitFilter;
        private IPatientShortlistCriteria_dataAccess patientShortlistCriteria;
        private IPatientUnitFilter_dataAccess patientUnitFilter;
        private IAccessGroup_dataAccess accessGroup;
        private IAccessGroupUnit_dataAccess accessGroupUnit;
        private IStaffUserAccessGroup_dataAccess staffUserAccessGroup;
        private IExternalAuthenticationProviderAccessGroupKey_dataAccess externalAuthenticationProviderAccessGroupKey;
        private IStaffUserPatientShortlistPin_dataAccess staffUserPatientShortlistPin;
        private IStaffUserRole_dataAccess staffUserRole;
        private IMobile2DImageData_dataAccess mobile2DImageData;
        private IAuditLogActionType_dataAccess auditLogActionType;
        private IRoleAssignableRoles_dataAccess roleAssignableRoles;
        private IAuthenticationCertificate_dataAccess authenticationCertificate;
        private IAssessmentTypeVersion_dataAccess assessmentTypeVersion;
        private IReportTemplate_dataAccess reportTemplate;
        private IPatientNote_dataAccess patientNote;
        private ITimelineSummary_dataAccess timelineSummary;
        private IAttributeFile_dataAccess attributeFile;
        private IPatientAttributeAttributeFile_dataAccess patientAttributeAttributeFile;
        private IWoundAttributeAttributeFile_dataAccess woundAttributeAttributeFile;
        private IAssessmentSignature_dataAccess assessmentSignature;
        private IPatientAttributeUserList_dataAccess patientAttributeUserList;
        private IWoundAttributeUserList_dataAccess woundAttributeUserList;
        private IProgressNote_dataAccess progressNote;
        private IProgressNoteRevision_dataAccess progressNoteRevision;
        private IProgressNoteRevisionSeries_dataAccess progressNoteRevisionSeries;
        private IProgressNoteRevisionAssessmentType_dataAccess progressNoteRevisionAssessmentType;
        private IDashboard_dataAccess dashboard;
        private IRoleDashboard_dataAccess roleDashboard;
        private IMessage_dataAccess message;
        private IMessageAttribute_dataAccess messageAttribute;
        private IMessageAttributeAttributeFile_dataAccess messageAttributeAttributeFile;
        private ICustomFile_dataAccess customFile;
        private ILookupType_dataAccess lookupType;
        private IImageCaptureStatus_dataAccess imageCaptureStatus;
        private ISecurityStamp_dataAccess securityStamp;

        /// <summary>
        /// The one open transaction shared by every data access object of this instance, or null
        /// when none is active. While it is set, GetConnection wraps it instead of opening a new
        /// connection, and CreateConnection skips opening the connection it builds.
        /// </summary>
        private SqlTransaction Transaction { get; set; }
        /// <summary>
        /// Nesting depth of BeginTransaction calls. It is reset to 0 only when a new transaction
        /// starts, raised by each BeginTransaction, and lowered by each commit or rollback. For
        /// example, Begin, Begin, Commit, Commit runs the count 1, 2, 1, 0, and only the last call
        /// reaches the database.
        /// </summary>
        private int transactionCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerDataAccess"/> class.
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="images">the image access</param>
        /// <param name="allowUpgradePrompt">the allow upgrade prompt, if any</param>
        /// <param name="clock">the clock (for time and time zones)</param>
        public ServerDataAccess(string connectionString, IImageAccess images, Func<bool> allowUpgradePrompt, IClock clock)
        {
            // images is checked before clock, so when both are null the exception names images.
            if (images == null)
            {
                throw new ArgumentNullException("images");
            }
            
            // Only stored here. Nothing connects until a data access object asks for a connection
            // or SchemaVersion is read.
            this.connectionString = connectionString;
            this.images = images;
            // The throw expression rejects a null clock after connectionString and images are
            // already assigned. The exception still means no caller ever receives the half-built
            // object.
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        /// <summary>
        /// Creates the connection.
        /// </summary>
        /// <returns>a new database connection</returns>
        private SqlConnection CreateConnection()
        {
            // The SqlConnection constructor parses the connection string. The connection is opened
            // below only when no transaction is active; otherwise it comes back closed.
            SqlConnection conn = new SqlConnection(connectionString);

            if (Transaction == null)
            {
                // Opened before the isolation command because SqlCommand cannot execute on a
                // closed connection.
                conn.Open();
                // Sets the session isolation level to READ COMMITTED right after opening. ADO.NET
                // pooling can hand back a physical connection whose level an earlier session
                // changed, so reads outside an explicit transaction run at a known level. A later
                // BeginTransaction with another IsolationLevel overrides this for that
                // transaction's statements.
                using (SqlCommand setIsolationLevel = new SqlCommand("SET TRANSACTION ISOLATION LEVEL READ COMMITTED", conn))
                {
                    // Only the command object is disposed at the end of the using; the connection
                    // stays open for the caller.
                    setIsolationLevel.ExecuteNonQuery();
                }
            }

            // The caller owns the returned connection. GetConnection wraps it, and
            // BeginTransaction ties it to the new transaction, whose commit, rollback or Dispose
            // path disposes it.
            return conn;
        }

        /// <summary>
        /// Creates a command object for a specified SQL query.
        /// </summary>
        /// <param name="sql">the SQL query</param>
        /// <returns>the command</returns>
        public IDbCommand CreateCommand(string sql)
        {
            // Returns a command with no connection or transaction attached, so the caller must
            // bind it to what GetConnection supplies before executing. Inside a transaction,
            // SqlClient also requires the command's Transaction to be set before it will run on
            // that connection.
            return new SqlCommand(sql);
        }

        /// <summary>
        /// Gets a connection to the database.
        /// </summary>
        /// <returns>the connection</returns>
        public ConnectionWrapper GetConnection()
        {
            // Reads the property once into a local, so the null test and the wrapper below use the
            // same value.
            SqlTransaction currentTransaction = Transaction;

            if (currentTransaction != null)
            {
                // Inside a transaction every caller gets a wrapper over the same SqlTransaction.
                // Their statements join it and see each other's uncommitted changes.
                return new ConnectionWrapper(currentTransaction);
            }

            // Outside a transaction each call gets its own newly opened connection at READ
            // COMMITTED. The true argument is passed only on this path, not when wrapping the
            // shared transaction.
            return new ConnectionWrapper(CreateConnection(), true);
        }

        /// <summary>
        /// Starts a new transaction.
        /// </summary>
        /// <param name="isolationLevel">The isolation level</param>
        /// <returns>A transaction</returns>
        public IDbTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            // Only the outermost call starts a real transaction. Nested calls just raise the count
            // and return the existing object, so the isolationLevel passed to an inner call has no
            // effect.
            if (Transaction == null)
            {
                // Transaction is still null here, so CreateConnection opens the connection and
                // sets READ COMMITTED before the requested level is applied by BeginTransaction.
                SqlConnection conn = CreateConnection();

                // Opens only if still closed, because SqlConnection.Open throws
                // InvalidOperationException on a connection that is already open.
                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }

                // From here the transaction carries the connection. CommitTransaction,
                // RollbackTransaction and Dispose reach the connection through it and dispose
                // both.
                Transaction = conn.BeginTransaction(isolationLevel);
                // Clears any leftover count, for example -1 after an unmatched CommitTransaction,
                // so the increment below gives 1 for the new outermost scope.
                transactionCount = 0;
            }

            // Counts this call for both a fresh and a nested transaction. Each count must later be
            // matched by exactly one commit or rollback.
            ++transactionCount;

            // The shared SqlTransaction itself is returned. End it through CommitTransaction or
            // RollbackTransaction so that Transaction and the count are cleared with it.
            return Transaction;
        }

        /// <summary>
        /// Commits the current transaction.
        /// </summary>
        public void CommitTransaction()
        {
            // Decrements first. With the count at 2 this leaves 1 and returns without touching the
            // database, so only the outermost commit is sent.
            --transactionCount;

            // Reaching zero means this call matches the outermost BeginTransaction, so the real
            // commit happens now.
            if (transactionCount == 0)
            {
                try
                {
                    // Transaction.Connection is read before committing, because
                    // SqlTransaction.Connection returns null once the transaction completes.
                    // Capturing it in the outer using lets the connection be disposed after the
                    // transaction.
                    using (Transaction.Connection)
                    using (SqlTransaction tr = Transaction)
                    {
                        // If Commit throws, both usings still dispose the transaction and its
                        // connection before the exception leaves the method.
                        tr.Commit();
                    }
                }
                finally
                {
                    // Cleared even when Commit throws, so the failed transaction is never handed
                    // out again. The next BeginTransaction then starts a new one on a new
                    // connection.
                    Transaction = null;
                }
            }
            else if (transactionCount < 0)
            {
                // Reached on a commit with no matching begin: from a count of 0 the decrement
                // gives -1. The count stays negative until the next new transaction resets it to
                // 0.
                throw new InvalidOperationException("No transaction to commit.");
            }
        }

        /// <summary>
        /// Rolls back the current transaction.
        /// </summary>
        public void RollbackTransaction()
        {
            // Uses the same counting as CommitTransaction. With the count at 2, an inner rollback
            // only lowers it to 1 and rolls nothing back; the shared work is committed or rolled
            // back by whichever call later brings the count to zero.
            --transactionCount;

            if (transactionCount == 0)
            {
                try
                {
                    // The connection is captured before Rollback clears SqlTransaction.Connection,
                    // as in CommitTransaction.
                    using (Transaction.Connection)
                    using (SqlTransaction tr = Transaction)
                    {
                        // Discards the work of every nested scope at once, since they all ran on
                        // this single transaction.
                        tr.Rollback();
                    }
                }
                finally
                {
                    // Cleared in finally, so a failed rollback still leaves the object ready for a
                    // fresh BeginTransaction.
                    Transaction = null;
                }
            }
            else if (transactionCount < 0)
            {
                // An unmatched rollback from a count of 0 lands here at -1 and throws. The next
                // BeginTransaction that finds no transaction resets the count.
                throw new InvalidOperationException("No transaction to rollback.");
            }
        }

        /// <summary>
        /// Access method for database schema version
        /// </summary>
        public System.Version SchemaVersion
        {
            get
            {
                // Uses its own connection instead of GetConnection. The version is therefore read
                // outside any active transaction and without the READ COMMITTED statement that
                // CreateConnection issues. Nothing is cached, so every read of the property opens
                // a new connection.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // The return inside the using still disposes the connection once
                    // DatabaseHelper has read the version.
                    return DatabaseHelper.GetCurrentSchemaVersion(connection);
                }
            }
        }

        #region Table access

        /// <summary>
        /// Access method for PatientAttribute
        /// </summary>
        public IPatientAttribute_dataAccess PatientAttribute
        {
            // The first read creates the object with this instance as its host and stores it in
            // the field; later reads return the stored object. Because every such object holds
            // this host, they all share its Transaction, so work done through several of them can
            // be committed or rolled back together.
            get { return patientAttribute ?? (patientAttribute = new PatientAttribute_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AttributeType
        /// </summary>
        public IAttributeType_dataAccess AttributeType
        {
            get { return attributeType ?? (attributeType = new AttributeType_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AttributeSet
        /// </summary>
        public IAttributeSet_dataAccess AttributeSet
        {
            get { return attributeSet ?? (attributeSet = new AttributeSet_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AttributeSetValidation
        /// </summary>
        public IAttributeSetValidation_dataAccess AttributeSetValidation
        {
            get { return attributeSetValidation ?? (attributeSetValidation = new AttributeSetValidation_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AttributeLookup
        /// </summary>
        public IAttributeLookup_dataAccess AttributeLookup
        {
            get { return attributeLookup ?? (attributeLookup = new AttributeLookup_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for WoundAttribute
        /// </summary>
        public IWoundAttribute_dataAccess WoundAttribute
        {
            // Besides the host, WoundAttribute also gets the shared clock.
            get { return woundAttribute ?? (woundAttribute = new WoundAttribute_server_dataAccess(this, clock)); }
        }

        /// <summary>
        /// Access method for StaffUser
        /// </summary>
        public IStaffUser_dataAccess StaffUser
        {
            get { return staffUser ?? (staffUser = new StaffUser_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for StaffUserSettings
        /// </summary>
        public IStaffUserSettings_dataAccess StaffUserSettings
        {
            get { return staffUserSettings ?? (staffUserSettings = new StaffUserSettings_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Role
        /// </summary>
        public IRole_dataAccess Role
        {
            get { return role ?? (role = new Role_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for PasswordHistory
        /// </summary>
        public IPasswordHistory_dataAccess PasswordHistory
        {
            get { return passwordHistory ?? (passwordHistory = new PasswordHistory_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Unit
        /// </summary>
        public IUnit_dataAccess Unit
        {
            get { return unit ?? (unit = new Unit_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for SoftwareVersion
        /// </summary>
        public ISoftwareVersion_dataAccess SoftwareVersion
        {
            get { return softwareVersion ?? (softwareVersion = new SoftwareVersion_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Outline
        /// </summary>
        public IOutline_dataAccess Outline
        {
            get { return outline ?? (outline = new Outline_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for ImageCapture
        /// </summary>
        public IImageCapture_dataAccess ImageCapture
        {
            get { return imageCapture ?? (imageCapture = new ImageCapture_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for LoginAttemptLog
        /// </summary>
        public ILoginAttemptLog_dataAccess LoginAttemptLog
        {
            get { return loginAttemptLog ?? (loginAttemptLog = new LoginAttemptLog_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Wound
        /// </summary>
        public IWound_dataAccess Wound
        {
            // Wound receives NodaTime's IANA time zone provider, DateTimeZoneProviders.Tzdb,
            // together with the shared clock.
            get { return wound ?? (wound = new Wound_server_dataAccess(this, DateTimeZoneProviders.Tzdb, clock)); }
        }

        /// <summary>
        /// Access method for Series
        /// </summary>
        public ISeries_dataAccess Series
        {
            // Series gets the TZDB zone provider but, unlike Wound, no clock.
            get { return series ?? (series = new Series_server_dataAccess(this, DateTimeZoneProviders.Tzdb)); }
        }

        /// <summary>
        /// Access method for Patient
        /// </summary>
        public IPatient_dataAccess Patient
        {
            get { return patient ?? (patient = new Patient_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for NetworkConfiguration
        /// </summary>
        public INetworkConfiguration_dataAccess NetworkConfiguration
        {
            get { return networkConfiguration ?? (networkConfiguration = new NetworkConfiguration_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Anatomy
        /// </summary>
        public IAnatomy_dataAccess Anatomy
        {
            get { return anatomy ?? (anatomy = new Anatomy_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Ruler
        /// </summary>
        public IRuler_dataAccess Ruler
        {
            get { return ruler ?? (ruler = new Ruler_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AuditLog
        /// </summary>
        public IAuditLog_dataAccess AuditLog
        {
            get { return auditLog ?? (auditLog = new AuditLog_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AuditLogControl
        /// </summary>
        public IAuditLogControl_dataAccess AuditLogControl
        {
            get { return auditLogControl ?? (auditLogControl = new AuditLogControl_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for ViewLog
        /// </summary>
        public IViewLog_dataAccess ViewLog
        {
            get { return viewLog ?? (viewLog = new ViewLog_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for WoundState
        /// </summary>
        public IWoundState_dataAccess WoundState
        {
            // Built the same way as Wound, with the TZDB provider and the shared clock.
            get { return woundState ?? (woundState = new WoundState_server_dataAccess(this, DateTimeZoneProviders.Tzdb, clock)); }
        }

        /// <summary>
        /// Access method for Images
        /// </summary>
        public IImageAccess Images
        {
            // Never null, because the constructor rejects a null images. Nothing is created on
            // read, unlike the table properties.
            get { return images; }
        }

        /// <summary>
        /// Access method for EnvironmentVariable
        /// </summary>
        public IEnvironmentVariable_dataAccess EnvironmentVariable
        {
            // Cached in the field enivronmentVariable, which is named differently from this
            // property.
            get { return enivronmentVariable ?? (enivronmentVariable = new EnvironmentVariable_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for ImageCaptureValidation
        /// </summary>
        public IImageCaptureValidation_dataAccess ImageCaptureValidation
        {
            get { return imageCaptureValidation ?? (imageCaptureValidation = new ImageCaptureValidation_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AssessmentType
        /// </summary>
        public IAssessmentType_dataAccess AssessmentType
        {
            get { return assessmentType ?? (assessmentType = new AssessmentType_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AttributeSetAssessmentTypeVersion
        /// </summary>
        public IAttributeSetAssessmentTypeVersion_dataAccess AttributeSetAssessmentTypeVersion
        {
            // Cached in attributeSetAssessmentType, so a search for the property name will not
            // find its backing field.
            get { return attributeSetAssessmentType ?? (attributeSetAssessmentType = new AttributeSetAssessmentTypeVersion_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for RoleAssessmentType
        /// </summary>
        public IRoleAssessmentType_dataAccess RoleAssessmentType
        {
            get { return roleAssessmentType ?? (roleAssessmentType = new RoleAssessmentType_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for RoleDashboard
        /// </summary>
        public IRoleDashboard_dataAccess RoleDashboard
        {
            get { return roleDashboard ?? (roleDashboard = new RoleDashboard_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for WoundGraph
        /// </summary>
        public IWoundGraph_dataAccess WoundGraph
        {
            get { return woundGraph ?? (woundGraph = new WoundGraph_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for BackgroundTableSync
        /// </summary>
        public IBackgroundTableSync_dataAccess BackgroundTableSync
        {
            get { return backgroundTableSync ?? (backgroundTableSync = new BackgroundTableSync_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for ImageFormat
        /// </summary>
        public IImageFormat_dataAccess ImageFormat
        {
            get { return imageFormat ?? (imageFormat = new ImageFormat_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for SystemEvent
        /// </summary>
        public ISystemEvent_dataAccess SystemEvent
        {
            get { return systemEvent ?? (systemEvent = new SystemEvent_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for StaffUserRecipientGroup
        /// </summary>
        public IStaffUserRecipientGroup_dataAccess StaffUserRecipientGroup
        {
            get { return staffUserRecipientGroup ?? (staffUserRecipientGroup = new StaffUserRecipientGroup_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Email
        /// </summary>
        public IEmail_dataAccess Email
        {
            get { return email ?? (email = new Email_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for EmailAttachment
        /// </summary>
        public IEmailAttachment_dataAccess EmailAttachment
        {
            get { return emailAttachment ?? (emailAttachment = new EmailAttachment_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for EmailTemplateFile
        /// </summary>
        public IEmailTemplateFile_dataAccess EmailTemplateFile
        {
            get { return emailTemplateFile ?? (emailTemplateFile = new EmailTemplateFile_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for RecipientGroup
        /// </summary>
        public IRecipientGroup_dataAccess RecipientGroup
        {
            get { return recipientGroup ?? (recipientGroup = new RecipientGroup_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for EmailStatistics
        /// </summary>
        public IEmailStatistics_dataAccess EmailStatistics
        {
            get { return emailStatistics ?? (emailStatistics = new EmailStatistics_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for ClinicalExport
        /// </summary>
        public IClinicalExport_dataAccess ClinicalExport
        {
            // The implementing class here, ClinicalExportServerDataAccess, does not follow the
            // _server_dataAccess naming used by most neighbours. ClinicalExportUnit below does the
            // same, yet both are built with only this host.
            get { return clinicalExport ?? (clinicalExport = new ClinicalExportServerDataAccess(this)); }
        }

        /// <summary>
        /// Access method for ClinicalExportUnit
        /// </summary>
        public IClinicalExportUnit_dataAccess ClinicalExportUnit
        {
            get { return clinicalExportUnit ?? (clinicalExportUnit = new ClinicalExportUnitServerDataAccess(this)); }
        }

        /// <summary>
        /// Access method for ViewLogPatient
        /// </summary>
        public IViewLogPatient_dataAccess ViewLogPatient
        {
            get { return viewLogPatient ?? (viewLogPatient = new ViewLogPatient_server_dataAccess(this)); }
        }

		/// <summary>
        /// Access method for AuditLogAction
        /// </summary>
        public IAuditLogAction_dataAccess AuditLogAction
        {
            get { return auditLogAction ?? (auditLogAction = new AuditLogAction_server_dataAccess(this)); }
        }


        /// <summary>
        /// Access method for SyncConflictLog
        /// </summary>
        public ISyncConflictLog_dataAccess SyncConflictLog
        {
            get { return syncConflictLog ?? (syncConflictLog = new SyncConflictLog_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for WoundStateAttribute
        /// </summary>
        public IWoundStateAttribute_dataAccess WoundStateAttribute
        {
            get { return woundStateAttribute ?? (woundStateAttribute = new WoundStateAttribute_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for WoundStateDisplay
        /// </summary>
        public IWoundStateDisplay_dataAccess WoundStateDisplay
        {
            get { return woundStateDisplay ?? (woundStateDisplay = new WoundStateDisplay_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for OutlineDetectionLog
        /// </summary>
        public IOutlineDetectionLog_dataAccess OutlineDetectionLog
        {
            get { return outlineDetectionLog ?? (outlineDetectionLog = new OutlineDetectionLog_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Configuration
        /// </summary>
        public IConfiguration_dataAccess Configuration
        {
            get { return configuration ?? (configuration = new Configuration_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AssessmentAction
        /// </summary>
        public IAssessmentAction_dataAccess AssessmentAction
        {
            get { return assessmentAction ?? (assessmentAction = new AssessmentAction_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AssessmentActionOutputEmail
        /// </summary>
        public IAssessmentActionOutputEmail_dataAccess AssessmentActionOutputEmail
        {
            get { return assessmentActionOutputEmail ?? (assessmentActionOutputEmail = new AssessmentActionOutputEmail_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AssessmentActionOutputEmailRecipientGroup
        /// </summary>
        public IAssessmentActionOutputEmailRecipientGroup_dataAccess AssessmentActionOutputEmailRecipientGroup
        {
            get { return assessmentActionOutputEmailRecipientGroup ?? (assessmentActionOutputEmailRecipientGroup = new AssessmentActionOutputEmailRecipientGroup_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AssessmentActionUnit
        /// </summary>
        public IAssessmentActionUnit_dataAccess AssessmentActionUnit
        {
            get { return assessmentActionUnit ?? (assessmentActionUnit = new AssessmentActionUnit_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for IntegrationEvent
        /// </summary>
        public IIntegrationEvent_dataAccess IntegrationEvent
        {
            get { return integrationEvent ?? (integrationEvent = new IntegrationEvent_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Encounter
        /// </summary>
        public IEncounter_dataAccess Encounter
        {
            get { return encounter ?? (encounter = new Encounter_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for EncounterAttribute
        /// </summary>
        public IEncounterAttribute_dataAccess EncounterAttribute
        {
            get { return encounterAttribute ?? (encounterAttribute = new EncounterAttribute_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Order
        /// </summary>
        public IOrder_dataAccess Order
        {
            get { return order ?? (order = new Order_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for OrderAttribute
        /// </summary>
        public IOrderAttribute_dataAccess OrderAttribute
        {
            get { return orderAttribute ?? (orderAttribute = new OrderAttribute_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for OrderSeries
        /// </summary>
        public IOrderSeries_dataAccess OrderSeries
        {
            get { return orderSeries ?? (orderSeries = new OrderSeries_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for SearchDefinitionAttributeType
        /// </summary>
        public ISearchDefinitionAttributeType_dataAccess SearchDefinitionAttributeType
        {
            get { return searchDefinitionAttributeType ?? (searchDefinitionAttributeType = new SearchDefinitionAttributeType_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for PatientMergeLog
        /// </summary>
        public IPatientMergeLog_dataAccess PatientMergeLog
        {
            get { return patientMergeLog ?? (patientMergeLog = new PatientMergeLog_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Device
        /// </summary>
        public IDevice_dataAccess Device
        {
            get { return device ?? (device = new Device_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for StaffUserPatient
        /// </summary>
        public IStaffUserPatient_dataAccess StaffUserPatient
        {
            get { return staffUserPatient ?? (staffUserPatient = new StaffUserPatient_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for DataArchive
        /// </summary>
        public IDataArchive_dataAccess DataArchive
        {
            get { return dataArchive ?? (dataArchive = new DataArchive_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for DataArchiveUnit
        /// </summary>
        public IDataArchiveUnit_dataAccess DataArchiveUnit
        {
            get { return dataArchiveUnit ?? (dataArchiveUnit = new DataArchiveUnit_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for FiducialType
        /// </summary>
        public IFiducialType_dataAccess FiducialType
        {
            get
            {
                return fiducialType ?? (fiducialType = new FiducialType_server_dataAccess(this));
            }
        }

        /// <summary>
        /// Access method for SurfaceModelVersion
        /// </summary>
        public ISurfaceModelVersion_dataAccess SurfaceModelVersion
        {
            get { return surfaceModelVersion ?? (surfaceModelVersion = new SurfaceModelVersion_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for SurfaceModelImageSet
        /// </summary>
        public ISurfaceModelImageSet_dataAccess SurfaceModelImageSet
        {
            // SurfaceModelImageSet is one of the objects that take the shared clock in addition to
            // the host.
            get { return surfaceModelImageSet ?? (surfaceModelImageSet = new SurfaceModelImageSet_server_dataAccess(this, clock)); }
        }

        /// <summary>
        /// Access method for SurfaceModelImage
        /// </summary>
        public ISurfaceModelImage_dataAccess SurfaceModelImage
        {
            get { return surfaceModelImage ?? (surfaceModelImage = new SurfaceModelImage_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for DetectedFiducial
        /// </summary>
        public IDetectedFiducial_dataAccess DetectedFiducial
        {
            get { return detectedFiducial ?? (detectedFiducial = new DetectedFiducial_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for SurfaceModelMatchingResults
        /// </summary>
        public ISurfaceModelMatchingResults_dataAccess SurfaceModelMatchingResults
        {
            get { return surfaceModelMatchingResults ?? (surfaceModelMatchingResults = new SurfaceModelMatchingResults_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for ExternalAuthenticationProvider
        /// </summary>
        public IExternalAuthenticationProvider_dataAccess ExternalAuthenticationProvider
        {
            get { return externalAuthenticationProvider ?? (externalAuthenticationProvider = new ExternalAuthenticationProvider_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for ExternalAuthenticationProviderRoleKey
        /// </summary>
        public IExternalAuthenticationProviderRoleKey_dataAccess ExternalAuthenticationProviderRoleKey
        {
            get { return externalAuthenticationProviderRoleKey ?? (externalAuthenticationProviderRoleKey = new ExternalAuthenticationProviderRoleKey_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for StaffUserPassword
        /// </summary>
        public IStaffUserPassword_dataAccess StaffUserPassword
        {
            get { return staffUserPassword ?? (staffUserPassword = new StaffUserPassword_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for DefaultUnitFilter
        /// </summary>
        public IDefaultUnitFilter_dataAccess DefaultUnitFilter
        {
            get { return defaultUnitFilter ?? (defaultUnitFilter = new DefaultUnitFilter_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for PatientShortlistCriteria
        /// </summary>
        public IPatientShortlistCriteria_dataAccess PatientShortlistCriteria
        {
            get { return patientShortlistCriteria ?? (patientShortlistCriteria = new PatientShortlistCriteria_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for PatientUnitFilter
        /// </summary>
        public IPatientUnitFilter_dataAccess PatientUnitFilter
        {
            get { return patientUnitFilter ?? (patientUnitFilter = new PatientUnitFilter_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AccessGroup
        /// </summary>
        public IAccessGroup_dataAccess AccessGroup
        {
            get { return accessGroup ?? (accessGroup = new AccessGroup_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AccessGroupUnit
        /// </summary>
        public IAccessGroupUnit_dataAccess AccessGroupUnit
        {
            get { return accessGroupUnit ?? (accessGroupUnit = new AccessGroupUnit_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for StaffUserAccessGroup
        /// </summary>
        public IStaffUserAccessGroup_dataAccess StaffUserAccessGroup
        {
            get { return staffUserAccessGroup ?? (staffUserAccessGroup = new StaffUserAccessGroup_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for ExternalAuthenticationProviderAccessGroupKey
        /// </summary>
        public IExternalAuthenticationProviderAccessGroupKey_dataAccess ExternalAuthenticationProviderAccessGroupKey
        {
            get { return externalAuthenticationProviderAccessGroupKey ?? (externalAuthenticationProviderAccessGroupKey = new ExternalAuthenticationProviderAccessGroupKey_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for StaffUserPatientShortlistPin
        /// </summary>
        public IStaffUserPatientShortlistPin_dataAccess StaffUserPatientShortlistPin
        {
            get { return staffUserPatientShortlistPin ?? (staffUserPatientShortlistPin = new StaffUserPatientShortlistPin_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for StaffUserRole
        /// </summary>
        public IStaffUserRole_dataAccess StaffUserRole
        {
            get { return staffUserRole ?? (staffUserRole = new StaffUserRole_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Mobile2DImageData
        /// </summary>
        public IMobile2DImageData_dataAccess Mobile2DImageData
        {
            // Mobile2DImageData also receives the shared clock.
            get { return mobile2DImageData ?? (mobile2DImageData = new Mobile2DImageData_server_dataAccess(this, clock)); }
        }

        /// <summary>
        /// Access method for RoleAssignableRoles
        /// </summary>
        public IRoleAssignableRoles_dataAccess RoleAssignableRoles
        {
            get { return roleAssignableRoles ?? (roleAssignableRoles = new RoleAssignableRoles_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AuditLogActionType
        /// </summary>
        public IAuditLogActionType_dataAccess AuditLogActionType
        {
            get { return auditLogActionType ?? (auditLogActionType = new AuditLogActionType_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AuthenticationCertificate
        /// </summary>
        public IAuthenticationCertificate_dataAccess AuthenticationCertificate
        {
            get { return authenticationCertificate ?? (authenticationCertificate = new AuthenticationCertificate_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AssessmentTypeVersion
        /// </summary>
        public IAssessmentTypeVersion_dataAccess AssessmentTypeVersion
        {
            get { return assessmentTypeVersion ?? (assessmentTypeVersion = new AssessmentTypeVersion_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for ReportTemplate
        /// </summary>
        public IReportTemplate_dataAccess ReportTemplate
        {
            get { return reportTemplate ?? (reportTemplate = new ReportTemplate_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for PatientNote
        /// </summary>
        public IPatientNote_dataAccess PatientNote
        {
            get { return patientNote ?? (patientNote = new PatientNote_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for TimelineSummary
        /// </summary>
        public ITimelineSummary_dataAccess TimelineSummary
        {
            get { return timelineSummary ?? (timelineSummary = new TimelineSummary_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AttributeFile
        /// </summary>
        public IAttributeFile_dataAccess AttributeFile
        {
            get { return attributeFile ?? (attributeFile = new AttributeFile_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Dashboard
        /// </summary>
        public IDashboard_dataAccess Dashboard
        {
            // Dashboard gets the shared clock as well.
            get { return dashboard ?? (dashboard = new Dashboard_server_dataAccess(this, clock)); }
        }

        /// <summary>
        /// Access method for PatientAttributeAttributeFile
        /// </summary>
        public IPatientAttributeAttributeFile_dataAccess PatientAttributeAttributeFile
        {
            get { return patientAttributeAttributeFile ?? (patientAttributeAttributeFile = new PatientAttributeAttributeFile_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for WoundAttributeAttributeFile
        /// </summary>
        public IWoundAttributeAttributeFile_dataAccess WoundAttributeAttributeFile
        {
            get { return woundAttributeAttributeFile ?? (woundAttributeAttributeFile = new WoundAttributeAttributeFile_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for AssessmentSignature
        /// </summary>
        public IAssessmentSignature_dataAccess AssessmentSignature
        {
            get { return assessmentSignature ?? (assessmentSignature = new AssessmentSignature_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for PatientAttributeUserList
        /// </summary>
        public IPatientAttributeUserList_dataAccess PatientAttributeUserList
        {
            get { return patientAttributeUserList ?? (patientAttributeUserList = new PatientAttributeUserList_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for WoundAttributeUserList
        /// </summary>
        public IWoundAttributeUserList_dataAccess WoundAttributeUserList
        {
            get { return woundAttributeUserList ?? (woundAttributeUserList = new WoundAttributeUserList_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for Message
        /// </summary>
        public IMessage_dataAccess Message
        {
            get { return message ?? (message = new Message_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for MessageAttribute
        /// </summary>
        public IMessageAttribute_dataAccess MessageAttribute
        {
            get { return messageAttribute ?? (messageAttribute = new MessageAttribute_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for MessageAttributeAttributeFile
        /// </summary>
        public IMessageAttributeAttributeFile_dataAccess MessageAttributeAttributeFile
        {
            get { return messageAttributeAttributeFile ?? (messageAttributeAttributeFile = new MessageAttributeAttributeFile_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for CustomFile
        /// </summary>
        public ICustomFile_dataAccess CustomFile
        {
            get { return customFile ?? (customFile = new CustomFile_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for LookupType
        /// </summary>
        public ILookupType_dataAccess LookupType
        {
            // LookupType receives the clock besides the host.
            get { return lookupType ?? (lookupType = new LookupType_server_dataAccess(this, clock)); }
        }

        /// <summary>
        /// Access method for ProgressNote
        /// </summary>
        public IProgressNote_dataAccess ProgressNote
        {
            get { return progressNote ?? (progressNote = new ProgressNote_server_dataAccess(this)); }
        }
        
        /// <summary>
        /// Access method for ProgressNoteRevision
        /// </summary>
        public IProgressNoteRevision_dataAccess ProgressNoteRevision
        {
            // Gets the TZDB provider and the clock, like Wound and WoundState.
            get { return progressNoteRevision ?? (progressNoteRevision = new ProgressNoteRevision_server_dataAccess(this, DateTimeZoneProviders.Tzdb, clock)); }
        }

        /// <summary>
        /// Access method for ProgressNoteRevisionSeries
        /// </summary>
        public IProgressNoteRevisionSeries_dataAccess ProgressNoteRevisionSeries
        {
            get { return progressNoteRevisionSeries ?? (progressNoteRevisionSeries = new ProgressNoteRevisionSeries_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for ProgressNoteRevisionAssessmentType
        /// </summary>
        public IProgressNoteRevisionAssessmentType_dataAccess ProgressNoteRevisionAssessmentType
        {
            get { return progressNoteRevisionAssessmentType ?? (progressNoteRevisionAssessmentType = new ProgressNoteRevisionAssessmentType_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for ImageCaptureStatus
        /// </summary>
        public IImageCaptureStatus_dataAccess ImageCaptureStatus
        {
            get { return imageCaptureStatus ?? (imageCaptureStatus = new ImageCaptureStatus_server_dataAccess(this)); }
        }

        /// <summary>
        /// Access method for SecurityStamp
        /// </summary>
        public ISecurityStamp_dataAccess SecurityStamp
        {
            // Like every table property, SecurityStamp is created on demand. Dispose does not
            // touch these cached objects; they simply go away with this instance.
            get { return securityStamp ?? (securityStamp = new SecurityStamp_server_dataAccess(this)); }
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Disposes any unmanaged resources or unfinished transactions
        /// </summary>
        public void Dispose()
        {
            // Rolls back whatever transaction is still open regardless of transactionCount, so
            // work from any unfinished scope, nested or not, is discarded rather than committed.
            SqlTransaction currentTransaction = Transaction;

            if (currentTransaction != null)
            {
                try
                {
                    // The connection is captured before Rollback for the same reason as in
                    // CommitTransaction, and both are disposed on the way out.
                    using (currentTransaction.Connection)
                    using (currentTransaction)
                    {
                        // A SqlException from Rollback is swallowed so Dispose does not throw it.
                        // Exceptions of other types still propagate, and the usings dispose the
                        // transaction and connection in every case.
                        currentTransaction.Rollback();
                    }
                }
                catch (SqlException)
                {
                    /* deliberiately empty */ 
                }
            }
        }

        #endregion
    }
}
