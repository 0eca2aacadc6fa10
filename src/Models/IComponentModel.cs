/*
 * Model that can report whether it holds no content.
 */
namespace Elvavex.Web.Models;

public interface IComponentModel
{
    bool IsEmpty { get; }
}
