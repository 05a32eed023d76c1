/*
 * Context-menu command that moves the folders or activity types held by a Cut payload under the
 * selected team, project or folder. IsValidAsync checks the clipboard's context, contents and Cut
 * source, then the destination's A value. GoAsync checks again, hands the destination id and the
 * cut ids to ReparentObjAsync, then resyncs the pivot table and refreshes the view.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.Clipboard;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.DesktopTreeMVVM;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class Paste : BaseFunction
    {
        Menu menu => (Menu)cm;

        public Paste(BaseMenu cm) : base(cm)
        {
            caption = "Paste";
            Icon = AppIcon.Paste;
        }

        public override async Task<bool> IsValidAsync()
        {
            // The guards run in this order: the Cut_Rulesets context, a non-empty object list, a
            // Cut source, then a selection. Any failure disables paste before the destination is
            // examined.
            if (GeneralContext.Clipboard == null || GeneralContext.Clipboard.Context != Payload.Contexts.Cut_Rulesets) return false;
            
            if (GeneralContext.Clipboard.Objects == null || GeneralContext.Clipboard.Objects.Count == 0) return false;
            
            if (GeneralContext.Clipboard.Source == null || GeneralContext.Clipboard.Source is not Cut) return false;

            if (menu.selected is null) return false;

            // Team, project and folder destinations accept the same payloads, either all folders
            // or all activity types by AllOfA. Any other destination A value disables paste.
            switch (menu.selected.A)
            {
                case ObjTypes.Team:
                case ObjTypes.Project:
                    switch (GeneralContext.Clipboard.Objects.AllOfA())
                    {
                        case (int)ObjTypes.Folder:
                            return true;
                        case (int)ObjTypes.ActivityRuleset:
                            return true;
                    }
                    return false;

                case ObjTypes.Folder:
                    switch (GeneralContext.Clipboard.Objects.AllOfA())
                    {
                        case (int)ObjTypes.Folder:
                            return true;
                        case (int)ObjTypes.ActivityRuleset:
                            return true;
                    }
                    return false;

                default:
                    return false;
            }
        }

        public override async Task GoAsync()
        {
            // Re-checks because the clipboard or selection can change between opening the menu and
            // choosing Paste. A stale paste is reported instead of run.
            if (!await IsValidAsync())
            {
                Display.Notify("Invalid Paste", "Paste operation is no longer valid.", Display2.Category.Error);
                return;
            }

            try
            {
                ObjTypes destOType = menu.selected.A;
                int destChildType = GeneralContext.Clipboard.Objects.AllOfA();
                int destId = menu.selected.id;
                List<int> cutIds = GeneralContext.Clipboard.Objects.ids();
                Obj parentNode = ((Cut)GeneralContext.Clipboard.Source).parentNode;

                // The whole cut list goes in a single call, with the selected object's id as the
                // new parent.
                await Tools.AE.ReparentObjAsync(destId, cutIds, (int)Telbevex.Base.Rel.RelTypes.RulesetViewFolders, (int)Telbevex.Base.Rel.RelTypes.RulesetViewFolders);
            }
            catch (Exception e1)
            {
                Display.Notify("Paste Error", e1.Message, Display2.Category.Error);
            }

            // Runs after the catch as well, so a failed paste still resyncs and refreshes the
            // view.
            await Tools.AE.ResyncRulesetsPivotTableAsync();
            menu.vm.RefreshClicked();
        }
    }
}
