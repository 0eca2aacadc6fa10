/*
 * Describes an admin page toolbar button whose enabled state, visibility and action are delegates
 * evaluated against the shared AdminPageContext; the page itself renders it.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvavex.Web.Models.Admin
{
    public class AdminPageButton : IAdminPageButton
   {
      public string Title { get; set; }
      public object Icon { get; set; }
      public int Order { get; set; }
      public Func<AdminPageContext, bool> Enabled { get; set; }
      public Func<AdminPageContext, bool> Visible { get; set; }
      public Func<AdminPageContext, Task> Action { get; set; }

      /// <summary>
      /// The page must implement IGridAdminPage, otherwise the cast throws InvalidCastException.
      /// </summary>
      public RenderFragment<AdminPageContext> Render(object page, string key)
      {
         return ((IGridAdminPage)page).RenderButton(key, this);
      }
   }
   public class AdminPageSelectButton : AdminPageButton
   {
      /// <summary>
      /// Hides the base Action with one that also receives the chosen value; code holding an
      /// AdminPageButton reference sees only the base delegate.
      /// </summary>
      public Func<AdminPageContext, object, Task> Action { get; set; }
      public List<Tuple<string, object>> SelectValues { get; set; } = new List<Tuple<string, object>>();
   }
}
