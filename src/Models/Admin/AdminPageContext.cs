/*
 * Carries the state an admin page shares with its buttons and editable: titles, buttons by key and
 * the currently selected items.
 */
using Elvavex.Authentication;
using System;
using System.Collections.Generic;

namespace Elvavex.Web.Models.Admin
{
   public class AdminPageContext : IAdminContext
   {
      /// <summary>
      /// Keeps the factory rather than a service instance, so each AuthService() call, as in
      /// FrontSeoEditable, asks the factory again.
      /// </summary>
      public AdminPageContext(Func<IElvavexAuthService> getAuthService)
      {
         AuthService = getAuthService;
      }
      public string PageTitle { get; set; }
      public string ModuleKey { get; set; }
      public IEditable Editable { get; set; }
      public IControlInterface ControlInterface { get; set; }      
      public Dictionary<string, IAdminPageButton> Buttons { get; } = new Dictionary<string, IAdminPageButton>();
      public List<object> SelectedItems { get; set; } = new List<object>();
      public Func<IElvavexAuthService> AuthService { get; private set; }
   }
}
