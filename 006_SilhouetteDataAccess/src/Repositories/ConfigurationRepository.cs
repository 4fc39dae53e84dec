/*
 * Looks up configuration rows by name, by group or all at once, and updates a row's value, passing
 * each call through to the Configuration domain type.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
	public class ConfigurationRepository : IConfigurationRepository
	{
		public Configuration GetByName(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			return Configuration.GetByName(name);
		}

		public IReadOnlyList<Configuration> GetGroup(ConfigurationConstants.ConfigurationGroup configurationGroup)
		{
			return Configuration.Select(configurationGroup.Value);
		}

		public IReadOnlyList<Configuration> GetAll()
		{
			return Configuration.Select();
		}

		/// <summary>
		/// Updates a configuration value
		/// </summary>
		/// <param name="name">Configuration name</param>
		/// <param name="value">The updated configuration value</param>
		public Configuration Update(string name, string value)
		{
			// GetByName throws ArgumentNullException for a null or empty name before any lookup.
			// An unknown name throws InvalidOperationException.
			var row = GetByName(name);
			if (row == null)
			{
				throw new InvalidOperationException("Unable to find configuration '" + name + "'");
			}
			// A null value is stored as an empty string.
			row.Value = value ?? string.Empty;
			row.Save();
			return row;
		}
	}
}
