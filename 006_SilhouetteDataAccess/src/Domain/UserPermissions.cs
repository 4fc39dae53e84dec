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

        /// <summary>
        /// Addition to MASK VALUES<br />
        /// Ability to unlink an assessment from an order.
        /// </summary>
        CanUnlinkAssessment = 1 << 4,

        /// <summary>
        /// Addition to MASK VALUES<br />
        /// Ability to mark an order as completed.
        /// </summary>
        CanCompleteOrder = 1 << 5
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

        /// <summary>Edit a patient.</summary>
        Edit = 1 << 3,

        /// <summary>Remove a patient.</summary>
        Delete = 1 << 4,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br/>
        /// The ability to create a Progress Note.
        /// </summary>
        CanCreateProgressNote = 1 << 5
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

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can view all clinical user accounts, including staff users with roles which do not allow login
        /// to Clinical i.e. Home, HomeEx roles
        /// </summary>
        CanViewAllClinicalUsers = 1 << 2,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can create, update or delete clinical users
        /// </summary>
        CanManageClinicalUsers = 1 << 3,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can create, update or delete users who have Home roles
        /// </summary>
        CanManageHomeUsers = 1 << 4,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can create, update or delete access groups
        /// </summary>
        CanManageAccessGroups = 1 << 5,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can create, update or delete roles
        /// </summary>
        CanManageRoles = 1 << 6,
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
        
        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// Ability to manage Assessment Types (create, update, delete, import, export)
        /// </summary>
        ManageAssessmentTypes = 1 << 4,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br/>
        /// The ability to view logs such as Audit Log or Patient View Log
        /// </summary>
        ViewLogs = 1 << 7,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can manage clinical data
        /// </summary>
        CanManageClinicalData = 1 << 10,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br/>
        /// The ability to manage orders in the Silhouette Web Portal.
        /// </summary>
        CanManageOrders = 1 << 11,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can manage email lists
        /// </summary>
        CanManageEmailLists = 1 << 12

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

        /// <summary>Can access central 2D imaging.</summary>
        Central2D = 1 << 1,

        /// <summary>Can access central 3D imaging.</summary>
        Central3D = 1 << 2,

        /// <summary>Can perform 2D imaging with a camera.</summary>
        SilhouetteMobile2D = 1 << 3,

        /// <summary>Can perform 3D imaging with a camera.</summary>
        SilhouetteMobile3D = 1 << 4,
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

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// Security requires that the caller present as Clinical or Web Portal (Home Care - Finance).
        /// The caller can view all Dashboards
        /// </summary>
        CanViewAllDashboards = 1 << 2,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// The user can use the internal support tools
        /// </summary>
        InternalSupportTools = 1 << 12,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br />
        /// User can manage patients
        /// </summary>
        CanManagePatients = 1 << 14,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES<br/>
        /// The ability to view orders in the Silhouette Web Portal.
        /// </summary>
        CanViewOrders = 1 << 16,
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

        /// <summary>Edit a wound.</summary>
        Edit = 1 << 1,

        /// <summary>Remove a wound.</summary>
        Delete = 1 << 2,

        /// <summary>
        /// Addition to PREVIOUS MASK VALUES
        /// User can set the baseline assessment for a wound.
        /// </summary>
        CanSetBaseline = 1 << 3,
    };
}
