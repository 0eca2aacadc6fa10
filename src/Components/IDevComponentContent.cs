/*
 * Marker interfaces for component content; the generic one adds a Model of the given type that can
 * be read and set.
 */
namespace Elvavex.Web.Components {
    /// <summary>
    /// Marks a component content class; ComponentContentService creates it by its parameterless
    /// constructor.
    /// </summary>
    public interface IDevComponentContent {
    }

    public interface IDevComponentContent<TModel> : IDevComponentContent {
        TModel Model { get; set; }
    }
}
