/*
 * Holds the scope dialog's state. The selection context is fixed at construction, and the layer
 * list is taken from the current scope container's cached layers. The layer id and view pair is
 * the one the user last chose.
 */
using Telbevex.Base.External;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;

namespace Telbevex.Desktop.WorldUiInterop
{
    public class SelectForScope_VM : Base_VM
    {
        public AE_selection_context context { get; private set; }
        public Tuple<int, XObj> selectedLayerView { get; set; }


        public List<XObj> layers { get; private set; }

        public SelectForScope_VM(AE_selection_context context)
        {
            this.context = context;
            layers = App.CurrentScopeContainer.CachedLayers;
        }
    }
}
