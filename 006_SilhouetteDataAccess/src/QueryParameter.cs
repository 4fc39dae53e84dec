/*
 * Pairs a query value with whether it should match by equality or inequality; equality is the
 * default.
 */
namespace Silhouette.DataAccess
{
  public sealed class QueryParameter<T>
  {
    public QueryParameter(T value, bool isEqual = true)
    {
      this.Value = value;
      this.IsEqual = isEqual;
    }

    public T Value { get; }

    public bool IsEqual { get; }

    public bool IsNotEqual
    {
      get { return !this.IsEqual; }
    }
  }
}
