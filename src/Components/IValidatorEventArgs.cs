/*
 * Validation event data: the value checked, a nullable validity flag, error text and affected
 * member names.
 */
using System.Collections.Generic;

namespace Elvavex.Web.Components
{
    public interface IValidatorEventArgs
    {
        object Value { get; }
        bool? Valid { get; set; }
        string ErrorText { get; set; }
        IEnumerable<string> MemberNames { get; set; }
    }
}
