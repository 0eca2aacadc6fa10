using Elvavex.Contents;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvavex.Web.Models
{
    /// <summary>
    /// Objekt, který je editovatelný v administraci
    /// </summary>
    public interface IEditable
    {
        /// <summary>
        /// Metoda, která vratí informace pro editor
        /// </summary>
        /// <returns></returns>
        IEnumerable<EditableFieldInfo> GetFields(EditableContext context);

        /// <summary>
        /// Vrátí globální nastavení pro editaci objektu
        /// </summary>
        /// <returns></returns>
        EditableOptions GetOptions(EditableContext context);

        /// <summary>
        /// Přidá nové akce do seznamu
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        IEnumerable<IEditableAction> GetCustomActions(EditableContext context);

        /// <summary>
        /// Metoda pro získání jmen a hodnot sloupců, které se nacházejí v seznamu (v gridu v adminu)
        /// </summary>
        /// <returns></returns>
        IEnumerable<EditableFieldInfo> ListFields(EditableContext context);

        /// <summary>
        /// Metoda pro vytvoření nové instance IEditable objektu
        /// </summary>
        /// <returns></returns>
        object CreateNew(EditableContext context);

        /// <summary>
        /// Povinná UUID metoda, použije se při refreshu targetu, kdy je potřeba aktualizovat target stejného UUID
        /// </summary>
        string IdentityFieldName => "UUID";

        /// <summary>
        /// Obnoví hodnoty targetu, aktualizuje hodnoty targetu na data, která jsou aktuálně v databázi nebo se vytvoří nová instance v případe, že nová target neexistuje
        /// </summary>
        /// <param name="context"></param>
        void RefreshTarget(EditableContext context);

        /// <summary>
        /// Eventy ke specifické editaci
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        Task OnEvent(EditableEventArgs e);
    }

    /// <summary>
    /// Editing definition of T; registered in DI under this type.
    /// </summary>
    public interface IEditable<T> : IEditable
    {
    }
}
