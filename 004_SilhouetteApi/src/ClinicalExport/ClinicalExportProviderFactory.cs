/*
 * Indexes the injected column providers by their ExportType so GetColumnsProvider returns the one
 * for a requested export type, throwing ArgumentOutOfRangeException when none was registered.
 */
using Silhouette.DataAccess.Export;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.ClinicalExport
{
    public class ClinicalExportProviderFactory : IClinicalExportProviderFactory
    {
        private readonly Dictionary<ClinicalExportType, IClinicalExportCsvColumns> columnsProviders;

        public ClinicalExportProviderFactory(IClinicalExportCsvColumns[] columnsProviders)
        {
            // ToDictionary throws ArgumentException if two providers report the same ExportType,
            // so each type may have only one provider.
            this.columnsProviders = columnsProviders.ToDictionary(provider => provider.ExportType, provider => provider);
        }

        public IClinicalExportCsvColumns GetColumnsProvider(ClinicalExportType type)
        {
            if (!columnsProviders.TryGetValue(type, out IClinicalExportCsvColumns provider))
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }

            return provider;
        }
    }
}
