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
}
