/*
 * Async check of a field value against its target, with error and success messages.
 */
using System.Threading.Tasks;

namespace Elvavex.Web.Models
{
    public interface IValidation
    {
        Task<bool> Validate(EditableFieldInfo field, object value, object target);
        public string ErrorMessage { get; set; }
        public string SuccessMessage { get; set; }
    }
}
