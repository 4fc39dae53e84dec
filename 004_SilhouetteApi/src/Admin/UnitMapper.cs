/*
 * Copies a unit's id, name, address and order display flag into its DTO, and adds the usage flag
 * passed in by the caller.
 */
using System;
using Silhouette.Api.Admin.Dtos;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin
{
    public static class UnitMapper
    {
        public static UnitDto Map(Unit unit, bool? isUsedByActivePatients = null)
        {
            // A null unit throws instead of producing an empty DTO.
            if (unit == null)
                throw new ArgumentNullException(nameof(unit));
            return new UnitDto
            {
                Id = unit.Id,
                Name = unit.Name,
                IsUsedByActivePatients = isUsedByActivePatients,
                Address = unit.Address,
                ShowOrders = unit.ShowOrders
            };
        }
    }
}
