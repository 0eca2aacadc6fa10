namespace Elvavex.Web.Components {
    public interface IDevComponentContent<TModel> : IDevComponentContent {
        TModel Model { get; set; }
    }
}
