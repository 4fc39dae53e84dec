using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for attribute set validation rows. This query has no deleted filter.
	/// </summary>
	public interface IAttributeSetValidation_dataAccess : IDataAccessBase<AttributeSetValidation_rowdata>
	{
		/// <summary>
		/// Gets all the attribute set validations for the specified attribute set id.
		/// </summary>
		/// <param name="attributeSetId">The attribute set id.</param>
		/// <returns>The attribute set validations.</returns>
		List<AttributeSetValidation_rowdata> SelectByAttributeSet(Guid attributeSetId);
	}
}
