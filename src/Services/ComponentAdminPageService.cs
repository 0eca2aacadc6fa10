/*
 * Wraps any Blazor component T as an admin page identified by a string key. Body renders T and,
 * only when T derives from AdminPageBase, passes it the shared PageContext and the
 * RequestParameters read at render time, then keeps a reference to the rendered instance. Head
 * returns an explicitly set fragment first, otherwise asks that rendered instance, so it stays
 * null until the body has rendered.
 */
using Elvavex.Common;
using Microsoft.AspNetCore.Components;
using System;
using System.Reflection;
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Models.Admin;
using Elvavex.Authentication;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.Web.Services;

public class ComponentAdminPageService<T> : IAdminPageService, IKeyService<string> where T : ComponentBase
{
    protected RenderFragment? head = null;
    protected AdminPageBase? adminPage = null;

    /// <summary>
    /// Given by the registration (a plain service gets no [Inject]); PageContext reads it through a
    /// delegate.
    /// </summary>
    protected IElvavexAuthService? authService { get; set; }


    public virtual int Priority { get; set; } = 1;
    public string _DependencyKey { get; private set; }

    public AdminPageContext PageContext { get; set; }

    public ComponentAdminPageService(string key, string pageTitle, IElvavexAuthService? authService = null)
    {
        _DependencyKey = key;
        this.authService = authService;
        // The lambda captures the constructor parameter, which shadows the property, so later
        // assignments to the authService property do not reach PageContext.
        PageContext = new AdminPageContext(() => authService) { PageTitle = pageTitle };
        this.Body = (RenderTreeBuilder b) =>
        {
            b.OpenComponent<T>(1);
            if (typeof(AdminPageBase).IsAssignableFrom(typeof(T)))
            {
                b.AddAttribute(2, nameof(AdminPageBase.PageContext), PageContext);
                b.AddAttribute(3, nameof(AdminPageBase.RequestParameters), RequestParameters);
                b.AddComponentReferenceCapture(4, (component) =>
                {
                    adminPage = component as AdminPageBase;
                });
            }
            b.CloseComponent();
        };
    }

    public int CompareKey(string compareTo)
    {
        // Orders keys with string.CompareTo, which is culture-sensitive.
        return _DependencyKey.CompareTo(compareTo);
    }

    public string[] RequestParameters { get; set; }
    public RenderFragment? Head 
    { 
        get
        {
            if (head != null) return head;
            if (adminPage != null) return adminPage.GetHead();
            return null;
        }
        set
        {
            this.head = value;
        }
    }
    public RenderFragment? Body { get; set; }
}
