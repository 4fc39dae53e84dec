/*
 * Flattens one clinical user role's permissions into a single CsvHelper record. SetProperties
 * reads each right out of the flag enums on an IUserPermissions with HasFlag and copies it into a
 * bool property, which the Yes/No attributes turn into "Yes" or "No" cells. The name lists for
 * assessment types, assignable roles and dashboards are each joined into one pipe-separated cell.
 * The Visible Users column has no storage of its own: it is computed on read from two bool
 * properties, so both must be set before the record is written. The Name attributes, not the
 * property names, give the header texts.
 */
using CsvHelper.Configuration.Attributes;
using System.Collections.Generic;

using static Silhouette.DataAccess.Domain.ImagingRights;
using static Silhouette.DataAccess.Domain.AssessmentRights;
using static Silhouette.DataAccess.Domain.OrderRights;
using static Silhouette.DataAccess.Domain.OrganizationRights;
using static Silhouette.DataAccess.Domain.PatientRights;
using static Silhouette.DataAccess.Domain.UnitRights;
using static Silhouette.DataAccess.Domain.UserRights;
using static Silhouette.DataAccess.Domain.WoundRights;
using static Silhouette.DataAccess.Domain.ProductRights;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin
{
    /// <summary>
    /// Productivity rights come first and Administration rights follow, as the block comments mark,
    /// and each public property with a Name attribute becomes one column.
    /// </summary>
    public class ClinicalUserRolePermissionsColumnsCsv
    {
        /*
         * Productivity
         */
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Create Patient")]
        public bool CanCreatePatient { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Edit Patient")]
        public bool CanEditPatient { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Delete Patient")]
        public bool CanDeletePatient { get; set; }

        /// <summary>
        /// Filled from ImagingRights, like the four capture columns below it, whereas the patient
        /// columns above come from PatientRights.
        /// </summary>
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Connect SilhouetteStar using WiFi")]
        public bool CanConnectSilhouetteStarUsingWiFi { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Capture SilhouetteCentral / SilhouetteConnect 2D Images")]
        public bool CanCaptureSilhouetteCentralAndConnect2DImages { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Capture SilhouetteCentral 3D Images")]
        public bool CanCaptureSilhouetteCentral3DImages { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Capture SilhouetteMobile 2D Images")]
        public bool CanCaptureSilhouetteMobile2DImages { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Capture SilhouetteMobile 3D Images")]
        public bool CanCaptureSilhouetteMobile3DImages { get; set; }

        /// <summary>
        /// Not a Yes/No column: it holds every assessment type name the role may create, joined
        /// with "|", so names A and B give "A|B" and an empty list gives an empty cell.
        /// </summary>
        [Name("Can Create Assessment")]
        public string CanCreateAssessmentTypes { get; set; }
        
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Edit Assessment")]
        public bool CanEditAssessment { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Delete Assessment")]
        public bool CanDeleteAssessment { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Sign Assessment")]
        public bool CanSignAssessment { get; set; }

        /// <summary>
        /// Filled from PatientRights in SetProperties, not from AssessmentRights like the columns
        /// around it.
        /// </summary>
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Create Progress Note")]
        public bool CanCreateProgressNote { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Create Report")]
        public bool CanCreateReport { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Export Data")]
        public bool CanExportData { get; set; }
        
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Trace Image")]
        public bool CanTraceImage { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Create Wound")]
        public bool CanCreateWound { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Edit Wound")]
        public bool CanEditWound { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Delete Wound")]
        public bool CanDeleteWound { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Set Baseline")]
        public bool CanSetBaseline { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Link Assessment to Order")]
        public bool CanLinkAssessmentToOrder { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Unlink Assessment from Order")]
        public bool CanUnlinkAssessmentFromOrder { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Complete Order")]
        public bool CanCompleteOrder { get; set; }

        /*
        * Administration
        */
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Manage Patients")]
        public bool CanManagePatients { get; set; }
        
        /// <summary>
        /// The Administration columns mix several enums: this column and the settings, logs,
        /// clinical data, orders and email list columns come from OrganizationRights, units come
        /// from UnitRights, and patients and dashboards come from ProductRights.
        /// </summary>
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Manage Assessment Types")]
        public bool CanManageAssessmentTypes { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Manage Settings")]
        public bool CanManageSettings { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can View Logs")]
        public bool CanViewLogs { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Manage Units")]
        public bool CanManageUnits { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Manage Clinical Data")]
        public bool CanManageClinicalData { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Manage Orders")]
        public bool CanManageOrders { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Manage Email Lists")]
        public bool CanManageEmailLists { get; set; }

        /// <summary>
        /// Although it sits among the organization columns, this flag is read from UserRights, like
        /// the roles, home users and clinical users columns below.
        /// </summary>
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Manage Clinical Data Access")]
        public bool CanManageClinicalDataAccess { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Manage Roles")]
        public bool CanManageRoles { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Manage Home Users")]
        public bool CanManageHomeUsers { get; set; }
        
        /// <summary>
        /// Besides its own column, this value feeds the Visible Users cell: when it is false and
        /// AllClinicalUsersVisible is also false, that cell is left empty.
        /// </summary>
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Manage Clinical Users")]
        public bool CanManageClinicalUsers { get; set; }

        /// <summary>
        /// Ignored by CsvHelper, so it never becomes a column of its own; it shows only through
        /// VisibleClinicalUsers and stays false until SetProperties or that property's setter
        /// changes it.
        /// </summary>
        [Ignore]
        public bool AllClinicalUsersVisible { get; set; } = false;

        /// <summary>
        /// Three-way computed cell: with AllClinicalUsersVisible true it reads "All" whatever
        /// CanManageClinicalUsers holds; otherwise it reads "My Access Group" when
        /// CanManageClinicalUsers is true and an empty string when it is false.
        /// </summary>
        [Name("Visible Users")]
        public string VisibleClinicalUsers
        {
            get
            {
                if (AllClinicalUsersVisible == false)
                {
                    return CanManageClinicalUsers == false ? string.Empty : "My Access Group";
                }

                return "All";

            }

            set
            {
                // Only the exact, case-sensitive text "All" sets the flag; "My Access Group", an
                // empty cell, null or any other text clears it, and CanManageClinicalUsers is left
                // untouched, so this cell alone cannot restore the management right.
                AllClinicalUsersVisible = value == "All";
            }
        }

        /// <summary>
        /// Read from its own UserRights flag, independently of the AssignableRoles list, so a
        /// record can say Yes here and still list names there, or the reverse.
        /// </summary>
        [Name("Can Assign All And Future Roles")]
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        public bool AssignAllAndFutureRoles { get; set; }

        /// <summary>
        /// Holds the role names from SetProperties' assignableRoleNames joined with "|"; an empty
        /// sequence gives an empty cell.
        /// </summary>
        [Name("Assignable Roles")]
        public string AssignableRoles { get; set; }

        [Name("Can View Dashboards")]
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        public bool CanViewDashboards { get; set; }

        /// <summary>
        /// Pairs with the next column the same way the roles columns do: a ProductRights flag here,
        /// and an independent pipe-joined name list there.
        /// </summary>
        [Name("Can Use All and Future Dashboards")]
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        public bool AllAndFutureUsableDashboards { get; set; }

        [Name("Can Use Dashboards")]
        public string UsableDashboards { get; set; }
        
        /// <summary>
        /// Overwrites every column from the given permissions and lists. Each bool is true only
        /// when all bits of the named enum value are set in the matching rights value, which is
        /// what HasFlag checks. A null permissions object fails on its first property access, and a
        /// null name sequence makes string.Join throw ArgumentNullException. Assignment order has
        /// no effect on the cells, since each property is set on its own.
        /// </summary>
        public void SetProperties(IUserPermissions permissions,
            IEnumerable<string> assessmentNames,
            IEnumerable<string> assignableRoleNames,
            IEnumerable<string> usableDashboards)
        {
            /*
             * Productivity
             */
            CanCreatePatient = permissions.PatientRights.HasFlag(CreatePatient);
            CanEditPatient = permissions.PatientRights.HasFlag(EditPatient);
            CanDeletePatient = permissions.PatientRights.HasFlag(DeletePatient);
            CanCreateProgressNote = permissions.PatientRights.HasFlag(CreateProgressNote);
            CanConnectSilhouetteStarUsingWiFi = permissions.ImagingRights.HasFlag(UseSilhouetteStarImaging);
            CanCaptureSilhouetteCentralAndConnect2DImages = permissions.ImagingRights.HasFlag(UseSilhouetteCentralAndConnect2DImaging);
            CanCaptureSilhouetteCentral3DImages = permissions.ImagingRights.HasFlag(UseSilhouetteCentral3DImaging);
            CanCaptureSilhouetteMobile2DImages = permissions.ImagingRights.HasFlag(UseSilhouetteMobile2DImaging);
            CanCaptureSilhouetteMobile3DImages = permissions.ImagingRights.HasFlag(UseSilhouetteMobile3DImaging);
            CanEditAssessment = permissions.AssessmentRights.HasFlag(EditAssessment);
            CanDeleteAssessment = permissions.AssessmentRights.HasFlag(DeleteAssessment);
            CanSignAssessment = permissions.AssessmentRights.HasFlag(SignAssessment);
            CanCreateReport = permissions.AssessmentRights.HasFlag(CreateReport);
            CanExportData = permissions.AssessmentRights.HasFlag(ExportData);
            CanTraceImage = permissions.AssessmentRights.HasFlag(TraceImage);
            CanCreateWound = permissions.WoundRights.HasFlag(CreateWound);
            CanEditWound = permissions.WoundRights.HasFlag(EditWound);
            CanDeleteWound = permissions.WoundRights.HasFlag(DeleteWound);
            CanSetBaseline = permissions.WoundRights.HasFlag(SetBaseline);
            CanLinkAssessmentToOrder = permissions.OrderRights.HasFlag(LinkAssessmentToOrder);
            CanUnlinkAssessmentFromOrder = permissions.OrderRights.HasFlag(UnlinkAssessmentFromOrder);
            CanCompleteOrder = permissions.OrderRights.HasFlag(CompleteOrder);

            /*
             * Administration
             */
            CanManagePatients = permissions.ProductRights.HasFlag(ManagePatients);
            CanManageAssessmentTypes = permissions.OrganizationRights.HasFlag(ManageAssessmentTypes);
            CanManageSettings = permissions.OrganizationRights.HasFlag(ManageSettings);
            CanViewLogs = permissions.OrganizationRights.HasFlag(ViewLogs);
            CanManageUnits = permissions.UnitRights.HasFlag(ManageUnits);
            CanManageClinicalData = permissions.OrganizationRights.HasFlag(ManageClinicalData);
            CanManageOrders = permissions.OrganizationRights.HasFlag(ManageOrders);
            CanManageEmailLists = permissions.OrganizationRights.HasFlag(ManageEmailLists);
            CanManageClinicalDataAccess = permissions.UserRights.HasFlag(ManageClinicalDataAccess);
            CanManageRoles = permissions.UserRights.HasFlag(ManageRoles);
            CanManageHomeUsers = permissions.UserRights.HasFlag(ManageHomeUsers);
            // Names are joined as given, with no sorting and no removal of duplicates, so
            // ["B","A","A"] becomes "B|A|A".
            CanCreateAssessmentTypes = string.Join("|", assessmentNames);
            CanManageClinicalUsers = permissions.UserRights.HasFlag(ManageClinicalUsers);
            // Together with CanManageClinicalUsers on the line above, this decides the Visible
            // Users cell, which is computed when the record is read rather than stored here.
            AllClinicalUsersVisible = permissions.UserRights.HasFlag(CanSeeAllClinicalUsers);
            AssignAllAndFutureRoles = permissions.UserRights.HasFlag(AssignAllAndFutureUserRoles);
            AssignableRoles = string.Join("|", assignableRoleNames);
            // Both dashboard flags come from ProductRights, alongside ManagePatients.
            CanViewDashboards = permissions.ProductRights.HasFlag(DashboardView);
            AllAndFutureUsableDashboards = permissions.ProductRights.HasFlag(AllAndFutureUsableUserDashboards);
            UsableDashboards = string.Join("|", usableDashboards);
        }
    }
}
