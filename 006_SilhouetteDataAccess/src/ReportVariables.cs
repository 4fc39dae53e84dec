/*
 * Lower-case variable names available to report expressions, grouped as order, assessment, wound
 * and system names, each group with a method that builds a new list of its names.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.DataAccess
{
  public static class ReportVariables
  {
    #region Order Variables
    public const String OrderScheduledDate = "scheduleddate";
    public const String OrderStatus = "status";
    public const String OrderId = "orderid";
    public const String OrderDescription = "description";
    public const String OrderMaxAssessments = "maxassessments";

    /// <summary>
    /// Each call returns a fresh list, so no caller shares or changes another's copy.
    /// </summary>
    public static IReadOnlyList<string> GetOrderVariableNames()
    {
      return new List<string>{OrderScheduledDate, OrderStatus, OrderId, OrderDescription, OrderMaxAssessments};
    }

    #endregion

    #region Assessment Variables

    public const String AssessmentDate = "date";

    public static IReadOnlyList<string> GetAssessmentVariableNames()
    {
      return new List<string>{AssessmentDate};
    }

    #endregion

    #region Wound Variables

    public const String WoundLabel = "label";
    public const String WoundAnatomicalSite = "anatomicalsite";

    public static IReadOnlyList<string> GetWoundVariableNames()
    {
      return new List<string> { WoundLabel, WoundAnatomicalSite };
    }

    #endregion

    #region System Variables

    /// <summary>
    /// Same text as AssessmentDate, so assessment and system dates share the name "date".
    /// </summary>
    public const String SystemDate = "date";

    public static IReadOnlyList<string> GetSystemVariableNames()
    {
      // Returns a list holding the single name "date".
      return new List<string> { AssessmentDate };
    }

    #endregion
  }
}
