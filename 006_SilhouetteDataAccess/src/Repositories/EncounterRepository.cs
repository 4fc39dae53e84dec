/*
 * Creates, finds and edits encounters and the attribute values attached to them, delegating
 * storage to the Encounter and EncounterAttribute domain types. Most methods first check their ids
 * and values and throw ArgumentException for Guid.Empty or blank strings, so those lookups never
 * run with an empty key. Attribute searches resolve matching attribute rows to their owning
 * encounters, except that the domain id key is routed to a direct encounter query. Update and
 * delete load the attribute first and throw if it is missing.
 */
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.DataAccess.Repositories
{
    /// <inheritdoc cref="IEncounterRepository" />
    public class EncounterRepository : IEncounterRepository
    {
        #region Edit Members

        /// <inheritdoc />
        public Encounter Create(Guid patientId, Guid assessmentTypeVersionId, string encounterId)
        {
            // Only the patient id is checked; assessmentTypeVersionId and encounterId are passed
            // to CreateNew as given.
            if (patientId == Guid.Empty) throw new ArgumentException("A patient Id is required.");

            var encounter = Encounter.CreateNew(patientId, assessmentTypeVersionId, encounterId);
            encounter.Save();

            return encounter;
        }

        /// <inheritdoc />
        public EncounterAttribute CreateAttribute(Guid encounterId, Guid attributeTypeId, string value)
        {
            if (encounterId == Guid.Empty) throw new ArgumentException("An encounter Id is required.");
            if (attributeTypeId == Guid.Empty) throw new ArgumentException("An attribute type Id is required.");
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("The value cannot be null, empty or whitespace.");

            var encounterAttribute = EncounterAttribute.CreateNew(encounterId, attributeTypeId, value);
            encounterAttribute.Save();

            return encounterAttribute;
        }

        /// <inheritdoc />
        public List<Encounter> FindEncountersByDomainId(string domainId)
        {
            if (string.IsNullOrWhiteSpace(domainId)) throw new ArgumentException("A domain Id is required.");

            return Encounter.SelectByDomainId(domainId);
        }

        /// <inheritdoc />
        public List<Encounter> FindEncountersWithValueForAttributeTypeKey(Guid attributeTypeKey, string value)
        {
            if (attributeTypeKey == Guid.Empty) throw new ArgumentException("An attribute type Id is required.");
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("The value cannot be null, empty or whitespace.");

            // A search on the domain id key is answered by SelectByDomainId instead of the
            // attribute search below.
            if (attributeTypeKey == DataAccessConstants.EncounterDomainIdAttributeTypeKey)
            {
                return FindEncountersByDomainId(value);
            }

            var encounterAttributes = EncounterAttribute.SelectByAttributeTypeKeyAndValue(attributeTypeKey, value);
            // Several attribute rows can point at one encounter, so the ids are de-duplicated
            // before loading. For example, three matching rows for two encounters lead to two Load
            // calls.
            var foundEncounterIds = encounterAttributes.Select(encounterAttribute => encounterAttribute.EncounterId).Distinct();
            // Ids whose Load returns null are dropped, so the list may be shorter than the
            // distinct ids but never contains null.
            var foundEncounters = foundEncounterIds.Select(Encounter.Load).Where(encounter => encounter != null).ToList();
            return foundEncounters;
        }

        /// <inheritdoc />
        public EncounterAttribute GetAttribute(Guid encounterId, Guid attributeTypeId, bool includeDeleted = false)
        {
            if (encounterId == Guid.Empty) throw new ArgumentException("An encounter id is required.");
            if (attributeTypeId == Guid.Empty) throw new ArgumentException("An attribute type id is required.");

            // includeDeleted defaults to false and is passed straight to the query.
            return EncounterAttribute.SelectByEncounterAndAttributeType(encounterId, attributeTypeId,
                includeDeleted);
        }

        /// <inheritdoc />
        public List<EncounterAttribute> GetAttributes(Guid encounterId, bool includeDeleted = false)
        {
            if (encounterId == Guid.Empty) throw new ArgumentException("An encounter Id is required.");

            return EncounterAttribute.SelectByEncounter(encounterId, includeDeleted);
        }

        /// <inheritdoc />
        public EncounterAttribute UpdateAttribute(Guid encounterAttributeId, string value)
        {
            if (encounterAttributeId == Guid.Empty) throw new ArgumentException("An encounter attribute Id is required.");
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("The value cannot be null, empty or whitespace.");

            // A missing attribute throws here instead of returning null, so the update never runs
            // on an attribute that could not be loaded.
            var encounterAttribute = EncounterAttribute.Load(encounterAttributeId);
            if (encounterAttribute == null)
            {
                throw new InvalidOperationException(
                    $"Unknown encounter attribute id '{encounterAttributeId}'");
            }

            encounterAttribute.Value = value;
            encounterAttribute.Save();

            return encounterAttribute;
        }

        /// <inheritdoc />
        public void DeleteAttribute(Guid encounterAttributeId)
        {
            if (encounterAttributeId == Guid.Empty) throw new ArgumentException("An encounter attribute Id is required.");

            // An unknown id throws rather than being ignored, unlike the mapping deletes in the
            // authentication provider repository.
            var encounterAttribute = EncounterAttribute.Load(encounterAttributeId);
            if (encounterAttribute == null)
            {
                throw new InvalidOperationException(
                    $"Unknown encounter attribute id '{encounterAttributeId}'");
            }

            encounterAttribute.Delete();
        }

        #endregion

        /// <inheritdoc />
        public Encounter Get(Guid id)
        {
            // Only Guid.Empty is rejected here. Any other id goes straight to Load, and its
            // result, null included, is returned as is.
            if (id == Guid.Empty)
                throw new ArgumentException("An encounter ID is required");

            return Encounter.Load(id);
        }
    }
}
