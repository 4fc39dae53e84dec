using System;

namespace Silhouette.DataAccess
{
  /// <summary>
  /// Refers to data and setup records related to the default Patient Details Assessment Template
  /// </summary>
  public static class PatientDetailsIds
  {
    // WATCH OUT: The records below are one the setup data and will need to be replicated to any new system an update is applied to
    // Do not change the following ids unless the match the ids found in the latest version of the setup file
    public static readonly Guid DetailsAssessmentTypeId = new Guid("0B482D93-8013-4D78-A521-CBC2D8E8DED7");

    /// <summary>
    /// Patient details are used by every application (the 3.3 upgrade sets them to 15).
    /// </summary>
    public const Domain.AssessmentType.ApplicationRights PatientDetailsAssessmentTypeApplicationRights = Domain.AssessmentType.ApplicationRights.All;

    /// <summary>
    /// Attribute set keys for the details, address and contact groups of the default patient
    /// details template.
    /// </summary>
    public static readonly Guid DetailsAttributeSetKey = new Guid("32DFA864-1171-4BCD-95B3-B194102EA4C3");

    public static readonly Guid AddressAttributeSetKey = new Guid("CAB5DE81-ED58-4646-8E70-45314A3E561F");
    public static readonly Guid ContactAttributeSetKey = new Guid("7C266765-E651-4ABE-A4CA-817B4E71969A");
  }
}
