/*
 * Context-menu command, always enabled, that opens the attribute list window as a modal dialog
 * centred on its owner.
 */
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.ProjectControl.Attributes;
using CustomChromeLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class OpenAttributeList : BaseFunction
    {
        Menu menu => (Menu)cm;

        public OpenAttributeList(BaseMenu cm) : base(cm)
        {
            caption = "Open Attribute List...";
            Icon = Telbevex.Base.Objects.AppIcon.FieldAttribute;
        }

        public override async Task<bool> IsValidAsync()
        {
            return true;
        }

        public override async Task GoAsync()
        {
            AttributeListWindow w = new();
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // InitAsync completes before the window is shown. The dialog's result is not used, and
            // nothing is refreshed afterwards.
            await w.InitAsync();
            ModalDialog.Show(w);
        }
    }
}
