/*
 * Holds a record's plain Name and Description columns; SetProperties copies both arguments in as
 * given.
 */
using CsvHelper.Configuration.Attributes;

namespace Silhouette.Api.Admin
{
    public class CommonColumnsCsv
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public void SetProperties(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }
}
