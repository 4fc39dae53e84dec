/*
 * Immutable key for an assessment type at one definition version: two instances are equal when
 * both the Guid and the version match, and the hash combines both, so equal keys hash alike in
 * dictionaries and sets.
 */
using System;

namespace Silhouette.DataAccess.Domain {
   public sealed class AssessmentTypeVersionId : IEquatable<AssessmentTypeVersionId> {
      /// <summary>
      ///    Assessment Type Identifier
      /// </summary>
      public Guid AssessmentTypeId { get; }

      /// <summary>
      ///    Definition Version
      /// </summary>
      public int DefinitionVersion { get; }

      /// <summary>
      ///    Constructor
      /// </summary>
      public AssessmentTypeVersionId( Guid assessmentTypeId, int definitionVersion ) {
         AssessmentTypeId = assessmentTypeId;
         DefinitionVersion = definitionVersion;
      }

      /// <summary>
      /// The static object.Equals returns true for two nulls and false for one null, otherwise
      /// calling the override below, so == never throws on null operands.
      /// </summary>
      public static bool operator ==( AssessmentTypeVersionId left, AssessmentTypeVersionId right ) {
         return Equals( left, right );
      }

      public static bool operator !=( AssessmentTypeVersionId left, AssessmentTypeVersionId right ) {
         return !Equals( left, right );
      }

      public bool Equals( AssessmentTypeVersionId other ) {
         if ( ReferenceEquals( other, null ) ) {
            return false;
         }

         if ( ReferenceEquals( this, other ) ) {
            return true;
         }

         return AssessmentTypeId.Equals( other.AssessmentTypeId ) && DefinitionVersion == other.DefinitionVersion;
      }

      public override bool Equals( object obj ) {
         if ( ReferenceEquals( this, obj ) ) {
            return true;
         }

         return obj is AssessmentTypeVersionId objAsType && Equals( objAsType );
      }

      public override int GetHashCode() {
         // Multiplication binds tighter than XOR, so the Guid hash is scaled first; a Guid hash of
         // 1 with version 2 gives 397 ^ 2 = 399.
         return AssessmentTypeId.GetHashCode() * 397 ^ DefinitionVersion;
      }

      public override string ToString() {
         return $"AssessmentTypeId: '{AssessmentTypeId}' | Version: '{DefinitionVersion}'";
      }
   }
}
