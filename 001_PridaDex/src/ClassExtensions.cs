/*
 * Named shorthands for a string-to-string dictionary and a string list.
 */
using System.Collections.Generic;

namespace PridaDex
{
    public class FieldList : Dictionary<string, string> { };

    public class StringList : List<string> { };
}
