
/*
 * Declares an empty public class with no members or behavior.
 */
namespace Silhouette.DataAccess.Framework
{
    public class RowDataBase
    {
        
    }
}
