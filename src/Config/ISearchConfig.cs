namespace Elvavex.Web.Config;

/// <summary>
/// Settings for one search index: the search method, result limits and language.
/// </summary>
public interface ISearchConfig
{
    /// <summary>
    /// The identifier of the index.
    /// </summary>
    string Key { get;  }
    SearchType SearchType { get; set; }
    int MaxResults { get; set; }
    int PageSize { get; set; }
    string Language { get; set; }
}
