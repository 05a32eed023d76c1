/*
 * Holds the tree core for choosing a layer and view, and a display string for the current default
 * context. CurrentContext stays null until SetCurrentContext has been awaited. That method gets
 * the context from a throwaway node's LoadDefaultContext, then raises change notification for the
 * string.
 */
using System;
using System.Threading.Tasks;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Desktop.GeneralControls.BrowseByHierarchy;
using Telbevex.TrafficRouter.DesktopDAD;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;

namespace Telbevex.Desktop.SimUiInterop.SelectLayerAndView
{
    public class SelectLayerAndView_VM : Base_VM
    {
        public string? SelectedContextString { get; set; } = null;
        public SelectLayerAndViewCore_VM Core { get; private set; }
        /// <summary>
        /// Stays null until SetCurrentContext completes; reading it earlier gives null despite the
        /// non-nullable type.
        /// </summary>
        public BrowseByHierarchyContext CurrentContext { get; private set; } = null!;

        public SelectLayerAndView_VM()
        {
            Core = new SelectLayerAndViewCore_VM(AE_selection_context.SelectFromHierarchy);
        }

        public async Task SetCurrentContext()
        {
            // Set current content
            this.CurrentContext = await new SelectLayerAndViewNode_VM().LoadDefaultContext(Core);
            // For example, Parent1_desc "Electrical" and Parent2_desc "Location" give "Electrical
            // layer / Location". When there are no layers, both descriptions are null and
            // interpolate as empty, giving " layer / ".
            this.SelectedContextString = $"{CurrentContext.Parent1_desc} layer / {CurrentContext.Parent2_desc}";
            RaisePropertyChanged(nameof(SelectedContextString));
        }
    }
}
