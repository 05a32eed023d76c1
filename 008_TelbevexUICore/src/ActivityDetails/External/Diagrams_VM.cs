/*
 * Builds the list of diagram panels for an object wrapper. Diagrams_VM looks at the wrapped
 * object's B type and creates two Diagram_VM entries for a component or two for a connector, one
 * block view and one wiring view each. Any other type, or a null wrapper, leaves the list empty
 * and hasContent false. Each Diagram_VM keeps its context, its checking flag and the wrapper, and
 * derives its Title from the context.
 */
using System.Collections.ObjectModel;
using Telbevex.Base.CompositeObjects;

namespace Telbevex.UI.Core.ActivityDetails.External
{
    /// <summary>
    /// The diagrams shown for an equipment or connector object: its block
    /// connections and its wiring.
    /// </summary>
    public class Diagrams_VM : BusyViewModelBase
    {
        public ObservableCollection<Diagram_VM> diagrams { get; set; }
        public bool hasContent { get; private set; }

        /// <summary>
        /// The list is created before any test, so diagrams is never null, even when no diagram is
        /// added.
        /// </summary>
        public Diagrams_VM(DadObjectWrapper sw, bool requires_checking)
        {
            diagrams = new ObservableCollection<Diagram_VM>();

            // The null check is repeated in each branch, so a null wrapper falls through to the
            // else branch and never reaches sw.Obj.
            if (sw != null && sw.Obj.B == (int)Telbevex.Base.DADids.Types.Component)
            {
                diagrams.Add(new Diagram_VM(sw, Diagram_VM.Contexts.ComponentBlock, requires_checking));
                diagrams.Add(new Diagram_VM(sw, Diagram_VM.Contexts.ComponentTerminalWiring, requires_checking));
                hasContent = true;
            }
            else if (sw != null && sw.Obj.B == (int)Telbevex.Base.DADids.Types.Connector)
            {
                diagrams.Add(new Diagram_VM(sw, Diagram_VM.Contexts.ConnectorBlock, requires_checking));
                diagrams.Add(new Diagram_VM(sw, Diagram_VM.Contexts.ConnectorWiring, requires_checking));
                hasContent = true;
            }
            else
            {
                hasContent = false;
            }
        }
    }

    /// <summary>
    /// One diagram panel; the context decides the title here, and the wrapper and flag are carried
    /// for whatever draws it.
    /// </summary>
    public class Diagram_VM : BusyViewModelBase
    {
        public enum Contexts
        {
            ComponentBlock = 1,
            ComponentTerminalList = 2,
            ComponentTerminalWiring = 3,
            ConnectorBlock = 4,
            ConnectorWireList = 5,
            ConnectorWiring = 6,
        }

        public Contexts context { get; private set; }
        public bool requires_checking { get; private set; }
        public DadObjectWrapper sw { get; private set; }

        public Diagram_VM(DadObjectWrapper sw, Contexts context, bool requires_checking)
        {
            this.context = context;
            this.requires_checking = requires_checking;
            this.sw = sw;

            // The six contexts fall into three titles: the block contexts give "Block
            // Connections", the wiring contexts "Wiring Connections", and the two list contexts
            // "Connections".
            switch (context)
            {
                case Contexts.ComponentBlock:
                case Contexts.ConnectorBlock:
                    Title = "Block Connections"; break;
                case Contexts.ComponentTerminalWiring:
                case Contexts.ConnectorWiring:
                    Title = "Wiring Connections"; break;
                case Contexts.ComponentTerminalList:
                case Contexts.ConnectorWireList:
                    Title = "Connections"; break;
            }
        }
    }
}
