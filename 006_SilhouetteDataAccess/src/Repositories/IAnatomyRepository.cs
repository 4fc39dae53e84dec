using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IAnatomyRepository
    {
        Anatomy Get(Guid id);

        IReadOnlyList<Anatomy> GetAll();

        /// <summary>
        /// Tells whether other anatomy entries sit below this one in the hierarchy, for example
        /// when deciding if a site is a leaf.
        /// </summary>
        bool HasChildren(Guid id);

        /// <summary>
        /// Returns pairs of label identifier and label value for the anatomy entry.
        /// </summary>
        IReadOnlyList<(string VariableName, string Value)> GetAnatomyVariables(Guid id);
    }
}
