/*
 * User with an email address, a user name, a normalized user name and a full name.
 */
namespace Elvavex.Web.Models;
public interface IUser
{
    public string Email { get; set; }
    public string UserName { get; set; }

    public string FullName { get; set; }
    public string NormalizedUserName { get; }
}
