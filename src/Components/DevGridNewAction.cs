/*
 * Provides a grid action that creates a new record. The caller's OnInit factory builds the item,
 * and a modal editor shows it. On confirmation the item is saved and the grid reloads.
 */
using Elvavex.IO;
using Elvavex.Contents;
using Elvavex.Forms;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;
using static Elvavex.Helpers.PersistableHelper;


namespace Elvavex.Web.Components
{
    public class DevGridNewAction<TItem> : DevGridAction<TItem> where TItem : class, IPersistable
    {
        [Inject]
        private IModalService modalService { get; set; }

        [Parameter]
        public Func<TItem> OnInit { get; set; }

        [Parameter]
        public string ModalTitle { get; set; }

        public DevGridNewAction()
            : base()
        {
            // Both titles get the same fixed default; parameters passed by the caller overwrite
            // them after construction.
            Title = ModalTitle = "Nový záznam";
            OnAction = onAction;
        }

        protected async Task onAction(DevGrid<TItem> g)
        {
            // OnInit must be supplied, and it sets the new item's starting values.
            TItem m = OnInit();
            await modalService.EditableAsync<TItem>(ModalTitle, null, new EditableContext(m, null, null, null), async (b, model) => {
                if (b)
                {
                    // Saving and refreshing happen only when the modal reports confirmation; the
                    // callback returns true in both cases.
                    model.Save();
                    await g.RefreshAsync(true);
                }
                return true;
            });
        }
    }
}
