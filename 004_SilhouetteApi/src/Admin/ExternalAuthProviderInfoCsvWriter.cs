/*
 * Writes external authentication provider data as extra cells on the current CSV record and does
 * not end the record. Names come out as one cell per provider, and keys as one pipe-joined cell
 * per provider id, so the ids should follow the providers' order.
 */
using CsvHelper;
using Silhouette.Api.Admin.Dtos;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Admin
{
    using ExternalAuthenticationProvider = Silhouette.DataAccess.Domain.ExternalAuthenticationProvider;

    internal static class ExternalAuthProviderInfoCsvWriter
    {
        public static void WriteExternalAuthProviderNames(CsvWriter csvWriter, IEnumerable<ExternalAuthenticationProvider> extProviders)
        {
            foreach (var extProvider in extProviders)
            {
                csvWriter.WriteField(extProvider.DisplayName);
            }
        }

        public static void WriteExternalAuthProviderKeys(CsvWriter csvWriter, IEnumerable<Guid> extProviderIds, IEnumerable<ExternalAuthenticationProviderKeyDto> eapKeyDtos)
        {
            foreach (var providerId in extProviderIds)
            {
                // An id with no matching key still produces one empty cell, so the key cells stay
                // aligned with the name cells.
                var extProviderKeys = eapKeyDtos.Where(extProviderKey => extProviderKey.ExternalAuthenticationProviderId == providerId).Select(k => k.Key);
                var keysField = string.Join("|", extProviderKeys);
                csvWriter.WriteField(keysField);
            }

        }

    }
}
