namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// Whether a column created or altered by an upgrade step must hold a value; each stands for
    /// the "required" flag of CreateColumn and AlterColumn.
    /// </summary>
    public static class TableColumnNull
    {
        public const bool NotNullable = true;

        public const bool Nullable = false;
    }
}
