/*
 * Supports data-grid screens with repository queries, modal edit and delete dialogs, and default
 * grid options. GetRepositoryData opens a repository context and builds the query in a fixed
 * order: base set, then parent filter, then custom query, then sorting. It returns either the
 * whole result or one page. Edit and Delete open dialogs through the modal service and change
 * stored data only after the user confirms. CreateOptions takes registered options from the
 * service provider or falls back to built-in defaults.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection.PortableExecutable;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Elvavex.AspNetCore.Routing;
using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Data;
using Elvavex.Generic;
using Elvavex.Helpers;
using Elvavex.Logging;
using Elvavex.Persistency;
using Elvavex.Web.Components;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Serilog;

namespace Elvavex.Web.Services;

public class DevGridService
{
    private IModalService modalService;
    private IServiceProvider serviceProvider;
    public DevGridService(IModalService modalService, IServiceProvider serviceProvider)
    {
        this.modalService = modalService;
        this.serviceProvider = serviceProvider;
    }

    /// <summary>
    /// The result is an expression, so it can be used in a query. Without a parent it matches root
    /// items whose ParentUUID is null or empty; otherwise it matches items whose ParentUUID equals
    /// the parent's UUID.
    /// </summary>
    public Expression<Func<T, bool>> ParentFilter<T>(T? parent) where T: ContentBase
    {
        return it
        => parent == null
            ? String.IsNullOrEmpty(it.ParentUUID)
            : it.ParentUUID == parent.UUID;
    }

    /// <summary>
    /// Any exception raised while building or running the query is shown in a modal with its stack
    /// trace, and the caller gets an empty sequence instead of the error.
    /// </summary>
    public virtual async Task<IEnumerable<T>> GetRepositoryData<T>(GetDataContext<T> dataCtx) where T: class
    {
        try
        {
            // When no repository name is set, the "base" repository is used; the context is
            // disposed when the method returns.
            using var ctx = RepositoryDbContext.Create(dataCtx.RepositoryName ?? "base");

            // When CustomizeSet is supplied, its query replaces the default set for T entirely.
            var query = dataCtx?.CustomizeSet?.Invoke(ctx) ?? ctx.Set<T>().AsQueryable();
            
            // The parent filter is applied before CustomQuery, so the custom query only sees rows
            // under that parent.
            if (dataCtx.ParentFilter != null)
                query = query.Where(dataCtx.ParentFilter);
            if (dataCtx.CustomQuery != null)
                query = dataCtx.CustomQuery(query, ctx);
          
                
            // Sorting comes after CustomQuery, so this ordering replaces any order the custom
            // query set. A column's own sort wins over its property.
            var customSorted = dataCtx.Sort == null ? null : CustomSort(query, ctx, dataCtx.Sort, dataCtx.Direction);
            if (customSorted != null)
                query = customSorted;
            else if (dataCtx.Sort?.Property != null)
            {
                query = dataCtx.Direction == ListSortDirection.Ascending ? query.OrderBy(dataCtx.Sort.Property) : query.OrderByDescending(dataCtx.Sort.Property);
            }
            var sql = query.ToQueryString();
            sql.ToString();
            // A PageSize of zero loads the whole result. Any other value returns only the
            // requested page; the children of a tree row start at their first page.
            return dataCtx.PageSize==0 ? query.ToList() : new PagedList<T>(query, dataCtx.Parent == null ? dataCtx.Page : 0, dataCtx.PageSize);

        }
        catch (Exception e)
        {
            await modalService.ShowExceptionAsync(e, showStacktrace: true);
            return new T[0].AsQueryable();
        }
    }

    /// <summary>
    /// Returns null unless the sort accessor is a DevGridColumn with its own CustomSort; null tells
    /// GetRepositoryData to order by the accessor's property instead.
    /// </summary>
    public virtual IQueryable<T>? CustomSort<T>(IQueryable<T> query, DbContext ctx, IPropertyAccessor<T> sort, ListSortDirection direction)
    {

        if (sort is DevGridColumn<T> gc && gc.CustomSort != null) return gc.CustomSort(query, ctx, direction);
        return null;
    }

    /// <summary>
    /// Marked obsolete as an error, so any call to this overload fails to compile.
    /// </summary>
    [Obsolete("Use get GetRepositoryData", true)]
    public virtual Func<GetDataContext<T>, Task<IEnumerable<T>>> GetContentDataFunc<T>(DevContentGrid<T> grid, Func<DbContext, IQueryable<T>>? customizeSet = null) where T : ContentBase
        => GetContentDataFunc(grid.CustomFilter, CustomSort, grid.RepositoryName.IsNullOrEmpty("base"), customizeSet: customizeSet);
   

    [Obsolete("Use get GetRepositoryData", true)]
    public virtual Func<GetDataContext<T>, Task<IEnumerable<T>>> GetContentDataFunc<T>(Func<IQueryable<T>, DbContext, IQueryable<T>>? customFilter, Func<IQueryable<T>, DbContext, IPropertyAccessor<T>, ListSortDirection, IQueryable<T>>? customsort, string repositoryName, Func<DbContext, IQueryable<T>>? customizeSet = null) where T : class
        => new Func<GetDataContext<T>, Task<IEnumerable<T>>>( async dataCtx =>
            {
                customFilter ??= (q, ctx) => q;
                var custom  = customFilter;
                // When a tree parent is given, rows are narrowed to that parent's children by
                // casting through object to ContentBase, since T is only constrained to class
                // here.
                if (dataCtx.Parent != null) custom = (q, ctx) => customFilter(q, ctx).Where(it => ((ContentBase)(Object)it).ParentUUID == ((ContentBase)(Object)dataCtx.Parent).UUID);
                if (customsort != null)
                {
                    var customCustom = custom;
                    var prevCustom = dataCtx.CustomQuery;
                    // The replacement query runs any earlier CustomQuery, then the filter, then
                    // the custom sort.
                    dataCtx.CustomQuery = (q, ctx) =>
                    {
                        if (prevCustom != null) q = prevCustom(q, ctx);
                        var withCustomFilter = customCustom(q, ctx);
                        var result = customsort(withCustomFilter, ctx, dataCtx.Sort, dataCtx.Direction);
                        // Clearing Sort after a custom ordering makes GetRepositoryData skip its
                        // own sorting step, so this ordering is not replaced.
                        if (result != null) dataCtx.Sort = null;
                        return result ?? withCustomFilter;
                    };
                }
                return await GetRepositoryData(dataCtx);
            }
        );



    /// <summary>
    /// The dialog callback receives whether the user confirmed and the edited model. afterClose
    /// runs in both cases, and the callback always returns true.
    /// </summary>
    public async Task Edit<T>(T model, Func<T, Task>? afterClose = null, string? title = null) 
    {
        title = title ?? "Upravit " + model.GetType().Name;

        await modalService.EditableAsync<T>(title, null, new EditableContext(model!),
            async (b,m) =>
            {
                if (b)
                {
                    switch (model)
                    {
                        case ContentBase cb:
                            PersistableHelper.Save(cb);
                            break;
                        case IPersistable p:
                            PersistableHelper.Save(p);
                            break;
                        default:
                            throw new NotImplementedException();
                    }

                }

                if (afterClose != null) await afterClose(m);
                return true;
            }
        );
    }

    public async Task Delete<T>(EditableContext context, Func<Task>? afterSave = null, string? message = null, string? title = null)
    {
        // An IEditable<T> registration is optional. When one exists, it supplies the delete
        // confirmation text through its options; otherwise a generic message naming the model's
        // type is used.
        Web.Models.IEditable<T>? editable = Environment.GetService<Web.Models.IEditable<T>>(null, false);
        T model = context.GetTarget<T>();
        if (String.IsNullOrEmpty(message))
        {
            if (editable != null)
            {
                EditableOptions opts = editable.GetOptions(context);
                message = opts.GetDeleteConfirm(context);
            }
            else
                message = "Opravdu chcete smazat " + model.GetType().Name;
        }

        title = title ?? "Potvrdit smazání";

        await modalService.ShowConfirmAsync(
            title, message, async b =>
            {
                // Deletion happens only on Yes, and afterSave runs only after a deletion. Models
                // that are not IPersistable throw at this point.
                if (b == ModalButtonType.Yes)
                {
                    switch (model)
                    {
                        case IPersistable p:
                            PersistableHelper.DeleteDescendant(p);
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                    if (afterSave != null) await afterSave();
                }

                return true;
            });
    }

    public virtual PageAdminOptions<T> CreateOptions<T>()
    {
        // Options registered in the service provider take precedence. Otherwise each call gets a
        // new instance with 100 rows per page and classic paging.
        PageAdminOptions<T> result = serviceProvider.GetService(typeof(PageAdminOptions<T>)) as PageAdminOptions<T>
                                     ??
                                     new PageAdminOptions<T>
                                     {
                                         PageSize = 100,
                                         PagingType = GridPaging.Paging
                                     };
        return result;
    }
}

public class EditableServiceOptions
{
    /// <summary>
    /// Defaults to true unless a caller sets it otherwise.
    /// </summary>
    public bool AutoSave { get; set; } = true;
}
