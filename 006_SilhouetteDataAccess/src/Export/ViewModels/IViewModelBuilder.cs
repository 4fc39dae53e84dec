/*
 * One call producing an untyped object, steered by a single flag.
 */
namespace Silhouette.DataAccess.Export.ViewModels
{
    public interface IViewModelBuilder
    {
        object Build(bool madcap);
    }
}
