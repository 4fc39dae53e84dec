using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Silhouette.Common.Expression;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess
{
  /// <summary>
  /// Checks formula variable names and expressions before they are stored, so that a name never
  /// clashes with a parser function or literal.
  /// </summary>
  public static class ExpressionUtility
  {
    // WATCH OUT: when making changes to the command parser,
    // be sure to verify that these words are changed by UI expression editor!
    private static readonly HashSet<string> ReservedWords = new HashSet<string>(
      new[]
      {
        "IsNull", "ListContains", "ListLength", "HasValue", "HasNoValue", "ParseInt", "IsAnatomicalSite",
        "IsHandedness", "GetSummaryArea", "GetSummaryPerimeter", "GetSummaryVolume", "GetSummaryMaxDepth",
        "GetSummaryMeanDepth", "GetSummaryIslandArea", "GetSummaryRuler", "GetSummaryWidth", "GetSummaryLength",
        "Length", "Contains", "ParseDecimal", "Now", "AddDays", "Date", "null", "undefined", "true", "false"
      },
      StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Verifies that the given name is a valid parameter name.
    /// </summary>
    /// <param name="identifier">The parameter name.</param>
    /// <returns>True if the parameter name is valid, false otherwise.</returns>
    public static bool IsValidVariableName(string identifier)
    {
      // Must start with a letter and then hold only letters, digits and underscores. IgnoreCase
      // makes "a1" as valid as "A1". A null identifier makes Regex.IsMatch throw instead of
      // returning false.
      var isValidIdentifier = Regex.IsMatch(identifier, "^[A-Z][A-Z0-9_]*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
      // The reserved set ignores case, so "isnull" or "TRUE" are rejected just like "IsNull" or
      // "true".
      return isValidIdentifier && !ReservedWords.Contains(identifier);
    }

    /// <summary>
    /// Uses the stored attribute types to decide whether each referenced variable exists.
    /// </summary>
    public static bool ParserVerifyExpression(string expression, out string errorMessage)
    {
      return ParserVerifyExpression(
        expression,
       (variable) => AttributeType.VariableNameExists(variable), out errorMessage);
    }

    /// <summary>
    /// Any parse failure is caught and its message returned, so callers get false plus text and
    /// never an exception.
    /// </summary>
    public static bool ParserVerifyExpression(string expression, Func<string, bool> variableExists,
      out string errorMessage)
    {
      errorMessage = String.Empty;

      try
      {
        // Stops at the first unknown variable, so errorMessage only ever names one of them.
        var variables = Expression.FindVariableReferences(expression);
        foreach (var variable in variables)
        {
          if (!variableExists(variable))
          {
            errorMessage = String.Format("'{0}' is not a valid variable name.", variable);
            return false;
          }
        }

        return true;
      }
      catch(Exception ex)
      {
        errorMessage = ex.Message;
        return false;
      }
    }
  }
}
