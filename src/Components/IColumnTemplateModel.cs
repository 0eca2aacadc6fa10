/*
 * Lets a column template hand out its row item as a requested class type.
 */
namespace Elvavex.Web.Components {
    public interface IColumnTemplateModel {
        T GetItem<T>() where T : class;
    }
}
