using Elvavex.Web.Models.Admin;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvavex.Web.Models
{
    public class EditableContext
    {
        /// <summary>
        /// Cíl objektu pro editaci
        /// </summary>
        public object Target { get; set; }

        /// <summary>
        /// Pokud se vytváří nový objekt
        /// </summary>
        public bool ForCreate { get; set; }

        /// <summary>
        /// Pokud je definován, tak se nastaví jako url instance fieldu v repositáři
        /// </summary>
        public string ModuleKey { get; set; }

        /// <summary>
        /// The site defaults to "base".
        /// </summary>
        public string SiteName { get; set; } = "base";

        public Dictionary<string, object> Tags { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Setters are public but getters are internal, so outside code can register callbacks and
        /// only this assembly invokes them.
        /// </summary>
        public Func<Task> OnRefreshData { internal get; set; }
        public Func<Task<bool>> OnValidate { internal get; set; }

        private Func<IAdminContext> adminContext;

        public EditableContext ParentContext { get; set; }

        /// <summary>
        /// Pokud se jedná o modalni okno hlavniho editace
        /// </summary>
        public IModalWindow ModalWindow { get; set; }

        public EditableContext()
        {
        }

        public EditableContext(object target, string moduleKey = null, bool? forCreate = null,Func<IAdminContext> adminContext = null)
        {
            Target = target;
            // Without an explicit forCreate, a null target means create mode.
            ForCreate = forCreate ?? target == null;
            ModuleKey = moduleKey;
            this.adminContext = adminContext;
        }
               
        /// <summary>
        /// Completes at once when no refresh callback is set.
        /// </summary>
        public Task RefreshDataAsync() => OnRefreshData?.Invoke() ?? Task.CompletedTask;

        /// <summary>
        /// Změní hodnoty targetu, pokud je zadáno refreshUsingEditable, tak se tyto hodnoty obnoví z defaultních hodnot editable objektu
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="refreshUsingEditable"></param>
        /// <returns></returns>
        public T GetTarget<T>(IEditable refreshUsingEditable = null)
        {
            // Refreshes before the cast. The cast throws InvalidCastException when Target is
            // another type.
            if (refreshUsingEditable != null)
                refreshUsingEditable.RefreshTarget(this);

            return (T)Target;
        }

        /// <summary>
        /// Returns null when no factory was given.
        /// </summary>
        public IAdminContext GetAdminContext() => adminContext?.Invoke();

        /// <summary>
        /// Counts as valid when no validation callback is set.
        /// </summary>
        public Task<bool> Validate() => OnValidate?.Invoke() ?? Task.FromResult(true);
    }
}
