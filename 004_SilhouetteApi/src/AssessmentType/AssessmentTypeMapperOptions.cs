/*
 * Bit flags that choose which extra data the assessment type mapper includes.
 */
using System;

namespace Silhouette.Api.AssessmentType;

/// <summary>
/// Flags can be combined; for example, AttributeSets | Statistics has the value 3.
/// </summary>
[Flags]
public enum AssessmentTypeMapperOptions
{
    None = 0,

    AttributeSets = 1 << 0,
    
    Statistics = 1 << 1,

    ImageAttributes = 1 << 2,
}
