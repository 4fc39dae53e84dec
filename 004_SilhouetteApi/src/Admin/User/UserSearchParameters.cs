/*
 * Carries user search criteria: a name, an optional group id, and paging values.
 */
using System;

namespace Silhouette.Api.Admin.User
{
    public class UserSearchParameters
    {
        public string Name { get; set; }

        public Guid? GroupId { get; set; }

        public int Page { get; set; }

        public int PageSize { get; set; }
    }
}
