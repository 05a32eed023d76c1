/*
 * Context-menu action that starts renaming the current section by handing control to
 * menu.ts.BeginRenameSection. It is always offered, since IsValidAsync returns true
 * unconditionally.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.WpfInterop;


namespace Telbevex.Desktop.GeneralControls.ActivityTemplates.ContextFunctions
    {
    public class RenameSection : Telbevex.Desktop.ContextFunctions.BaseFunction
        {
        Menu menu { get { return (Menu)this.cm; } }


        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public RenameSection(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
            {
            caption = "Rename Section";
            this.Icon = Telbevex.Base.Objects.AppIcon.Rename;
            }

        //----------------------------------------------------------------
        // IValidation
        //----------------------------------------------------------------
        public override async Task<bool> IsValidAsync()
            {
            await Task.CompletedTask;
            // No selection check is made, so the action is available even when no list items are
            // selected.
            return true;
            }

        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public override async Task GoAsync()
            {
            // GoAsync has no await, so it finishes as soon as BeginRenameSection returns; any
            // further rename work happens inside menu.ts.
            menu.ts.BeginRenameSection();
            }
        }
    }
