/*
 * Copies a domain lookup item's code and description into the DTO returned by the API; a null item
 * throws ArgumentNullException instead of producing an empty DTO.
 */
using System;

namespace Silhouette.Api.Lookup
{
    public class LookupItemDto
    {
        public string Code { get; set; }
        public string Description { get; set; }

        public static LookupItemDto Map(DataAccess.Domain.LookupItem lookupItem)
        {
            if (lookupItem == null)
            {
                throw new ArgumentNullException(nameof(lookupItem));
            }

            return new LookupItemDto
            {
                Code = lookupItem.Code,
                Description = lookupItem.Description
            };
        }
    }
}
