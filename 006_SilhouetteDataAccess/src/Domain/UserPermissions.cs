using System;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// The access rights granted to a user.
    /// </summary>
    public interface IUserPermissions
    {
        /// <summary>
        /// Each property below is a separate [Flags] mask. Test a right with HasFlag or a bitwise
        /// AND, never with equality.
        /// </summary>
        AssessmentRights AssessmentRights { get; }

        /// <summary>
        /// Which imaging modes the user may use.
        /// </summary>
        ImagingRights ImagingRights { get; }

        /// <summary>
        /// What the user may do with orders.
        /// </summary>
        OrderRights OrderRights { get; }

        /// <summary>
        /// Organisation-wide administration rights.
        /// </summary>
        OrganizationRights OrganizationRights { get; }

        /// <summary>
        /// Rights over patient records.
        /// </summary>
        PatientRights PatientRights { get; }

        /// <summary>
        /// Rights over the web portal itself.
        /// </summary>
        ProductRights ProductRights { get; }

        /// <summary>
        /// Rights over units.
        /// </summary>
        UnitRights UnitRights { get; }

        /// <summary>
        /// Rights over user accounts and roles.
        /// </summary>
        UserRights UserRights { get; }

        /// <summary>
        /// Rights over wound records.
        /// </summary>
        WoundRights WoundRights { get; }
    }

    /// <summary>
    /// Bits 0 to 2 are unused here. Values are likely stored as integers, so existing bit positions
    /// must not be renumbered. For example, link plus complete is 8 | 32 = 40.
    /// </summary>
    [Flags]
    public enum OrderRights
    {
        /// <summary>No access.</summary>
        None = 0,

        /// <summary>
        /// Addition to MASK VALUES<br />
        /// Ability to link an assessment to an order.
        /// </summary>
        CanLinkAssessment = 1 << 3,

        /// <summary>The order controller's name for <see cref="CanLinkAssessment"/>.</summary>
        Update = CanLinkAssessment,

        /// <summary>The role spreadsheet's name for <see cref="CanLinkAssessment"/>.</summary>
        LinkAssessmentToOrder = CanLinkAssessment,

        /// <summary>
        /// Addition to MASK VALUES<br />
        /// Ability to unlink an assessment from an order.
        /// </summary>
        CanUnlinkAssessment = 1 << 4,

        /// <summary>The order controller's name for <see cref="CanUnlinkAssessment"/>.</summary>
        Unlink = CanUnlinkAssessment,

        /// <summary>The role spreadsheet's name for <see cref="CanUnlinkAssessment"/>.</summary>
        UnlinkAssessmentFromOrder = CanUnlinkAssessment,

        /// <summary>
        /// Addition to MASK VALUES<br />
        /// Ability to mark an order as completed.
        /// </summary>
        CanCompleteOrder = 1 << 5,

        /// <summary>The role spreadsheet's name for <see cref="CanCompleteOrder"/>.</summary>
        CompleteOrder = CanCompleteOrder
    }

    /// <summary>
    /// Access rights for unit rows
    /// </summary>
    [Flags]
    public enum UnitRights
    {
        /// <summary>No access.</summary>
        None = 0,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// Indicates the user can create, update and delete units
        /// </summary>
        CanManage = 1 << 3,

        /// <summary>The role editor's name for <see cref="CanManage"/>.</summary>
        EditUnits = CanManage,

        /// <summary>The role spreadsheet's name for <see cref="CanManage"/>.</summary>
        ManageUnits = CanManage,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// Indicates the user can view units
        /// </summary>
        View = 1 << 4,
    }

    /// <summary>
    /// Access rights for patient rows
    /// </summary>
    [Flags]
    public enum PatientRights
    {
        /// <summary>No access.</summary>
        None = 0,

        /// <summary>Create a new patient.</summary>
        Create = 1 << 2,

        /// <summary>The role spreadsheet's name for <see cref="Create"/>.</summary>
        CreatePatient = Create,

        /// <summary>Edit a patient.</summary>
        Edit = 1 << 3,

        /// <summary>The API's and role editor's name for <see cref="Edit"/>.</summary>
        Update = Edit,

        /// <summary>The role spreadsheet's name for <see cref="Edit"/>.</summary>
        EditPatient = Edit,

        /// <summary>Remove a patient.</summary>
        Delete = 1 << 4,

        /// <summary>The role spreadsheet's name for <see cref="Delete"/>.</summary>
        DeletePatient = Delete,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br/>
        /// The ability to create a Progress Note.
        /// </summary>
        CanCreateProgressNote = 1 << 5,

        /// <summary>The role spreadsheet's name for <see cref="CanCreateProgressNote"/>.</summary>
        CreateProgressNote = CanCreateProgressNote,

        /// <summary>The progress note controller's name for <see cref="CanCreateProgressNote"/>.</summary>
        CanEditNotes = CanCreateProgressNote,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br/>
        /// Read patient records.
        /// </summary>
        Read = 1 << 6,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br/>
        /// Merge two patient records.
        /// </summary>
        Merge = 1 << 7
    }

    /// <summary>
    /// Permissions for the Silhouette Apps
    /// </summary>
    [Flags]
    public enum UserRights
    {
        /// <summary>No access.</summary>
        None = 0,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can assign all clinical roles (i.e. those that can allow login to clinical)
        /// </summary>
        CanAssignAllRolesToClinicalUsers = 1 << 1,

        /// <summary>The role validator's name for <see cref="CanAssignAllRolesToClinicalUsers"/>.</summary>
        CanAssignAllRoles = CanAssignAllRolesToClinicalUsers,

        /// <summary>The role spreadsheet's name for <see cref="CanAssignAllRolesToClinicalUsers"/>.</summary>
        AssignAllAndFutureUserRoles = CanAssignAllRolesToClinicalUsers,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can view all clinical user accounts, including staff users with roles which do not allow login
        /// to Clinical i.e. Home, HomeEx roles
        /// </summary>
        CanViewAllClinicalUsers = 1 << 2,

        /// <summary>The role validator's name for <see cref="CanViewAllClinicalUsers"/>.</summary>
        CanViewClinicalUsers = CanViewAllClinicalUsers,

        /// <summary>The role spreadsheet's name for <see cref="CanViewAllClinicalUsers"/>.</summary>
        CanSeeAllClinicalUsers = CanViewAllClinicalUsers,

        /// <summary>The user controller's name for <see cref="CanViewAllClinicalUsers"/>.</summary>
        ViewUser = CanViewAllClinicalUsers,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can create, update or delete clinical users
        /// </summary>
        CanManageClinicalUsers = 1 << 3,

        /// <summary>The role spreadsheet's name for <see cref="CanManageClinicalUsers"/>.</summary>
        ManageClinicalUsers = CanManageClinicalUsers,

        /// <summary>The user controller's name for <see cref="CanManageClinicalUsers"/>.</summary>
        ManageUser = CanManageClinicalUsers,

        /// <summary>The access group controller's name for <see cref="CanManageClinicalUsers"/>.</summary>
        ManageStaffUsersOnly = CanManageClinicalUsers,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can create, update or delete users who have Home roles
        /// </summary>
        CanManageHomeUsers = 1 << 4,

        /// <summary>The role spreadsheet's name for <see cref="CanManageHomeUsers"/>.</summary>
        ManageHomeUsers = CanManageHomeUsers,

        /// <summary>The home user controller's name for <see cref="CanManageHomeUsers"/>.</summary>
        Patient_Relationship_ReadWrite = CanManageHomeUsers,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can create, update or delete access groups
        /// </summary>
        CanManageAccessGroups = 1 << 5,

        /// <summary>The role spreadsheet's name for <see cref="CanManageAccessGroups"/>.</summary>
        ManageClinicalDataAccess = CanManageAccessGroups,

        /// <summary>The access group controller's name for <see cref="CanManageAccessGroups"/>.</summary>
        ManageStaffUsesrAccessGroupsAndRoles = CanManageAccessGroups,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can create, update or delete roles
        /// </summary>
        CanManageRoles = 1 << 6,

        /// <summary>The role spreadsheet's name for <see cref="CanManageRoles"/>.</summary>
        ManageRoles = CanManageRoles,

        /// <summary>The role controller's name for <see cref="CanManageRoles"/>.</summary>
        ClinicalConfiguration = CanManageRoles,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can read user accounts (a role editor right)
        /// </summary>
        Read = 1 << 7,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can update user accounts (a role editor right)
        /// </summary>
        Update = 1 << 8,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can delete user accounts (a role editor right)
        /// </summary>
        Delete = 1 << 9,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can create user accounts (a role editor right)
        /// </summary>
        Create = 1 << 10,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user has the portal rights (a role editor right)
        /// </summary>
        PortalRights = 1 << 11,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can administer advanced training (a role editor right)
        /// </summary>
        AdvancedTrainingAdministration = 1 << 12,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can create a sign-in token for a home patient
        /// </summary>
        TokenServiceCreateTokenSelf = 1 << 13,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can access the admin section at every admin level (super admin)
        /// </summary>
        CanAccessAdminSectionForAllAdminLevels = 1 << 14,
    }

    /// <summary>
    /// Access rights for organization rows
    /// </summary>
    [Flags]
    public enum OrganizationRights
    {
        /// <summary>No access.</summary>
        None = 0,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br/>
        /// The ability to update, or delete application settings.
        /// </summary>
        ManageSettings = 1 << 3,

        /// <summary>The organisation settings and email configuration controllers's name for <see cref="ManageSettings"/>.</summary>
        ManageUsers = ManageSettings,

        /// <summary>The camera network and scanner settings controllers's name for <see cref="ManageSettings"/>.</summary>
        Admin = ManageSettings,

        /// <summary>The custom file controller's name for <see cref="ManageSettings"/>.</summary>
        AccessToICAdministration = ManageSettings,

        /// <summary>The anatomy controller's name for <see cref="ManageSettings"/>.</summary>
        UpdateAnatomy = ManageSettings,

        /// <summary>The patient shortlist criteria controller's name for <see cref="ManageSettings"/>.</summary>
        MaintainShortList = ManageSettings,
        
        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// Ability to manage Assessment Types (create, update, delete, import, export)
        /// </summary>
        ManageAssessmentTypes = 1 << 4,

        /// <summary>The assessment type controller's name for <see cref="ManageAssessmentTypes"/>.</summary>
        ManageLibrary = ManageAssessmentTypes,

        /// <summary>The assessment type export controller's name for <see cref="ManageAssessmentTypes"/>.</summary>
        AdministrativeControlsWrite = ManageAssessmentTypes,

        /// <summary>The assessment action controller's name for <see cref="ManageAssessmentTypes"/>.</summary>
        CanEditAssessmentDefinition = ManageAssessmentTypes,

        /// <summary>The lookup (source list) controller's name for <see cref="ManageAssessmentTypes"/>.</summary>
        ManageLookupTypes = ManageAssessmentTypes,

        /// <summary>The report template controller's name for <see cref="ManageAssessmentTypes"/>.</summary>
        ReportTemplateAccess = ManageAssessmentTypes,

        /// <summary>The email template controller (templates of an assessment type)'s name for <see cref="ManageAssessmentTypes"/>.</summary>
        ManageOrganization = ManageAssessmentTypes,

        /// <summary>The email recipient controller (reading the lists an assessment action emails)'s name for <see cref="ManageAssessmentTypes"/>.</summary>
        SilhouetteOnlineEmailNotifications = ManageAssessmentTypes,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br/>
        /// The ability to view logs such as Audit Log or Patient View Log
        /// </summary>
        ViewLogs = 1 << 7,

        /// <summary>The view log controller's name for <see cref="ViewLogs"/>.</summary>
        ViewDetails = ViewLogs,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can manage clinical data
        /// </summary>
        CanManageClinicalData = 1 << 10,

        /// <summary>The role spreadsheet's name for <see cref="CanManageClinicalData"/>.</summary>
        ManageClinicalData = CanManageClinicalData,

        /// <summary>The assessment controller (moving an assessment, changing its date)'s name for <see cref="CanManageClinicalData"/>.</summary>
        AdministerDatasets = CanManageClinicalData,

        /// <summary>The patient controller (merging patients)'s name for <see cref="CanManageClinicalData"/>.</summary>
        ManagePatientMerge = CanManageClinicalData,

        /// <summary>The image controller (moving an image)'s name for <see cref="CanManageClinicalData"/>.</summary>
        Default_Write = CanManageClinicalData,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br/>
        /// The ability to manage orders in the Silhouette Web Portal.
        /// </summary>
        CanManageOrders = 1 << 11,

        /// <summary>The role spreadsheet's name for <see cref="CanManageOrders"/>.</summary>
        ManageOrders = CanManageOrders,

        /// <summary>The order controller (creating an order)'s name for <see cref="CanManageOrders"/>.</summary>
        ComplexUserAccess = CanManageOrders,

        /// <summary>The order controller (deleting an order)'s name for <see cref="CanManageOrders"/>.</summary>
        DeleteEditOrder = CanManageOrders,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can manage email lists
        /// </summary>
        CanManageEmailLists = 1 << 12,

        /// <summary>The role spreadsheet's name for <see cref="CanManageEmailLists"/>.</summary>
        ManageEmailLists = CanManageEmailLists,

        /// <summary>The email recipient controller's name for <see cref="CanManageEmailLists"/>.</summary>
        SilhouetteOnlineUserWrite = CanManageEmailLists,

        // The column is a smallint, so the rights below take the bits still free under bit 15.

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can read sub-organizations (a role editor right)
        /// </summary>
        OrganizationRead = 1 << 0,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can edit and delete sub-organizations (a role editor right)
        /// </summary>
        OrganizationDelete = 1 << 1,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can edit the organization (a role editor right)
        /// </summary>
        Mpo = 1 << 2,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can read devices (a role editor right)
        /// </summary>
        DeviceRead = 1 << 5,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can link devices (a role editor right)
        /// </summary>
        DeviceLink = 1 << 6,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user has the portal rights (a role editor right)
        /// </summary>
        PortalRights = 1 << 8,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can manage the patient and progress note assessment actions
        /// </summary>
        CanManagePatientNotes = 1 << 9,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can read the email recipient lists for the assessment scheduler
        /// </summary>
        AssessmentLiveScheduler = 1 << 13,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can use the features in beta (fiducial types)
        /// </summary>
        NewFeaturesBeta = 1 << 14,
    }

    /// <summary>
    /// Imaging capabilities.
    /// </summary>
    [Flags]
    public enum ImagingRights
    {
        /// <summary>No capabilities.</summary>
        None = 0,

        /// <summary>Can connect to STAR WiFi directly.</summary>
        StarWifiConnection = 1 << 0,

        /// <summary>The role spreadsheet's name for <see cref="StarWifiConnection"/>.</summary>
        UseSilhouetteStarImaging = StarWifiConnection,

        /// <summary>Can access central 2D imaging.</summary>
        Central2D = 1 << 1,

        /// <summary>The role spreadsheet's name for <see cref="Central2D"/>.</summary>
        UseSilhouetteCentralAndConnect2DImaging = Central2D,

        /// <summary>Can access central 3D imaging.</summary>
        Central3D = 1 << 2,

        /// <summary>The role spreadsheet's name for <see cref="Central3D"/>.</summary>
        UseSilhouetteCentral3DImaging = Central3D,

        /// <summary>Can perform 2D imaging with a camera.</summary>
        SilhouetteMobile2D = 1 << 3,

        /// <summary>The role spreadsheet's name for <see cref="SilhouetteMobile2D"/>.</summary>
        UseSilhouetteMobile2DImaging = SilhouetteMobile2D,

        /// <summary>The mobile 2D controller's name for <see cref="SilhouetteMobile2D"/>.</summary>
        Capture = SilhouetteMobile2D,

        /// <summary>Can perform 3D imaging with a camera.</summary>
        SilhouetteMobile3D = 1 << 4,

        /// <summary>The role spreadsheet's name for <see cref="SilhouetteMobile3D"/>.</summary>
        UseSilhouetteMobile3DImaging = SilhouetteMobile3D,

        /// <summary>The surface model image set controller's name for <see cref="SilhouetteMobile3D"/>.</summary>
        StartNewPatientCapture = SilhouetteMobile3D,
    }

    /// <summary>
    /// Access rights for the web Portal ("Product") itself.
    /// </summary>
    [Flags]
    public enum ProductRights
    {
        /// <summary>No access.</summary>
        None = 0,

        /// <summary>
        /// Security requires that the caller present as Clinical or Web Portal (Home Care - Finance).
        /// The caller can view Dashboards
        /// </summary>
        CanViewDashboards = 1 << 1,

        /// <summary>The role spreadsheet's name for <see cref="CanViewDashboards"/>.</summary>
        DashboardView = CanViewDashboards,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// Security requires that the caller present as Clinical or Web Portal (Home Care - Finance).
        /// The caller can view all Dashboards
        /// </summary>
        CanViewAllDashboards = 1 << 2,

        /// <summary>The role spreadsheet's name for <see cref="CanViewAllDashboards"/>.</summary>
        AllAndFutureUsableUserDashboards = CanViewAllDashboards,

        /// <summary>The role validator's name for <see cref="CanViewAllDashboards"/>.</summary>
        CanViewAllAndFutureDashboards = CanViewAllDashboards,

        /// <summary>The user service's name for <see cref="CanViewAllDashboards"/>.</summary>
        AccessAllVisibleDashboards = CanViewAllDashboards,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can archive (migrate) data from the admin section
        /// </summary>
        CanAccessAdminDataMigration = 1 << 3,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can update checklist definitions (a role editor right)
        /// </summary>
        CheckListDefinitionUpdate = 1 << 4,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can administer protocols (a role editor right)
        /// </summary>
        ProtocolAdmin = 1 << 5,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can administer checklists (a role editor right)
        /// </summary>
        ChecklistAdmin = 1 << 6,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user is a collaboration user (shown by the role editor only when held)
        /// </summary>
        CollaborationUser = 1 << 7,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can use the internal support tools
        /// </summary>
        InternalSupportTools = 1 << 12,

        /// <summary>The role validator's name for <see cref="InternalSupportTools"/>.</summary>
        CanAccessGaltetecSupport = InternalSupportTools,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// User can manage patients
        /// </summary>
        CanManagePatients = 1 << 14,

        /// <summary>The role spreadsheet's name for <see cref="CanManagePatients"/>.</summary>
        ManagePatients = CanManagePatients,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br/>
        /// The ability to view orders in the Silhouette Web Portal.
        /// </summary>
        CanViewOrders = 1 << 16,

        /// <summary>The application config controller's name for <see cref="CanViewOrders"/>.</summary>
        App_Silhouette_Orders = CanViewOrders,
    }

    /// <summary>
    /// Access rights for wound rows
    /// </summary>
    [Flags]
    public enum WoundRights
    {
        /// <summary>No access.</summary>
        None = 0,

        /// <summary>Create a new wound.</summary>
        Create = 1 << 0,

        /// <summary>The wound controller's name for <see cref="Create"/>.</summary>
        Insert = Create,

        /// <summary>The role spreadsheet's name for <see cref="Create"/>.</summary>
        CreateWound = Create,

        /// <summary>Edit a wound.</summary>
        Edit = 1 << 1,

        /// <summary>The wound controller's name for <see cref="Edit"/>.</summary>
        Update = Edit,

        /// <summary>The role spreadsheet's name for <see cref="Edit"/>.</summary>
        EditWound = Edit,

        /// <summary>Remove a wound.</summary>
        Delete = 1 << 2,

        /// <summary>The role spreadsheet's name for <see cref="Delete"/>.</summary>
        DeleteWound = Delete,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES
        /// User can set the baseline assessment for a wound.
        /// </summary>
        CanSetBaseline = 1 << 3,

        /// <summary>The role spreadsheet's name for <see cref="CanSetBaseline"/>.</summary>
        SetBaseline = CanSetBaseline,

        /// <summary>The wound controller (changing a baseline date)'s name for <see cref="CanSetBaseline"/>.</summary>
        UpdateOther = CanSetBaseline,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// User can read wounds
        /// </summary>
        Read = 1 << 4,

        /// <summary>The role validator (the one wound right a home role may hold)'s name for <see cref="Read"/>.</summary>
        View = Read,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// User can archive wounds
        /// </summary>
        Archive = 1 << 5,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// User can add notes to wounds
        /// </summary>
        AddNote = 1 << 6,
    };
}
