/*
 * Serves a versioned assessment definition over HTTP. Get loads an AssessmentTypeData either for
 * an explicit definition version or for the active version, and computes an ETag from it. It
 * answers 304 when the client's ETag matches; otherwise it maps the type, its timeline summaries
 * and its non-empty attribute sets into one AssessmentDefinitionDto. GetEtag alone decides when a
 * client sees a change. A missing definition and any thrown exception both end in a 400 response.
 */
using System;
using System.Linq;
using System.Web.Http;
using log4net;
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Api.AssessmentType;
using Silhouette.Api.AssessmentType.TimelineSummary;
using Silhouette.Api.Http;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Microsoft.Web.Http;

namespace Silhouette.Api.AssessmentDefinitions
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/assessmentdefinitions")]
    public class AssessmentDefinitionsController : GaltetecApiController
    {
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IAssessmentTypeMapper assessmentTypeMapper;
        private static readonly ILog Log = LogManager.GetLogger(typeof(AssessmentDefinitionsController));

        public AssessmentDefinitionsController(IAssessmentTypeDataLoader assessmentTypeDataLoader,
            IAssessmentTypeMapper assessmentTypeMapper)
        {
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.assessmentTypeMapper = assessmentTypeMapper ?? throw new ArgumentNullException(nameof(assessmentTypeMapper));
        }

        [Route("{id}")]
        [HttpGet]
        public IHttpActionResult Get(Guid id, [FromUri] int? definitionVersion = null)
        {
            try
            {
                AssessmentTypeData assessmentTypeData;
                // With definitionVersion, the id and version pick one exact version, and TryGet
                // reports success in Item1 and the data in Item2. Without it, the currently active
                // version is used, or null when there is none.
                if (definitionVersion != null)
                {
                    var assessmentTypeVersionId = new AssessmentTypeVersionId(id, definitionVersion.Value);
                    var couldGetAssessmentTypeData = assessmentTypeDataLoader.TryGet(assessmentTypeVersionId);
                    if (!couldGetAssessmentTypeData.Item1)
                    {
                        return BadRequest();
                    }

                    assessmentTypeData = couldGetAssessmentTypeData.Item2;
                }
                else
                {
                    assessmentTypeData = assessmentTypeDataLoader.GetActiveOrNull(id);
                }

                // Covers GetActiveOrNull finding nothing; a missing definition is answered with
                // 400 rather than 404.
                if (assessmentTypeData == null)
                {
                    return BadRequest();
                }

                var eTag = GetEtag(assessmentTypeData);

                // A null ETag (preview versions) skips this check, so previews are always sent in
                // full.
                if (eTag != null && Request.DoesETagMatch(eTag))
                {
                    return NotModified(eTag);
                }

                var assessmentDefinitionDto = new AssessmentDefinitionDto
                {
                    Sets = new(),
                    Type = assessmentTypeMapper.Map(assessmentTypeData.AssessmentTypeVersion, AssessmentTypeMapperOptions.None),
                    TimelineItems = assessmentTypeData.TimelineSummaries.Select(TimelineSummaryItemDto.Map).ToList()
                };

                foreach (var set in assessmentTypeData.Sets)
                {
                    // The null-conditional makes a null AttributeTypes compare as false, so sets
                    // that are null or empty are left out of the response.
                    if (set.AttributeTypes?.Count > 0)
                    {
                        var attributeDefinitionSetDto = AttributeMapper.Map(set);

                        assessmentDefinitionDto.Sets.Add(attributeDefinitionSetDto);
                    }
                }

                var result = OperationResult<AssessmentDefinitionDto>.Ok(assessmentDefinitionDto);
                return GenerateActionResult(result, maxAge: null, eTag: eTag);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and answered with the same 400 as a missing definition.
                Log.Error(ex);
                return BadRequest();
            }
        }

        /// <summary>
        /// Returns null for preview versions so they never carry an ETag. Otherwise it hashes the
        /// version fields, each timeline summary's Id and Version and, for the details type, the
        /// caller's visible units, so a change in any of these yields a new ETag.
        /// </summary>
        private string GetEtag(AssessmentTypeData assessmentTypeData)
        {
            var assessmentTypeVersion = assessmentTypeData.AssessmentTypeVersion;

            if (assessmentTypeVersion.VersionType == AssessmentTypeVersionType.Preview)
            {
                return null;
            }

            var hashCode = new HashCode();

            hashCode.Add(assessmentTypeVersion.Version);
            hashCode.Add(assessmentTypeVersion.CanIncludeInProgressNote);
            hashCode.Add(assessmentTypeVersion.ApplicationRights);
            hashCode.Add(assessmentTypeVersion.Abbreviation);
            hashCode.Add(assessmentTypeVersion.IsAllNotesIncluded);

            // Only the details assessment type mixes in the units visible to the current user, so
            // users with different units get different ETags. Ordering by id keeps the hash
            // independent of query order.
            if (assessmentTypeVersion.AssessmentTypeId == PatientDetailsIds.DetailsAssessmentTypeId)
            {
                var units = Unit.SelectAllClinicallyVisibleToCurrentUser()
                    .OrderBy(unit => unit.id);

                foreach (var unit in units)
                {
                    hashCode.Add(unit.id);
                    hashCode.Add(unit.serverChangeDate.ToUnixTimeTicks());
                }
            }

            foreach (var timelineSummary in assessmentTypeData.TimelineSummaries)
            {
                hashCode.Add(timelineSummary.Id);
                hashCode.Add(timelineSummary.Version);
            }

            // Casting to uint keeps the text free of a minus sign; for example, a hash of -1
            // becomes "4294967295". System.HashCode is seeded per process, so the same data gives
            // a different ETag after a restart.
            var eTag = ((uint)hashCode.ToHashCode()).ToString();
            return eTag;
        }
    }
}
