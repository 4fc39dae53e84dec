/*
 * Reads anatomy entries and turns one entry's ancestry into named template variables.
 * GetAnatomyVariables starts at the given id and follows parent ids upward. It stops at an empty
 * or missing parent or a row that cannot be loaded. Each level is mapped to a variable name, so
 * results run from the given entry toward the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public class AnatomyRepository : IAnatomyRepository
    {
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AnatomyRepository));

        public IReadOnlyList<Anatomy> GetAll()
        {
            // Passes every item returned by Anatomy.Select through Anatomy.Load and collects the
            // results into a list.
            return Anatomy.Select().Select(Anatomy.Load).ToList();
        }

        public bool HasChildren(Guid id)
        {
            return Anatomy.HasChildren(id);
        }

        public Anatomy Get(Guid id)
        {
            return Anatomy.Load(id);
        }

        public IReadOnlyList<(string VariableName, string Value)> GetAnatomyVariables(Guid id)
        {
            var results = new List<(string VariableName, string Value)>();

            Guid? current = id;
            // A null or Guid.Empty id ends the walk, so passing Guid.Empty returns an empty list.
            while (current.HasValue && current != Guid.Empty)
            {
                var row = Anatomy.GetAnatomy(current.Value, false);
                if (row == null)
                {
                    break;
                }

                // Rows whose level has no mapping are logged by MapLevelToVariable and left out of
                // the results, but the walk continues to their parent.
                var variableName = MapLevelToVariable(row.level);
                if (variableName != null)
                {
                    results.Add((variableName, row.text));
                }

                current = row.parentId;
            }

            return results;
        }

        /// <summary>
        /// Levels 0 to 3 map to fixed variable names; any other level returns null after a warning.
        /// </summary>
        static string MapLevelToVariable(int level)
        {
            switch (level)
            {
                case 0: return "_anatomy_group";
                case 1: return "_anatomy_grossdivision";
                case 2: return "_anatomy_handedness";
                case 3: return "_anatomy_region";
                default:
                    Log.WarnFormat("Unknown anatomy level {0}", level);
                    return null;
            }
        }
    }
}
