/*
 * Wraps a callback as IHtmlContent, so the HTML is produced only at the moment the content is
 * written. WriteTo hands the writer and encoder to the callback. A null callback writes nothing.
 */
using Microsoft.AspNetCore.Html;
using System;
using System.IO;
using System.Text.Encodings.Web;

namespace Elvavex.Web.Models
{
    public class DelayedContent : IHtmlContent
    {
        Action<TextWriter, HtmlEncoder> action;

        public DelayedContent(Action<TextWriter, HtmlEncoder> action)
        {
            this.action = action;
        }

        public void WriteTo(TextWriter writer, HtmlEncoder encoder)
        {
            action?.Invoke(writer, encoder);
        }
    }
}
