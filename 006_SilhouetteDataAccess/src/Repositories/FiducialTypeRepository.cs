/*
 * Reads and maintains fiducial type records, including which one is the system default. Create,
 * Update and MakeDefault each save and then reload through Get, so callers receive the stored
 * record. MakeDefault sets the flag on the requested type and clears it on every other record that
 * GetAll returns. All of those saves run inside one database transaction.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Repositories
{
    /// <inheritdoc cref="IFiducialTypeRepository"/>
    public class FiducialTypeRepository : IFiducialTypeRepository
    {
        /// <inheritdoc />
        public IList<FiducialType> GetAll()
        {
            return FiducialType.SelectAll();
        }

        /// <inheritdoc />
        public FiducialType Get(Guid id)
        {
            // default(Guid) is Guid.Empty, so an all-zero id is rejected before any load.
            if (id == default(Guid))
            {
                throw new ArgumentException("A fiducial type ID is required.");
            }

            return FiducialType.Load(id);
        }

        /// <inheritdoc />
        public FiducialType GetWithAdditionalProperties(Guid id)
        {
            if (id == default(Guid))
            {
                throw new ArgumentException("A fiducial type ID is required.");
            }

            return FiducialType.SelectWithAdditionalProperties(id);
        }

        /// <inheritdoc />
        public void Delete(Guid id)
        {
            // An id that Load cannot find throws ArgumentException instead of being ignored.
            var fiducialType = FiducialType.Load(id);
            if (fiducialType == null)
            {
                throw new ArgumentException($"Fiducial type {id} could not be found.");
            }

            fiducialType.Delete(false, true);
        }

        /// <inheritdoc />
        public FiducialType Create(string shortName, string brand, string supplierDescription, decimal diameter, string purchasingDetails, bool isSystemDefault = false)
        {
            var fiducialType = FiducialType.CreateNew(
                shortName,
                brand,
                supplierDescription,
                diameter,
                purchasingDetails,
                isSystemDefault);

            fiducialType.Save();

            // Reloading by id returns the record as stored, not the in-memory object built by
            // CreateNew.
            return Get(fiducialType.Id);
        }

        /// <inheritdoc />
        public FiducialType Update(Guid id, string shortName, string brand, string supplierDescription, string purchasingDetails, bool enabled)
        {
            var fiducialType = FiducialType.Load(id);
            if (fiducialType == null)
            {
                throw new ArgumentException($"Fiducial type {id} could not be found.");
            }

            // Update never changes Diameter or IsSystemDefault; the default flag changes only at
            // creation or through MakeDefault.
            fiducialType.ShortName = shortName;
            fiducialType.Brand = brand;
            fiducialType.SupplierDescription = supplierDescription;
            fiducialType.PurchasingDetails = purchasingDetails;
            fiducialType.Enabled = enabled;

            fiducialType.Save();

            return Get(fiducialType.Id);
        }

        /// <inheritdoc />
        public FiducialType MakeDefault(Guid id)
        {
            var fiducialType = FiducialType.Load(id);
            if (fiducialType == null)
            {
                throw new ArgumentException($"Fiducial type {id} could not be found.");
            }

            // The list is read before the transaction opens, so the loop works on the flags as
            // they were at that moment.
            var fiducialTypes = GetAll();

            using (var transaction = new DatabaseTransaction(System.Data.IsolationLevel.ReadCommitted))
            {
                // This is doing a full save on all FiducialTypes, which is expensive. It would be cheaper to implement an UPDATE with a WHERE clause,
                // but the DataAccess layer doesn't have this functionality so it would need to be built out as part of the T4 generation code, which is work.
                foreach (var ft in fiducialTypes)
                {
                    // Only records whose flag actually changes are saved: the target is always
                    // saved, plus any other record currently marked as default. For example, with
                    // A as default and B requested, A is cleared and B is set, giving two saves.
                    if (ft.Id == id)
                    {
                        ft.IsSystemDefault = true;
                        ft.Save();
                    }
                    else if (ft.IsSystemDefault)
                    {
                        ft.IsSystemDefault = false;
                        ft.Save();
                    }
                }

                // Commit comes after the whole loop, so all flag changes are committed together
                // once every Save has returned.
                transaction.Commit();
            }

            return Get(fiducialType.Id);
        }
    }
}
