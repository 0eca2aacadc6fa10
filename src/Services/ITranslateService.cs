using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    /// <summary>
    /// Machine translation of a text or HTML content between two languages.
    /// </summary>
    public interface ITranslateService
    {
        Task<string> TranslateAsync(string content, string fromLanguage, string toLanguage, bool html);
    }
}
