using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NCalc;
using NCalc.Domain;
using ValueType = NCalc.Domain.ValueType;

namespace Silhouette.Common.Expression
{
    /// <summary>
    /// Evaluates NCalc formulas against a case-insensitive set of named values and adds list, text,
    /// date, anatomy and summary-measurement functions. Also lists, checks and renames the
    /// variables a formula uses.
    /// </summary>
    public class Expression
    {
        /// <summary>
        /// Keys the anatomy functions read straight from the caller's variables dictionary. That
        /// lookup is exact, so callers must supply these keys in this lower-case form.
        /// </summary>
        public const string AnatomyGroupVariable = "_anatomy_group";
        public const string AnatomyGrossDivisionVariable = "_anatomy_grossdivision";
        public const string AnatomyHandednessVariable = "_anatomy_handedness";
        public const string AnatomyRegionVariable = "_anatomy_region";
        /// <summary>
        /// Summary keys are built as prefix + figure reference. For example, GetSummaryArea('f1')
        /// reads "_summary_area_f1" from the caller's dictionary.
        /// </summary>
        public const string SummaryMeasurementAreaPrefix = "_summary_area_";
        public const string SummaryMeasurementPerimeterPrefix = "_summary_perimeter_";
        public const string SummaryMeasurementVolumePrefix = "_summary_volume_";
        public const string SummaryMeasurementMaxDepthPrefix = "_summary_maxdepth_";
        public const string SummaryMeasurementMeanDepthPrefix = "_summary_meandepth_";
        public const string SummaryMeasurementIslandAreaPrefix = "_summary_islandarea_";
        public const string SummaryMeasurementRulerPrefix = "_summary_ruler_";
        public const string SummaryMeasurementWidthPrefix = "_summary_width_";
        public const string SummaryMeasurementLengthPrefix = "_summary_length_";

        /// <summary>Compiles the specified expression.</summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        private static LogicalExpression Compile(string expression)
        {
            // BEGIN Workaround for NCalc constraint: convert all double quote string literals to single quote string literals (and fix escaped double quotes as necessary)
            expression = Regex.Replace(
                expression,
                @"(?<literal>(""([^""\\]|\\.)*"")|('([^'\\]|\\.)*'))",
                match =>
                {
                    // The pattern matches single-quoted literals as well, so a single-quoted
                    // literal is matched whole and returned unchanged. Quote characters inside it
                    // are never rewritten.
                    string literal = match.Groups["literal"].Value;
                    if (literal[0] == '"')
                    {
                        // Strips the outer double quotes. For example, "it's \"x\"" becomes it's
                        // \"x\" here, and the steps below turn it into 'it\'s "x"'.
                        literal = literal.Substring(1, literal.Length - 2);
                        // A bare single quote must be escaped before the literal is rewrapped in
                        // single quotes, or it would end the literal early.
                        literal = literal.Replace("'", @"\'");
                        literal = literal.Replace("\\\"", "\""); // Convert "\"" (escaped double-quote within double-quote string) to "'" (single-quote within single-quote string)
                        literal = "'" + literal + "'";
                    }

                    return literal;
                },
                RegexOptions.Singleline);

            // END Workaround; now compile the cleanly-formatted expression
            return NCalc.Expression.Compile(expression, true);
        }

        /// <summary>
        /// Evaluates the specified expression with the specified document variables available to the expression
        /// </summary>
        /// <typeparam name="TResultType">The type that the expression should evaluate as, typically a double,
        /// int, string, datetime, or bool.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <param name="variables">The document variables.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        /// <exception cref="System.FormatException"></exception>
        /// <exception cref="EvaluationException"></exception>
        /// <exception cref="ArgumentException">Thrown if an element in the variables collection is of an unsupported datatype</exception>
        public static TResultType Evaluate<TResultType>(string expression, Dictionary<string, object> variables)
        {
            return Evaluate<TResultType>(expression, variables, false);
        }

        /// <summary>
        /// Evaluates the specified expression with the specified document variables available to the expression
        /// </summary>
        /// <typeparam name="TResultType">The type that the expression should evaluate as, typically a double,
        /// int, string, datetime, or bool.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <param name="variables">The document variables.</param>
        /// <param name="ignoreVariablesOfIncompatibleTypes">if set to <c>false</c> an exception will be thrown if an element in the variables collection is of an unsupported datatype; otherwise, the element will be skipped.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        /// <exception cref="System.FormatException"></exception>
        /// <exception cref="EvaluationException"></exception>
        /// <exception cref="ArgumentException">Thrown if an element in the variables collection is of an unsupported datatype and ignoreVariablesOfIncompatibleTypes is not set</exception>
        public static TResultType Evaluate<TResultType>(string expression, Dictionary<string, object> variables, bool ignoreVariablesOfIncompatibleTypes)
        {
            // Compiles before touching the variables, so a syntax error is thrown even when the
            // variables are also invalid.
            LogicalExpression q = Compile(expression);

            // Keys are stored lower-case so lookups from the formula ignore case. Two input keys
            // that differ only by case make Add throw ArgumentException.
            Dictionary<string, object> variableValue = new Dictionary<string, object>();
            HashSet<string> variableHasValue = new HashSet<string>();
            if (variables != null)
            {
                foreach (KeyValuePair<string, object> value in variables)
                {
                    // Only these value types are passed to NCalc. Null is allowed and is recorded
                    // as present but without a value.
                    bool isValid = value.Value is double
                                   || value.Value is int
                                   || value.Value is decimal
                                   || value.Value is string
                                   || value.Value is bool
                                   || value.Value is DateTime
                                   || value.Value == null;
                    if (!isValid)
                    {
                        if (ignoreVariablesOfIncompatibleTypes == false)
                        {
                            throw new ArgumentException("A variable of an unsupported datatype was added to the parser variable context");
                        }

                        continue;
                    }

                    string varName = value.Key.ToLower();
                    bool hasValue = false;
                    if (value.Value != null)
                    {
                        if (value.Value is string)
                        {
                            // An empty string counts as no value, which matters for IsNull and for
                            // the case where a variable exists but is blank.
                            hasValue = (string)value.Value != string.Empty;
                        }
                        else
                        {
                            hasValue = true;
                        }
                    }

                    if (hasValue)
                    {
                        variableHasValue.Add(varName);
                    }

                    variableValue.Add(varName, value.Value);
                }
            }

            EvaluationVisitor visitor = new EvaluationVisitor(EvaluateOptions.IgnoreCase);
            // Parameters stays empty on purpose. Every variable is resolved through the
            // EvaluateParameter handler below, which gives case-insensitive lookup.
            visitor.Parameters = new Dictionary<string, object>();

            visitor.EvaluateParameter += (string name, ParameterArgs args) =>
            {
                name = name.ToLower();
                // An unknown name leaves HasResult false, so NCalc raises its own error for the
                // missing parameter.
                if (variableValue.ContainsKey(name))
                {
                    args.Result = variableValue[name];
                    args.HasResult = true;
                }
            };

            visitor.EvaluateFunction += (string name, FunctionArgs args) =>
            {
                // Function names arrive in lower case here. These case labels only match because
                // the visitor was built with IgnoreCase.
                switch (name)
                {
                    case "contains": // Contains(<value>, <subvalue>)
                        if (args.Parameters.Length == 2)
                        {
                            // Contains and Length evaluate their arguments as expressions, so a
                            // non-string value throws InvalidCastException. Contains also throws
                            // on null.
                            string val = (string)args.Parameters[0].Evaluate();
                            string subval = (string)args.Parameters[1].Evaluate();
                            args.Result = val.Contains(subval);
                            args.HasResult = true;
                        }

                        break;
                    case "length": // Length(<value>)
                        if (args.Parameters.Length == 1)
                        {
                            string val = (string)args.Parameters[0].Evaluate();
                            args.Result = (val ?? string.Empty).Length;
                            args.HasResult = true;
                        }

                        break;
                    case "listcontains": // ListContains(<value>, <listItem>)
                        if (args.Parameters.Length == 2)
                        {
                            // The first argument names a variable rather than giving a value. Its
                            // stored string is split on ';' and each item is compared exactly,
                            // with case kept.
                            string list = GetVariableValue<string>(args.Parameters[0], variableValue);
                            if (list != null)
                            {
                                string[] listItems = list.Split(';');
                                string subval = (string)args.Parameters[1].Evaluate();
                                args.Result = listItems.Contains(subval);
                            }
                            else
                            {
                                args.Result = false;
                            }

                            args.HasResult = true;
                        }

                        break;
                    case "listlength": // ListLength(<value>)
                        if (args.Parameters.Length == 1)
                        {
                            string list = GetVariableValue<string>(args.Parameters[0], variableValue);
                            // Blank items are skipped. For example, "a;;b; " has a ListLength of
                            // 2.
                            args.Result = string.IsNullOrWhiteSpace(list) ? 0 : list.Split(';').Count(a => !string.IsNullOrWhiteSpace(a));
                            args.HasResult = true;
                        }

                        break;
                    case "hasvalue": // HasValue(<value>)
                        EvaluateHasValue(args, variableValue);
                        break;
                    case "hasnovalue": // HasNoValue(<value>)
                        // Reuses the HasValue logic and negates the result. When the argument
                        // count is wrong, HasResult stays false and NCalc handles the unknown
                        // call.
                        EvaluateHasValue(args, variableValue);
                        if (args.HasResult)
                        {
                            args.Result = !(bool)args.Result;
                        }

                        break;
                    case "parseint": // ParseInt(<value>)
                        if (args.Parameters.Length == 1)
                        {
                            try
                            {
                                // int.MinValue is the marker for "not parseable". A variable that
                                // holds an int throws in the string read, which falls through to
                                // the int read below.
                                string value = GetVariableValue<string>(args.Parameters[0], variableValue);
                                args.Result = int.TryParse(value, out int res) ? res : int.MinValue;
                            }
                            catch (InvalidOperationException)
                            {
                                try
                                {
                                    args.Result = GetVariableValue<int>(args.Parameters[0], variableValue);
                                }
                                catch (InvalidOperationException)
                                {
                                    args.Result = int.MinValue;
                                }
                            }

                            args.HasResult = true;
                        }

                        break;
                    case "parsedecimal": // ParseDecimal(<value>)
                        if (args.Parameters.Length == 1)
                        {
                            string value = (string)args.Parameters[0].Evaluate();
                            // Uses the current culture and throws on null or bad text. Despite the
                            // function's name, the result is a double.
                            args.Result = double.Parse(value);
                            args.HasResult = true;
                        }

                        break;
                    case "now":
                        args.Result = DateTime.Now;
                        args.HasResult = true;
                        break;
                    case "adddays":
                        if (args.Parameters.Length == 2)
                        {
                            DateTime currentDate = (DateTime)args.Parameters[0].Evaluate();
                            // A direct cast, so a non-int argument such as 1.5 throws
                            // InvalidCastException.
                            int addition = (int)args.Parameters[1].Evaluate();
                            args.Result = currentDate.AddDays(addition);
                            args.HasResult = true;
                        }

                        break;
                    case "date": // Date(<expression>)
                        if (args.Parameters.Length == 1)
                        {
                            DateTime dt = (DateTime)args.Parameters[0].Evaluate();
                            args.Result = dt.Date;
                            args.HasResult = true;
                        }

                        break;
                    case "isnull":
                        if (args.Parameters.Length == 2)
                        {
                            // IsNull only returns the stored value when it is non-null and
                            // non-empty. A null or "" variable yields the fallback argument.
                            string readName = GetVariableName(args.Parameters[0]);
                            object valueIfNull = args.Parameters[1].Evaluate();
                            args.HasResult = variableHasValue.Contains(readName);
                            args.Result = args.HasResult ? variableValue[readName] : valueIfNull;
                        }

                        break;
                    case "isanatomicalsite": // IsAnatomicalSite(<group>, [gross_division, [region]])
                        // The anatomy and summary functions read the caller's original dictionary,
                        // which is keyed with its original case, not the lower-cased copy.
                        EvaluateIsAnatomicalSite(args, variables);
                        break;
                    case "ishandedness": // IsHandedness(<handedness>)
                        EvaluateIsHandedness(args, variables);
                        break;
                    case "getsummaryarea": // GetSummaryArea(<figureref>)
                        EvaluateSummaryMeasurement(args, variables, SummaryMeasurementAreaPrefix);
                        break;
                    case "getsummaryperimeter": // GetSummaryPerimeter(<figureref>)
                        EvaluateSummaryMeasurement(args, variables, SummaryMeasurementPerimeterPrefix);
                        break;
                    case "getsummaryvolume": // GetSummaryVolume(<figureref>)
                        EvaluateSummaryMeasurement(args, variables, SummaryMeasurementVolumePrefix);
                        break;
                    case "getsummarymaxdepth": // GetSummaryMaxDepth(<figureref>)
                        EvaluateSummaryMeasurement(args, variables, SummaryMeasurementMaxDepthPrefix);
                        break;
                    case "getsummarymeandepth": // GetSummaryMeanDepth(<figureref>)
                        EvaluateSummaryMeasurement(args, variables, SummaryMeasurementMeanDepthPrefix);
                        break;
                    case "getsummaryislandarea": // GetSummaryIslandArea(<figureref>)
                        EvaluateSummaryMeasurement(args, variables, SummaryMeasurementIslandAreaPrefix);
                        break;
                    case "getsummaryruler": // GetSummaryRuler(<figureref>)
                        EvaluateSummaryMeasurement(args, variables, SummaryMeasurementRulerPrefix);
                        break;
                    case "getsummarywidth": // GetSummaryWidth(<figureref>)
                        EvaluateSummaryMeasurement(args, variables, SummaryMeasurementWidthPrefix);
                        break;
                    case "getsummarylength": // GetSummaryLength(<figureref>)
                        EvaluateSummaryMeasurement(args, variables, SummaryMeasurementLengthPrefix);
                        break;
                }
            };

            q.Accept(visitor);
            // A direct unboxing cast, so the result's runtime type must match TResultType exactly.
            // For example, an int result read as double throws.
            return (TResultType)visitor.Result;
        }

        /// <summary>Evaluates the Get*Measurement summary functions.</summary>
        /// <param name="args">The arguments.</param>
        /// <param name="variables">The variables.</param>
        /// <param name="prefix">The prefix.</param>
        private static void EvaluateSummaryMeasurement(FunctionArgs args, Dictionary<string, object> variables, string prefix)
        {
            if (args.Parameters.Length != 1)
            {
                return;
            }

            // A non-string figure reference leaves HasResult false, so NCalc treats the call as
            // unresolved.
            if (!(args.Parameters[0].Evaluate() is string varName))
            {
                return;
            }

            varName = prefix + varName;

            // A missing key yields null instead of an error, so formulas can test figures that are
            // absent.
            args.Result = variables.TryGetValue(varName, out object val) ? val : null;
            args.HasResult = true;
        }

        /// <summary>Evaluates the HasValue(*) summary functions.</summary>
        /// <param name="args">The arguments.</param>
        /// <param name="variables">The variables.</param>
        private static void EvaluateHasValue(FunctionArgs args, Dictionary<string, object> variables)
        {
            if (args.Parameters.Length != 1)
            {
                return;
            }

            // The argument may name a variable or be a literal value. A string that does not match
            // any variable name is returned as is, and counts as having a value unless it is
            // empty.
            object value = GetVariableOrValue(args.Parameters[0], variables);
            if (value is string str)
            {
                args.Result = (str != string.Empty);
            }
            else
            {
                args.Result = (value != null);
            }

            args.HasResult = true;
        }

        /// <summary>
        /// Evaluates the is handedness summary variable.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="variables">The variables.</param>
        private static void EvaluateIsHandedness(FunctionArgs args, Dictionary<string, object> variables)
        {
            if (args.Parameters.Length != 1)
            {
                return;
            }

            // A mismatch or missing value sets the result to false. If nothing set a result, every
            // part matched.
            CompareAnatomyPart(AnatomyHandednessVariable, 0, args, variables);
            if (!args.HasResult)
            {
                args.HasResult = true;
                args.Result = true;
            }
        }

        /// <summary>
        /// Evaluates the is anatomical site summary variable.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="variables">Values of the currently defined variables.</param>
        private static void EvaluateIsAnatomicalSite(FunctionArgs args, Dictionary<string, object> variables)
        {
            // Accepts one to three arguments (group, gross division, region). Arguments beyond
            // three are ignored.
            if (args.Parameters.Length == 0)
            {
                return;
            }

            // The checks run in sequence and only ever set the result to false, so any single
            // mismatch makes the whole call false.
            CompareAnatomyPart(AnatomyGroupVariable, 0, args, variables);
            CompareAnatomyPart(AnatomyGrossDivisionVariable, 1, args, variables);
            CompareAnatomyPart(AnatomyRegionVariable, 2, args, variables);

            if (!args.HasResult)
            {
                args.HasResult = true;
                args.Result = true;
            }
        }

        /// <summary>
        /// Sets the result to false when the stored part is missing or empty, or when the argument
        /// differs from it by ordinal, case-sensitive comparison. It never sets true.
        /// </summary>
        private static void CompareAnatomyPart(string variableName, int index, FunctionArgs args, Dictionary<string, object> variables)
        {
            // A part not supplied by the caller is skipped, which lets IsAnatomicalSite check only
            // the group.
            if (args.Parameters.Length <= index)
            {
                return;
            }

            if (!variables.TryGetValue(variableName, out object actual) || !(actual is string a) || string.IsNullOrEmpty(a))
            {
                args.HasResult = true;
                args.Result = false;
                return;
            }

            if (!(args.Parameters[index].Evaluate() is string expected) || string.CompareOrdinal(expected, a) != 0)
            {
                args.HasResult = true;
                args.Result = false;
            }
        }

        /// <summary>Finds the variable references that are found in the specified expression.</summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        public static string[] FindVariableReferences(string expression)
        {
            // Names are lower-cased and de-duplicated in order of first appearance. Function names
            // are not reported, only identifiers.
            LogicalExpression q = Compile(expression);
            List<string> variables = new List<string>();
            VariableReferenceVisitor visitor = new VariableReferenceVisitor(
                identifier =>
                {
                    string varName = identifier.Name.ToLower();
                    if (!variables.Contains(varName))
                    {
                        variables.Add(varName);
                    }
                });

            q.Accept(visitor);
            return variables.ToArray();
        }

        /// <summary>Checks whether the expression contains a reference to the variable with the specified name.</summary>
        /// <param name="expression">The expression.</param>
        /// <param name="variableName">Name of the variable.</param>
        /// <returns></returns>
        public static bool ContainsReferenceToVariable(string expression, string variableName)
        {
            // Compiling an empty string throws an exception
            if (string.IsNullOrEmpty(expression))
            {
                return false;
            }

            LogicalExpression q = Compile(expression);
            bool variableWasFound = false;
            VariableReferenceVisitor visitor = new VariableReferenceVisitor(identifier =>
            {
                // The comparison is case-insensitive, matching how Evaluate resolves names.
                variableWasFound |= identifier.Name.ToLower() == variableName.ToLower();
            });
            q.Accept(visitor);

            return variableWasFound;
        }

        /// <summary>Replaces a reference to a variable in an expression with a reference to a different variable.</summary>
        /// <param name="expression">The expression.</param>
        /// <param name="oldVariableName">The variable reference to replace.</param>
        /// <param name="newVariableName">The new variable reference.</param>
        /// <returns>An expression, a copy of the input expression, with all instances of the old variable reference replaced
        /// with references to the new variable.</returns>
        public static string ReplaceVariableReference(string expression, string oldVariableName, string newVariableName)
        {
            // The parse tree is changed in place and then re-serialized. When nothing matches, the
            // original text is returned unchanged.
            LogicalExpression q = Compile(expression);
            bool expressionHasBeenModified = false;

            VariableReferenceVisitor visitor = new VariableReferenceVisitor(identifier =>
            {
                // Assume a potentially case-sensitive library/variable list and use case-insensitive replacer.
                if (identifier.Name.ToLower() == oldVariableName.ToLower())
                {
                    identifier.Name = newVariableName;
                    expressionHasBeenModified = true;
                }
            });

            q.Accept(visitor);
            if (expressionHasBeenModified)
            {
                StringSerializationVisitor serializationVisitor = new StringSerializationVisitor();
                q.Accept(serializationVisitor);

                // The serializer leaves a trailing space after each token. Only the final one is
                // trimmed.
                return serializationVisitor.Result.ToString().TrimEnd(' ');
            }

            return expression;
        }

        /// <summary>Gets the value of a variable defined by the specified expression.</summary>
        /// <typeparam name="T">Type of the variable's value.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <param name="variableValue">The variable value.</param>
        private static T GetVariableValue<T>(NCalc.Expression expression, Dictionary<string, object> variableValue)
        {
            // GetVariableName can throw InvalidOperationException. ParseInt relies on this to fall
            // back to its int read.
            string varName = GetVariableName(expression);
            if (variableValue.TryGetValue(varName, out object value))
            {
                if (value is T)
                {
                    return (T)value;
                }

                // A stored null is accepted only for string, so a null variable read as int
                // throws.
                if (value == null && typeof(T) == typeof(string))
                {
                    return default;
                }

                string message = string.Format("Variable value is not of type '{0}'", typeof(T));
                throw new InvalidOperationException(message);
            }

            // An unknown variable gives default(T): null for string, 0 for int.
            return default;
        }

        /// <summary>Gets the variable or value implied by the specified expression.</summary>
        /// <param name="expression">The expression.</param>
        /// <param name="variables">A key-value collection mapping variable names to values.</param>
        private static object GetVariableOrValue(NCalc.Expression expression, Dictionary<string, object> variables)
        {
            // An identifier is looked up as a variable. A literal string is tried as a variable
            // name first, and only then treated as a value.
            if (expression.ParsedExpression is Identifier identifier)
            {
                return GetVariableValue(identifier, variables);
            }

            if (expression.ParsedExpression is ValueExpression valueExpression)
            {
                if (valueExpression.Value is string str)
                {
                    return GetVariableOrValue(str, variables);
                }
                else
                {
                    return valueExpression.Value;
                }
            }

            object val = expression.Evaluate();
            if (val is string vStr)
            {
                return GetVariableOrValue(vStr, variables);
            }

            return val;
        }

        /// <summary>Gets the variable value.</summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="variables">The variables.</param>
        private static object GetVariableValue(Identifier identifier, Dictionary<string, object> variables)
        {
            // The lookup key is lower-cased, so this only finds entries whose keys are stored in
            // lower case.
            variables.TryGetValue(identifier.Name.ToLowerInvariant(), out object value);
            return value;
        }

        /// <summary>Gets the variable or the value in the specified variableOrValue string.</summary>
        /// <param name="variableOrValue">The variable or value.</param>
        /// <param name="variables">The variables.</param>
        private static object GetVariableOrValue(string variableOrValue, Dictionary<string, object> variables)
        {
            if (variables.TryGetValue(variableOrValue.ToLowerInvariant(), out object value))
            {
                return value;
            }

            return variableOrValue;
        }

        /// <summary>Gets the name of the variable which is defined by the expression.</summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        private static string GetVariableName(NCalc.Expression expression)
        {
            // Lets the name be given as an identifier, as a string literal, or as any expression
            // that evaluates to a string.
            if (expression.ParsedExpression is Identifier identifier)
            {
                return identifier.Name.ToLowerInvariant();
            }

            if (expression.ParsedExpression is ValueExpression valueExpression)
            {
                if (valueExpression.Type == ValueType.String)
                {
                    return ((string)valueExpression.Value).ToLowerInvariant();
                }
                else
                {
                    throw new InvalidOperationException("Variable name returned from value expression must be a string");
                }
            }

            // For standard functions and NCalc's built-in values, the expression can be evaluated.
            object val = expression.Evaluate();
            if (val is string stVal)
            {
                return stVal.ToLowerInvariant();
            }

            throw new InvalidOperationException("Variable name returned from evaluated expression must be a string");
        }

        /// <summary>Determines whether the specified expression contains errors.</summary>
        /// <param name="expression">The expression.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>
        /// <c>true</c> if the specified expression contains errors; otherwise, <c>false</c>.
        /// </returns>
        public static bool ContainsErrors(string expression, out string errorMessage)
        {
            try
            {
                // Only parsing is checked. Unknown variables or functions and type errors show up
                // only at evaluation time.
                LogicalExpression q = Compile(expression);
                errorMessage = string.Empty;
                return false;
            }
            catch (Exception e)
            {
                // Any other exception is rethrown so that unexpected failures are not reported as
                // syntax errors.
                if (e is EvaluationException || e is FormatException)
                {
                    errorMessage = e.ToString();
                    return true;
                }

                throw;
            }
        }
    }
}
