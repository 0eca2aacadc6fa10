/*
 * Describes dialog buttons and builds button sets from a fixed table of defaults keyed by the
 * lowercase ModalButtonType name. Type holds the enum value as an int.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvavex.Web
{
    public class ModalButton
    {
        public string Title { get; set; } 
        public int Type { get; set; } 
        public object Value { get; set; }

        /// <summary>
        /// Yes and ok carry Value true and the others false. GetButtons hands out these same
        /// instances, so changing a returned button also changes the default.
        /// </summary>
        public static Dictionary<string, ModalButton> DefaultButtons = new Dictionary<string, ModalButton>()
        {
            { "yes", new ModalButton() { Type = (int)ModalButtonType.Yes, Title = "Ano", Value = true } },
            { "no", new ModalButton() { Type = (int)ModalButtonType.No, Title = "Ne", Value = false } },
            { "ok", new ModalButton() { Type = (int)ModalButtonType.Ok, Title = "Potvrdit", Value = true } },
            { "back", new ModalButton() { Type = (int)ModalButtonType.Back, Title = "Zpět", Value = false } },
            { "cancel", new ModalButton() { Type = (int)ModalButtonType.Cancel, Title = "Zrušit", Value = false } },
            { "close", new ModalButton() { Type = (int)ModalButtonType.Close, Title = "Zavřít", Value = false } },
        };

        public static Dictionary<string, ModalButton> GetButtons(params ModalButtonType[] buttons)
        {
            // Keys follow the same lowercase naming as DefaultButtons, so ModalButtonType.Cancel
            // gives "cancel". Passing one type twice makes ToDictionary throw ArgumentException.
            return buttons.ToDictionary(
                it => it.ToString().ToLower(), 
                it => DefaultButton(it)
            );
        }

        static ModalButton DefaultButton(ModalButtonType btn)
        {
            // A type with no entry in DefaultButtons throws NotImplementedException.
            if(!DefaultButtons.TryGetValue(btn.ToString().ToLower(), out var button))
                throw new NotImplementedException($"Button type {btn} is not implemented.");

            return button;
        }
    }
}
