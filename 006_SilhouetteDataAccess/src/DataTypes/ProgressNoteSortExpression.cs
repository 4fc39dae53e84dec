/*
 * Pairs a progress note sort field with its sort direction.
 */
namespace Silhouette.DataAccess.DataTypes
{
    public struct ProgressNoteSortExpression
    {
        public ProgressNoteSortFieldType FieldType;

        public SortDirection SortDirection;
    }
}
