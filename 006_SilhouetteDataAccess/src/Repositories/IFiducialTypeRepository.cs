using System;
using System.Collections.Generic;

using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for fiducial types, including which one is the system default.
    /// </summary>
    public interface IFiducialTypeRepository
    {
        /// <summary>
        /// Returns all fiducial types in the database.
        /// </summary>
        IList<FiducialType> GetAll();

        /// <summary>
        /// Returns a fiducial type by Id.
        /// </summary>
        FiducialType Get(Guid id);
        
        /// <summary>
        /// Returns a fiducial type by Id with additional properties 
        /// i.e. whether its the system default or is assigned to the app.
        /// </summary>
        FiducialType GetWithAdditionalProperties(Guid id);

        /// <summary>
        /// Creates a new fiducial type.
        /// </summary>
        FiducialType Create(string shortName, string brand, string supplierDescription, decimal diameter, string purchasingDetails, bool isSystemDefault = false);

        /// <summary>
        /// Updates a fiducial.
        /// </summary>
        FiducialType Update(Guid id, string shortName, string brand, string supplierDescription, string purchasingDetails, bool enabled);

        /// <summary>
        /// Makes a fiducial type default.
        /// </summary>
        FiducialType MakeDefault(Guid id);

        /// <summary>
        /// Deletes a fiducial type.
        /// </summary>
        void Delete(Guid id);
    }
}
