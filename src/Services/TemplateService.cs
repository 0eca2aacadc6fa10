/*
 * Renders a named template of a site to a string, building its model from a type name and one
 * parameter string. Content types given a parameter are loaded by UUID from the site's repository,
 * and other types are created through their parameterless constructor. Any model implementing
 * IModelInitializer then receives this service and the raw parameter string. The finished model,
 * or null when no type name is given, goes to the view render service.
 */
using Elvavex.Contents;
using Elvavex.Contents.Attributes;
using Elvavex.Contents.Serializators;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.AspNetCore.StaticFiles;

namespace Elvavex.Web.Services
{
    public class TemplateService
    {
        private IViewRenderService viewRenderService;

        public TemplateService(IViewRenderService viewRenderService)
        {
            this.viewRenderService = viewRenderService;
        }

        public async Task<string> RenderTemplate(string siteName, string templateName, string modelTypeName, string modelParams)
        {
            var site = new Site(siteName).AsActual(false);

            object? model = null;
            if (!string.IsNullOrEmpty(modelTypeName))
            {
                // An unknown type name throws instead of rendering the template without a model.
                var modelT = ReflectionHelper.FindType(modelTypeName, true);
                if (modelT == null)
                    throw new Exception($"Type '{modelTypeName}' was not found.");

                if (typeof(ContentBase).IsAssignableFrom(modelT) && !string.IsNullOrEmpty(modelParams))
                {
                    using (var context = RepositoryDbContext.Create(site.Repository))
                    {
                        object[] args = [];

                        // A value such as "a;b" is rejected, while "abc" becomes the single
                        // argument to GetByUUID.
                        if (modelParams.Contains(';'))
                        {
                            throw new NotSupportedException("Multiple model parameters are not supported.");
                        }
                        else
                            args = [modelParams];

                        // The generic GetByUUID is called by reflection because the model type is
                        // known only at run time; the context is disposed right after the lookup.
                        model = ReflectionHelper.InvokeGeneric(context.GetType(), context, [modelT], "GetByUUID", ref args);
                    }
                }
                else
                    model = Activator.CreateInstance(modelT);

                // Runs for loaded content as well as for constructed models, both receiving the
                // same parameter string.
                if (model is IModelInitializer initializer)
                    initializer.Initialize(this, modelParams);
            }

            return await viewRenderService.RenderToStringAsync(siteName, templateName, model);
        }
    }
}
