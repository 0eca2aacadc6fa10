/*
 * Builds an admin page that shows a grid of TContent items, configured from the registered
 * IEditable<TContent>. The constructor fills a shared PageContext with the module key, the
 * editable and itself as control interface. It then takes the grid title from the editable's
 * options and adds the new and delete buttons those options allow. Body renders GridAdminPage and
 * captures the rendered instance; Head, the button actions and Refresh act through that instance
 * once it exists, while SetSort before the first render only stores the sort in the options.
 */
using Elvavex.Authentication;
using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Elvavex.Web.Services;

public class ContentGridAdminPageService<TContent> : IAdminPageService, IKeyService<string>, IControlInterface where TContent : ContentBase
{
    protected GridAdminPage<TContent>? gridAdminPage;
    protected PageAdminOptions<TContent> options;
    protected IElvavexAuthService? authService { get; set; }

    public IEditable<TContent> Editable { get; private set; }
    public AdminPageContext PageContext { get; set; }
    public RenderFragment? Head { get; set; }
    public RenderFragment? Body { get; set; }
    public ContentGridAdminPageService(IServiceProvider p, string dependencyKey, string moduleKey) : this(p, dependencyKey, new PageAdminOptions<TContent>() { ModuleKey = moduleKey})
    {
    }

    public virtual int Priority { get; set; } = 1;

    public ContentGridAdminPageService(IServiceProvider p, string dependencyKey, PageAdminOptions<TContent>? options = null)
    {
        // Reassigning the parameter as well makes the closures and PageContext below use the
        // non-null options; with no options a default instance is used.
        this.options = options = options ?? new PageAdminOptions<TContent>();
        _DependencyKey = dependencyKey;
        // The editable is required, and resolution throws if none is registered; the auth service
        // is optional and may stay null.
        this.Editable = p.GetRequiredService<IEditable<TContent>>();
        authService = p.GetService<IElvavexAuthService>();
        PageContext = new AdminPageContext(() => authService)
        {
            ModuleKey = options.ModuleKey,
            Editable = this.Editable,
            ControlInterface = this
        };
        if (this.Editable != null)
        {
            // The EditableContext reads PageContext through a delegate, so it sees the context as
            // it stands when read.
            var eo = this.Editable.GetOptions(new EditableContext(null, options.ModuleKey, false, ()=> PageContext));
            PageContext.PageTitle = eo.GridTitle;
            if (eo.AllowPopupCreate)
                PageContext.Buttons.Add("new", GetCreateButton());
            if (eo.AllowDelete)
                PageContext.Buttons.Add("delete", GetDeleteButton());
        }
        this.Head = (RenderTreeBuilder builder) =>
        {
            // Before the grid page has rendered the captured reference is null, and the head
            // renders nothing.
            gridAdminPage?.RenderHead(this)?.Invoke(builder);
        };
        this.Body = (RenderTreeBuilder builder) =>
        {
            builder.OpenComponent<GridAdminPage<TContent>>(0);
            builder.AddAttribute(1, nameof(AdminPageBase.PageContext), PageContext);
            builder.AddAttribute(2, nameof(GridAdminPage<TContent>.Options), options);
            builder.AddComponentReferenceCapture(3, c => gridAdminPage = (GridAdminPage<TContent>)c);
            builder.CloseComponent();
        };
    }

    public virtual AdminPageButton GetCreateButton()
    {
        return new AdminPageButton()
        {
            Order = 10,
            Title = "Nový záznam",
            Icon = ElvavexWebIcons.NewFile,
            Action = (AdminPageContext context) => gridAdminPage?.CreateNew(),
        };
    }

    /// <summary>
    /// Enabled only when exactly one item is selected; with no selection list, Count() yields null,
    /// which is not 1.
    /// </summary>
    public virtual AdminPageButton GetEditButton()
    {
        return new AdminPageButton()
        {
            Order = 20,
            Title = "Upravit záznam",
            Icon = ElvavexWebIcons.Edit,
            Action = (AdminPageContext context) => gridAdminPage?.EditSelected(),
            Enabled = (AdminPageContext context) => context.SelectedItems?.Count() == 1,
        };
    }

    /// <summary>
    /// Visible only while at least one item is selected; a null selection hides it.
    /// </summary>
    public virtual AdminPageButton GetDeleteButton()
    {
        return new AdminPageButton()
        {
            Order = 30,
            Title = "Smazat záznamy",
            Icon = ElvavexWebIcons.Delete,
            Action = (AdminPageContext context) => gridAdminPage?.DeleteSelected(),
            Visible = (AdminPageContext context) => context.SelectedItems?.Any() ?? false,
        };
    }
    public int CompareKey(string compareTo)
    {
        return _DependencyKey.CompareTo(compareTo);
    }

    public string _DependencyKey { get; private set; }

    public DevContentGrid<TContent>? ActiveGrid { get; set; }

    /// <summary>
    /// Requires the grid page to have rendered, because before that the captured reference is null.
    /// </summary>
    public Task Refresh() => gridAdminPage!.grid.RefreshAsync();

    /// <summary>
    /// Before the first render, the sort becomes the options' InitialSort, which the grid receives
    /// through its Options attribute; after it, the live grid is sorted directly.
    /// </summary>
    public async Task SetSort<T>(Expression<Func<T, object?>> property, ListSortDirection direction)
    {
        if (gridAdminPage == null)
            options.InitialSort = new Tuple<string, ListSortDirection>(ReflectionHelper.GetPropertyName(property), direction);
        else
            await gridAdminPage.grid.Sort(ReflectionHelper.GetPropertyName(property), direction);
    }

    public string[] RequestParameters { get; set; }
}
#nullable restore
