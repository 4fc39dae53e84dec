using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain;

public partial class FiducialType : IDomainObject, ISoftDeletableDomainObject, IVersioned
{
	/// <summary>
	/// Gets a value indicating whether this fiducial type is referenced by existing images.
	/// </summary>
	public bool IsUsed => Row.IsUsed;

	/// <summary>
	/// Creates a new instance of `FiducialType` for use. This object will be persisted
	/// to the database when `Save` is called.
	/// </summary>
	/// <param name="shortName">
	/// The value to store in the `ShortName` field.
	/// </param>
	/// <param name="brand">
	/// The value to store in the `Brand` field.
	/// </param>
	/// <param name="supplierDescription">
	/// The value to store in the `SupplierDescription` field.
	/// </param>
	/// <param name="diameter">
	/// The value to store in the `Diameter` field.
	/// </param>
	/// <param name="purchasingDetails">
	/// An optional value to store in the `PurchasingDetails` field.
	/// </param>
	/// <returns>
	/// Returns the instance of `FiducialType` created.
	/// </returns>
	public static FiducialType CreateNew(string shortName, string brand, string supplierDescription, decimal diameter, string purchasingDetails = null, bool isSystemDefault = false, bool enabled = true)
	{
		// The private row field is set directly, so the Row setter and its snapshot logic are
		// skipped; originalRow stays null and the first Save audits all fields as created.
		var retVal = new FiducialType
		{
			IsNew = true,
			row = new FiducialType_rowdata
			{
				shortName = shortName,
				brand = brand,
				supplierDescription = supplierDescription,
				diameter = diameter,
				purchasingDetails = purchasingDetails,
				isSystemDefault = isSystemDefault,
				enabled = enabled
			}
		};
		return retVal;
	}

	/// <summary>
	/// Gets all the fiducial types, ordered by their short name.
	/// </summary>
	/// <returns>
	/// Returns the collection of objects found.
	/// </returns>
	public static IList<FiducialType> SelectAll()
	{
		// Ordering happens in memory after all rows are fetched, using ordinal-independent default
		// string comparison; null short names sort first.
		return Database.Instance.FiducialType.SelectAll().OrderBy(f => f.shortName).Select(Load).ToList();
	}

	/// <summary>
	/// Selects a fiducial type together with additional properties.
	/// </summary>
	public static FiducialType SelectWithAdditionalProperties(Guid id)
	{
		// Returns null if no row is found for the id.
		return Load(Database.Instance.FiducialType.SelectWithAdditionalProperties(id));
	}

	#region Properties

	/// <summary>
	/// Short name that indicates the type of fiducial within the software.
	/// </summary>
	public string ShortName
	{
		// Setters change only the in-memory row; changes reach the database and audit trail on
		// Save.
		get => row.shortName;
		set => row.shortName = value;
	}

	/// <summary>
	/// Brand of the fiducial. Combined with diameter to identify this fiducial type.
	/// </summary>
	public string Brand
	{
		get => row.brand;
		set => row.brand = value;
	}

	/// <summary>
	/// Description of the fiducial used by the supplier when purchasing. Combined with
	/// diameter to identify this fiducial type.
	/// </summary>
	public string SupplierDescription
	{
		get => row.supplierDescription;
		set => row.supplierDescription = value;
	}

	/// <summary>
	/// Diameter (in mm) of the fiducial. Combined with brand and supplier description to
	/// identify this fiducial type.
	/// </summary>
	public decimal Diameter => row.diameter;

	/// <summary>
	/// Additional information that researchers should know about purchasing this fiducial type. A URL may be provided.
	/// </summary>
	public string PurchasingDetails
	{
		get => row.purchasingDetails;
		set => row.purchasingDetails = value;
	}

	/// <summary>
	/// Specifies whether this is a system-wide default fiducial type, or whether a
	/// researcher has added a custom fiducial type.
	/// </summary>
	public bool IsSystemDefault
	{
		get => row.isSystemDefault;
		set => row.isSystemDefault = value;
	}

	/// <summary>
	/// Whether the fiducial type is enabled to be selectable for use on a new MountingWell.
	/// </summary>
	public bool Enabled
	{
		get => row.enabled;
		set => row.enabled = value;
	}

	/// <summary>
	/// Specifies whether the fiducial type is deleted. This is a soft delete.
	/// Even if there are images attached to this type, the type will be flagged as deleted.
	/// </summary>
	public bool IsDeleted
	{
		// Setting this directly and saving logs as an ordinary field change, while Delete sets it
		// and logs in one step.
		get => row.isDeleted;
		set => row.isDeleted = value;
	}

	#endregion
}
