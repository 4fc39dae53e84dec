/*
 * Fixed GUID keys identifying the wound-state assessment type, its attribute set and its attribute
 * type.
 */
using System;

namespace Silhouette.DataAccess
{
    public static class WoundStateConstants
    {
        public static readonly Guid WoundStateAssessmentTypeId = new Guid("ce64fa35-9cc6-4d6a-9a7b-c97761681efc");
        public static readonly Guid WoundStateAttributeSetKey = new Guid("31FD9717-B264-A8D5-9B0D-1B31007BAD98");
        public static readonly Guid WoundStateAttributeTypeKey = new Guid("56A71C1C-214E-46AD-8A74-BB735AB87B39");
    }
}
