/*
 * Context-menu command that ticks the node's attributes that relation data marks as dad-linked. It
 * collects the node's activity attribute ids and asks the domain tools for their
 * Attribute_WorldAttribute relation child matches. It then reduces those matches with
 * DadLinkedAttributeRules.LinkedIds and passes the result to CheckDadLinked, showing a dialog when
 * that call returns zero.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.DesktopTreeMVVM.SpreadsheetAttributes
{
    /// <summary> Checks the node's attributes that are filled from dad.
    /// Only offered when the current project has dad enabled and the node
    /// has activity attributes. </summary>
    public class SelectDadLinked : BaseFunction
    {
        private SSAttribsContextMenu menu => (SSAttribsContextMenu)cm;

        public SelectDadLinked(BaseMenu cm) : base(cm)
        {
            caption = "Select dad-linked attributes";
            icon_string = "DADIcon.png";
        }

        /// <summary>
        /// These checks make no awaited calls, so each result is wrapped with Task.FromResult
        /// instead of marking the method async.
        /// </summary>
        public override Task<bool> IsValidAsync()
        {
            if (!(menu.node is SSAttribsNode_VM snode))
                return Task.FromResult(false);

            // Only meaningful when the cap is dad-linked at all.
            if (App.CurrentScopeContainer?.cap?.project?.IsDadEnabled() != true)
                return Task.FromResult(false);

            return Task.FromResult(snode.ActivityAttributeIds().Count > 0);
        }

        public override async Task GoAsync()
        {
            var node = menu.node;
            if (node is not SSAttribsNode_VM snode)
                return;

            // The ids are fetched again rather than relying on IsValidAsync, and an empty list
            // returns before any lookup is made.
            var ids = snode.ActivityAttributeIds();
            if (ids.Count == 0)
                return;

            // This is a direct cast, so if Tools.AE holds another type it throws
            // InvalidCastException.
            var dt = (Telbevex.UI.Core.Toolsets.DomainTools)Tools.AE;
            var childMatches = await dt.GetRelChildMatchesAsync((int)RelTypes.Attribute_WorldAttribute, ids);

            var dadLinked = DadLinkedAttributeRules.LinkedIds(childMatches);
            // Only a zero return from CheckDadLinked produces the message; any other count ends
            // without feedback.
            int n = snode.CheckDadLinked(dadLinked);
            if (n == 0)
                Display2.MessageDialog("Select dad-linked attributes",
                    "None of these attributes is filled from dad.");
        }
    }
}
