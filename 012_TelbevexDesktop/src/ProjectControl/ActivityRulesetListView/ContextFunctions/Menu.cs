/*
 * Context menu for the activity ruleset list view. The constructor builds a fixed set of commands;
 * each is given this menu and casts cm back to Menu to reach selected, selecteds and vm.
 * PrepForPopupAsync must run before the menu is shown: it stores the clicked object and the full
 * selection for the commands to read, then hands the selection to the base class.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.DesktopTreeMVVM.Rulesets;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class Menu : BaseMenu
    {
        public ListViewControl control { get; set; }
        public Rulesets_VM vm { get; private set; }
        public Obj selected { get; private set; }
        /// <summary>
        /// Set only through PrepForPopupAsync. Until that has run, selected and selecteds are null,
        /// and the commands that read them treat null as not valid.
        /// </summary>
        public List<Obj> selecteds { get; private set; }

        public Menu(Rulesets_VM vm)
        {
            this.vm = vm;
            
            Items.Add(new BaseMenuItem(new AddRuleset(this), ci));
            Items.Add(new BaseMenuItem(new AddFolder(this), ci));
            Items.Add(new BaseMenuItem(new EditRuleset(this), ci));
            Items.Add(new BaseMenuItem(new ExecuteRuleset(this), ci));
            Items.Add(new BaseMenuItem(new OpenAttributeList(this), ci));
            Items.Add(new BaseMenuItem(new ExportActivityRulesetsToJson(this), ci));
            Items.Add(new BaseMenuItem(new ImportActivityRulesetsFromJson(this), ci));
            Items.Add(new BaseMenuItem(new CopyActivityRulesetsToClipboard(this), ci));
            Items.Add(new BaseMenuItem(new PasteActivityRulesetsFromClipboard(this), ci));
            Items.Add(new BaseMenuItem(new Refresh(this), ci));
            Items.Add(new BaseMenuItem(new Resequence(this), ci));
            Items.Add(new BaseMenuItem(new Cut(this), ci));
            Items.Add(new BaseMenuItem(new Paste(this), ci));
            Items.Add(new BaseMenuItem(new Rename(this), ci));
            Items.Add(new BaseMenuItem(new PdfLogo(this), ci));
            Items.Add(new BaseMenuItem(new Delete(this), ci));
        }

        /// <summary>
        /// Declared with new, so it hides the base method instead of overriding it. The selection
        /// is stored only when the call goes through a Menu reference.
        /// </summary>
        public new async Task<bool> PrepForPopupAsync(Obj selected, List<Obj> selecteds)
        {
            this.selected = selected;
            this.selecteds = selecteds;
            
            return await base.PrepForPopupAsync(selecteds);
        }
    }
}
