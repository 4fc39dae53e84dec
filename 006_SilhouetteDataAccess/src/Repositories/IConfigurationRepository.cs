/*
 * Reads configuration entries by name, in full or by group, and updates one entry's string value
 * by name.
 */
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IConfigurationRepository
    {
        Configuration GetByName(string name);

        IReadOnlyList<Configuration> GetAll();

        IReadOnlyList<Configuration> GetGroup(ConfigurationConstants.ConfigurationGroup configurationGroup);

        Configuration Update(string name, string value);
    }
}
