namespace Elvavex.Web.Services;

/// <summary>
/// Provides method for initialize newly created blazor admin pages, called from PageService before serving page.
/// </summary>
public interface IModelInitializer
{
    void Initialize(object sender, params object[] modelParams);
}
