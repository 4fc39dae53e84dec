/*
 * Pairs an external authentication provider id with a key string.
 */
using System;

namespace Silhouette.Api.Admin.Dtos;

public class ExternalAuthenticationProviderKeyDto
{
    public Guid ExternalAuthenticationProviderId { get; set; }
    public string Key { get; set; }
}
