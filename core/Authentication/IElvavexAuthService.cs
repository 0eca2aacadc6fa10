using System.Threading.Tasks;

namespace Elvavex.Authentication
{
    /// <summary>
    /// Login state and user management of the current request.
    /// </summary>
    public interface IElvavexAuthService
    {
        bool IsLogged();

        bool IsAdmin();

        bool IsSysadmin();

        string LoggedUsername();

        Task<bool> LoginAsync(string userName, string password);

        Task LogoutAsync();

        Task CreateUserAsync(string userName, string email, string name, string password, bool admin, params string[] roleNames);
    }
}
