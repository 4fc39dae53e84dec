namespace Silhouette.DataAccess.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Silhouette.DataAccess.Domain;
    using Silhouette.Shared.Security;

    /// <summary>
    /// The unit repository.
    /// </summary>
    public class UnitRepository : IUnitRepository
    {
        /// <summary>
        /// The name field max length.
        /// </summary>
        public const int NameMaxLength = 128;

        /// <summary>
        /// The address field max length.
        /// </summary>
        public const int AddressMaxLength = 128;

        /// <summary>
        /// Gets the units visible to the listed user
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>A list of Units</returns>
        public IReadOnlyList<Unit> GetClinicallyVisibleToUser(SilhouetteUserInfo user)
        {
            // Null is rejected here so the visibility query never runs without a user to filter
            // by.
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            var rows = Unit.SelectAllClinicallyVisibleToUser(user);
            // Each selected row is turned into a full Unit through Unit.Load, and the result is
            // copied into an array so callers get a fixed snapshot.
            return rows.Select(Unit.Load).ToArray();
        }

        /// <summary>
        /// Gets all active units
        /// </summary>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        public List<Unit> GetAll()
        {
            // Unit.Load is called once per row, so the cost grows with the number of units.
            return Unit.Select().Select(Unit.Load).ToList();
        }

        /// <summary>
        /// Gets a unit by its database id 
        /// </summary>
        /// <param name="id">the PK of the unit.</param>
        /// <param name="includeDeleted">false to ignore soft deleted records, otherwise true</param>
        /// <returns>
        /// a unit entity corresponding with <paramref name="id"></paramref>
        /// </returns>
        public Unit Get(Guid id, bool includeDeleted = false)
        {
            // Guid.Empty is treated as "no id" and rejected before any database lookup is made.
            if (id == Guid.Empty)
            {
                throw new ArgumentException("A Unit Id is required.");
            }

            return Unit.Load(id, includeDeleted);
        }

        /// <summary>
        /// Gets a unit by its name
        /// </summary>
        /// <param name="unitName">The unit name</param>
        /// <returns>
        /// A unit entity corresponding to <paramref name="unitName"/>.
        /// </returns>
        public Unit Get(string unitName)
        {
            // Whitespace-only names count as missing, and the name is trimmed before lookup, so "
            // Ward A " finds the unit stored as "Ward A".
            if (string.IsNullOrWhiteSpace(unitName))
            {
                throw new ArgumentNullException(nameof(unitName));
            }

            return Unit.SelectByName(unitName.Trim());
        }

        /// <summary>
        /// Gets the units based on an access group.
        /// </summary>
        /// <param name="accessGroupId">The access group id</param>
        /// <returns>
        /// A collection of units assigned to the associated access group
        /// </returns>
        public List<Unit> GetUnitsForAccessGroup(Guid accessGroupId)
        {
            // An empty access group id is rejected rather than returning an empty list.
            if (accessGroupId == Guid.Empty)
            {
                throw new ArgumentException("A Staff Clinical Access Id is required.");
            }

            return Unit.SelectByAccessGroup(accessGroupId).Select(Unit.Load).ToList();
        }

        /// <summary>
        /// Gets the units based on a Clinical Export ID
        /// </summary>
        /// <param name="clinicalExportId">The clinical export id</param>
        /// <returns>
        /// A collection of units assigned to the associated clinical export
        /// </returns>
        public List<Unit> GetByClinicalExport(Guid clinicalExportId)
        {
            // An empty export id is rejected rather than returning an empty list.
            if (clinicalExportId == Guid.Empty)
            {
                throw new ArgumentException("A Clinical Export Id is required.");
            }

            return Unit.SelectByClinicalExport(clinicalExportId).Select(Unit.Load).ToList();
        }

        /// <summary>
        /// Gets the units based on a Data Archive ID
        /// </summary>
        /// <param name="dataArchiveId">The data archive id</param>
        /// <returns>
        /// A collection of units assigned to the associated data archive
        /// </returns>
        public List<Unit> GetByDataArchive(Guid dataArchiveId)
        {
            // An empty archive id is rejected rather than returning an empty list.
            if (dataArchiveId == Guid.Empty)
            {
                throw new ArgumentException("A Data Archive Id is required.");
            }

            return Unit.SelectByDataArchive(dataArchiveId).Select(Unit.Load).ToList();
        }

        /// <summary>
        /// Creates the unit.
        /// </summary>
        /// <param name="name">
        /// The unit name.
        /// </param>
        /// <param name="address">
        /// The unit address.
        /// </param>
        /// <param name="showOrders">
        /// True to enable consistent 24-hour timing for wound images and orders; otherwise, false to enable irregular 24-hour timing for wound images and orders
        /// </param>
        /// <returns>
        /// The created Unit.
        /// </returns>
        public Unit Create(
            string name,
            string address = null,
            bool showOrders = true)
        {
            // Null becomes an empty string and surrounding whitespace is dropped before the length
            // check, so "  abc  " is stored as "abc" with a length of 3.
            var cleansedName = (name ?? string.Empty).Trim();
            // An empty name passes this check; only names longer than NameMaxLength (128) are
            // rejected.
            AssertNameIsCorrectLength(cleansedName);

            // A null address is stored as an empty string, never as null.
            var cleansedAddress = (address ?? string.Empty).Trim();
            AssertAddressIsCorrectLength(cleansedAddress);

            var unit = Unit.CreateNew(cleansedName, true);
            unit.Row.address = cleansedAddress;
            unit.Row.showOrders = showOrders;
            // Save is passed true here as in Update; Delete passes false to its own call.
            unit.Save(true);

            // The unit is reloaded by id so the caller sees the row as persisted, not the
            // in-memory copy.
            return this.Get(unit.Id);
        }

        /// <summary>
        /// Updates the unit.
        /// </summary>
        /// <param name="id">
        /// The unit id.
        /// </param>
        /// <param name="name">
        /// The unit name.
        /// </param>
        /// <param name="showOrders">
        /// True to enable consistent 24-hour timing for wound images and orders; otherwise, false to enable irregular 24-hour timing for wound images and orders
        /// </param>
        /// <param name="address">
        /// The unit address.
        /// </param>
        /// <returns>
        /// The updated <see cref="Unit" />.
        /// </returns>
        public Unit Update(
            Guid id,
            string name,
            bool showOrders,
            string address = null)
        {
            var cleansedName = (name ?? string.Empty).Trim();
            AssertNameIsCorrectLength(cleansedName);

            var cleansedAddress = (address ?? string.Empty).Trim();
            AssertAddressIsCorrectLength(cleansedAddress);

            // FindUnit throws if the id is unknown or soft-deleted, so the update never creates a
            // row.
            var unit = this.FindUnit(id);
            unit.Row.name = cleansedName;
            unit.Row.address = cleansedAddress;
            unit.Row.showOrders = showOrders;
            unit.Save(true);

            // The unit is reloaded after saving so the returned entity reflects stored values.
            return this.Get(unit.Id);
        }

        /// <summary>
        /// Deletes the unit.
        /// </summary>
        /// <param name="id">The unit id.</param>
        public void Delete(Guid id)
        {
            // Passed to Unit.Delete as false; what that flag controls is decided inside Unit.
            var includeDeleted = false;
            // An unknown or already-deleted id throws InvalidOperationException instead of being
            // ignored.
            var unit = this.FindUnit(id);
            unit.Delete(includeDeleted);
        }

        /// <summary>
        /// Returns the count of all of the units in the table.
        /// </summary>
        /// <returns>A unit count.</returns>
        public int Count()
        {
            return Unit.Count();
        }

        /// <summary>
        /// The find unit.
        /// </summary>
        /// <param name="id">The Id of the unit</param>
        /// <returns>The found Unit record</returns>
        /// <exception cref="InvalidOperationException">
        /// Unable to find a Unit record with the Id {id}
        /// </exception>
        private Unit FindUnit(Guid id)
        {
            // Deleted units are excluded, so a soft-deleted unit counts as not found; an empty id
            // throws ArgumentException before this point.
            var unit = this.Get(id, false);
            if (unit == null)
            {
                throw new InvalidOperationException($"Unable to find a Unit record with the Id {id}");
            }

            return unit;
        }

        /// <summary>
        /// The assert name is correct length.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <exception cref="ArgumentException">
        /// If the name is too long
        /// </exception>
        private static void AssertNameIsCorrectLength(string name)
        {
            // The limit is inclusive: 128 characters pass and 129 throw.
            if (!string.IsNullOrEmpty(name) && name.Length > NameMaxLength)
            {
                throw new ArgumentException("The Unit's name is too long.");
            }
        }

        /// <summary>
        /// The assert address is correct length.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <exception cref="ArgumentException">
        /// If the address is too long
        /// </exception>
        private static void AssertAddressIsCorrectLength(string address)
        {
            // Same inclusive 128-character limit as the name.
            if (!string.IsNullOrEmpty(address) && address.Length > AddressMaxLength)
            {
                throw new ArgumentException("The Unit's address is too long.");
            }
        }
    }
}
