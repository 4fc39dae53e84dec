using Silhouette.Api.Wound.Dto;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// Maps domain wound types to DTOs. MapForExport produces the create shape, so exported wounds
    /// can be sent back through IWoundService.Create.
    /// </summary>
    public interface IWoundMapper
    {
        /// <summary>
        /// Maps from the data access object to the API object.
        /// </summary>
        /// <param name="woundGraph">Mapper source.</param>
        WoundGraphDto Map(WoundGraph woundGraph);

        /// <summary>
        /// The Wound type is fully qualified because the name clashes with the Silhouette.Api.Wound
        /// namespace.
        /// </summary>
        WoundDto Map(DataAccess.Domain.Wound wound);

        WoundStateDto Map(WoundState woundState);

        WoundCreateDto MapForExport(DataAccess.Domain.Wound wound);

        /// <summary>
        /// Maps from the data access object to the API object.
        /// </summary>
        /// <param name="woundStateDisplay">Mapper source.</param>
        WoundStateDisplayDto Map(WoundStateDisplay woundStateDisplay);
    }
}
