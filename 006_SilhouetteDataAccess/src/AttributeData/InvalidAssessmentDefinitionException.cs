/*
 * Exception type that carries only a message for an invalid assessment definition.
 */
using System;

namespace Silhouette.DataAccess.AttributeData
{
    public sealed class InvalidAssessmentDefinitionException : Exception
    {
        public InvalidAssessmentDefinitionException(string message) : base(message)
        {
        }
    }
}
