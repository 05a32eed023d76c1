/*
 * Builds the set of diagrams shown for one wrapped object, and uses the object's B value to choose
 * component or connector views. A component gets a block diagram and a terminal wiring diagram,
 * and a connector gets a block diagram and a wiring diagram, all with the same requires_checking
 * flag. hasContent reports whether any diagram was added.
 */
using System.Collections.ObjectModel;
using Telbevex.Base.Objects;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base;

namespace Telbevex.Desktop.SimUiInterop.Connections
{
    public class Diagrams_VM : WpfInterop.Base_VM
    {
        public ObservableCollection<Diagram_VM> diagrams { get; set; }
        public bool hasContent { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sw"></param>
        /// <param name="requires_checking"></param>
        public Diagrams_VM(SimObjectWrapper sw, bool requires_checking)
        {
            diagrams = new ObservableCollection<Diagram_VM>();

            Diagram_VM dvm;

            // The null check comes first, so a missing wrapper falls through to the empty case. B
            // of 9 matches what BlockComponentControl builds for components.
            if (sw != null && sw.Obj.B == 9)
            {
                dvm = new Diagram_VM(sw, Diagram_VM.Contexts.ComponentBlock, requires_checking);
                diagrams.Add(dvm);
                dvm = new Diagram_VM(sw, Diagram_VM.Contexts.ComponentTerminalWiring, requires_checking);
                diagrams.Add(dvm);
                hasContent = true;
            }
            else if (sw != null && sw.Obj.B == 10)
            {
                dvm = new Diagram_VM(sw, Diagram_VM.Contexts.ConnectorBlock, requires_checking);
                diagrams.Add(dvm);
                dvm = new Diagram_VM(sw, Diagram_VM.Contexts.ConnectorWiring, requires_checking);
                diagrams.Add(dvm);
                hasContent = true;
            }
            else
            {
                // Any other B, or a null wrapper, leaves the collection empty.
                hasContent = false;
            }

        }

    }  // end class Diagrams_VM
}
