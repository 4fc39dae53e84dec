/*
 * Copies a sequence of entities into a SQL Server table in one bulk operation. BulkInsertAll takes
 * a connection and transaction from the shared Database instance and reads the destination table
 * name from the entity type's TableAttribute. It then builds an in-memory DataTable whose columns
 * mirror the type's public properties that EventTypeFilter keeps, adds one row per entity with
 * nulls turned into DBNull by GetPropertyValue, and sends the table with SqlBulkCopy under the
 * wrapper's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using System.Diagnostics;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    ///   BulkInsert for Microsoft SqlServer
    /// </summary>
    public static class BulkInsertHelper
    {
        /// <summary>
        /// Bulk insert object into database
        /// </summary>
        /// <typeparam name="T">Class type</typeparam>
        /// <param name="entities">entity collection</param>
        public static void BulkInsertAll<T>(IEnumerable<T> entities)
        {
            using (var wrapper = Database.Instance.GetConnection())
            {
                var connection = wrapper.Connection;

                // With no connection the method returns without inserting anything and without
                // raising an error.
                if (connection == null)
                {
                    return;
                }

                // get class type
                var entityType = typeof(T);

                // CheckConstraints makes the server enforce table constraints during the copy, and
                // KeepNulls writes nulls as NULL instead of applying column defaults.
                var bulkCopyOptions = SqlBulkCopyOptions.CheckConstraints | SqlBulkCopyOptions.KeepNulls;

                // Single() throws unless the type carries exactly one TableAttribute, and that
                // attribute's Name is the destination table.
                var tableAttribute = (TableAttribute)entityType.GetCustomAttributes(typeof(TableAttribute), false).Single();

                var sqlBulkCopy =
                    new SqlBulkCopy(connection, bulkCopyOptions, wrapper.Transaction)
                    {
                        DestinationTableName = tableAttribute.Name
                    };

                // select all writable properties of class except LINQ relations
                var entityProperties = entityType.GetProperties()
                                                 .Where(EventTypeFilter)
                                                 .ToArray();

                // No column mappings are set, so SqlBulkCopy matches these columns to the
                // destination table by position, and row values below must follow the same
                // property order.
                using (var dataTable = new DataTable())
                {
                    // prepare table columns
                    foreach (var property in entityProperties)
                    {
                        var propertyType = property.PropertyType;

                        // if property type is nullable
                        if (propertyType.IsGenericType && (propertyType.GetGenericTypeDefinition() == typeof(Nullable<>)))
                        {
                            // get underlying type
                            propertyType = Nullable.GetUnderlyingType(propertyType);
                        }

                        dataTable.Columns.Add(new DataColumn(property.Name, propertyType));
                    }

                    // fill data in prepared table
                    foreach (var entity in entities)
                    {
                        // Each entity becomes one row whose values are read by reflection in
                        // column order; an empty sequence gives an empty table that is still
                        // written.
                        dataTable.Rows.Add(entityProperties.Select(
                            property => GetPropertyValue(
                                property.GetValue(entity, null))).ToArray()
                            );
                    }

                    // send it to the server
                    sqlBulkCopy.WriteToServer(dataTable);
                }
            }
        }

        /// <summary>
        /// Keeps properties with no AssociationAttribute and associations that are not the
        /// foreign-key side; foreign-key association properties get no column.
        /// </summary>
        private static bool EventTypeFilter(PropertyInfo p)
        {
            var attribute = Attribute.GetCustomAttribute(p,
                typeof(AssociationAttribute)) as AssociationAttribute;

            if (attribute == null) return true;
            return !attribute.IsForeignKey;
        }

        private static object GetPropertyValue(object o)
        {
            // Null property values become DBNull.Value, which the KeepNulls option writes as SQL
            // NULL.
            return o ?? DBNull.Value;
        }
    }
}
