/*
 * Supplies the HTML editor implementation. Each call creates a fresh instance of the type
 * configured in the options, and falls back to the TinyMce4 implementation when the options, their
 * value or the type is null. HtmlEditorImplementationArgs carries the callbacks for reading the
 * value, reporting a changed value and closing.
 */
using Elvavex.Sites;
using Elvavex.Web.Config;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    public class HtmlEditorServiceOptions
    {
        public Type Implementation { get; set; }
    }

    public class HtmlEditorImplementationArgs
    {
        public bool InlineEditor { get; set; } = true;
        public Func<string> GetValue { get; set; }
        public Func<string, Task> OnValueChanged { get; set; }
        public Func<bool, Task> OnClose { get; set; }
        public HtmlEditorType EditorType { get; set; }
        public bool ExternalButtons { get; set; }
    }

    public class HtmlEditorService
    {
        private IOptions<HtmlEditorServiceOptions> options;

        public HtmlEditorService(IOptions<HtmlEditorServiceOptions> options, FrontHtmlService frontHtmlService)
        {
            this.options = options;
        }

        public virtual IHtmlEditorImplementation GetEditorImplementation()
        {
            // Activator.CreateInstance(Type) needs a public parameterless constructor on the
            // configured type.
            return (IHtmlEditorImplementation)Activator.CreateInstance(options?.Value?.Implementation ?? typeof(Elvavex.Web.Components.TinyMce4HtmlEditor.Implementation));
        }

        /// <summary>
        /// The site argument is not used, so every site gets the same placeholder text.
        /// </summary>
        public string GetEmptyText(Site site) => emptyText;

        static string emptyText = "Sem vložte Váš text...";
    }
}
