/*
 * Context-menu command that places the selected folders or activity types on the shared clipboard
 * as a Cut_Rulesets payload, with this Cut instance as its source. Paste requires both that
 * context and that source before it moves the objects.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.Clipboard;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.WpfInterop;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class Cut : BaseFunction
    {
        public Obj parentNode { get; set; }

        Menu menu=> (Menu)cm;

        public Cut(BaseMenu cm) : base(cm)
        {
            caption = "Cut";
            Icon = AppIcon.Cut;
        }

        public override async Task<bool> IsValidAsync()
        {
            // A null or empty selection is rejected before AllOfA is evaluated.
            if (menu.selecteds is null || menu.selecteds.Count < 1) return false;

            // Enabled only when AllOfA over the selection yields the Folder or ActivityRuleset
            // value.
            switch (menu.selecteds.AllOfA())
            {
                case (int)ObjTypes.Folder:
                case (int)ObjTypes.ActivityRuleset:
                    return true;
            }

            return false;
        }

        public override async Task GoAsync()
        {           
            Obj objToCut = menu.vm._selecteds[0];
            // Nothing moves here; the objects stay where they are until Paste reparents them.
            GeneralContext.Clipboard = new Payload(Payload.Contexts.Cut_Rulesets, menu.selecteds!, this);
        }
    }
}
