/*
 * Holds a selection context, the cached layers read once at construction, and a layer/view pair a
 * caller can set.
 */
using System;
using System.Collections.Generic;

using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.External;
using Telbevex.WpfInterop;
using Prism.Mvvm;

namespace Telbevex.Desktop.SimUiInterop
{
    public class SelectForScope_VM : Base_VM
    {
        public AE_selection_context context { get; private set; }

        public Tuple<int, XObj> selectedLayerView { get; set; }

        public List<XObj> layers { get; private set; }

        public SelectForScope_VM(AE_selection_context context)
        {
            this.context = context;
            this.layers = App.CurrentScopeContainer.CachedLayers;
        }
    }
}
