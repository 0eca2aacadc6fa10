/*
 * Holds the callbacks a multi-object editor grid uses to get fields, create items and load data
 * for items of type T, plus two obsolete argument classes for data loading.
 */
using System.ComponentModel;
using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Web.Models;

namespace Elvavex.Web.Services.Editable;

public class MultiObjectEditorOptions<T> : IControlParam, IMultiObjectEditorOptions
{
	public Func<IEditable<T>, IEnumerable<EditableFieldInfo>> OnGetFields { get; set; }

	/// <summary>
	/// The callback receives the editable and a T, and returns the item to add.
	/// </summary>
	public Func<IEditable<T>, T, T> OnNewItem { get; set; }


	/// <summary>
	/// For ContentBase types this returns the runtime type of the instance that
	/// ContentBase.Create&lt;T&gt; builds, which can differ from T. Other types return T itself.
	/// </summary>
	public Type GetItemType () {
		if (typeof(T).IsAssignableTo(typeof(ContentBase)))
			return ContentBase.Create<T>().GetType();

		return typeof(T);
	}

	/// <summary>
	/// Method to provide data for multi-object editor grid control.
	/// </summary>
	public Func<GetDataContext<T>, Task<IEnumerable<T>>> OnGetData { get; set; }
}



/// <summary>
/// Obsolete, use GetDataContext<T> instead. 
/// </summary>
/// <typeparam name="T"></typeparam>
[Obsolete("Use GetDataContext<T> instead.")]
public class GetDataEventArgs<T>
{
	public IEnumerable<T> Items { get; set; }
	public int Page { get; set; }
	public int PageSize { get; set; }
	public IPropertyAccessor<T> Sort { get; set; }
	public ListSortDirection Direction { get; set; }
	public string Filter { get; set; }
	public T Parent { get; set; }
}

[Obsolete("Use GetDataContext<T> instead.")]
public class GetContentDataEventArgs<T> : GetDataEventArgs<T> where T : ContentBase
{
	public IQueryable<T> Query { get; set; }
	public Elvavex.Contents.RepositoryDbContext Context { get; set; }

}
