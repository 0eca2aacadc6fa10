/*
 * Supplies enum select options: every value of T is mapped from its integer value to its
 * description and ordered by description. An optional FilterItems hook may edit the dictionary
 * before it is returned.
 */
using Elvavex.Contents;
using Elvavex.Helpers;

namespace Elvavex.Web.Services.Editable;
public class EnumOptions<T> : IEnumOptions, IControlParam where T : Enum, IConvertible
{
    public EnumSelectType EnumSelectType { get; set; } = EnumSelectType.Select;
    public Action<Dictionary<int, string>> FilterItems { get; set; }

    public virtual Dictionary<int, string> GetItems()
    {
        var d = Enum.GetValues(typeof(T)).Cast<T>().Select(it => new { IntValue = it.ToInt32(null), Value = it, Title = ReflectionHelper.GetEnumDescription(it) }).OrderBy(it => it.Title).ToDictionary(it => it.IntValue, it => it.Title);
        FilterItems?.Invoke(d);
        return d;
    }
}
