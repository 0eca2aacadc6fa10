namespace Elvavex.Web.Models;

/// <summary>
/// Basic interface for protected page models.
/// </summary>
public interface IKeyModel
{
    /// <summary>
    /// Key that identifies the protected page model.
    /// </summary>
    string Key { get; set; }
}
