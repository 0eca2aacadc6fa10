using Microsoft.AspNetCore.Mvc.Rendering; 

namespace Elvavex.Web.Services
{
    /// <summary>
    /// Gets the model used to preview a view.
    /// </summary>
    public interface IPreviewModelService
    {
        object GetPreviewModel(ViewContext viewContext);
    }

    /// <summary>
    /// The preview model service of views whose model is TModel (found by MailService by the view's
    /// model type).
    /// </summary>
    public interface IPreviewModelService<TModel> : IPreviewModelService
    {
    }
}
