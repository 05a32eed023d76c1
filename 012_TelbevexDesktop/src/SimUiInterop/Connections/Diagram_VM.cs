/*
 * Describes one diagram to be drawn: which kind it is, the wrapped object it draws from, and
 * whether checking is requested. The constructor stores these once, since the properties are
 * read-only from outside, and picks a window title from the kind. DiagramControl reads context and
 * sw to choose and feed a builder.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.External;

namespace Telbevex.Desktop.SimUiInterop.Connections
{
    public class Diagram_VM : WpfInterop.Base_VM
    {
        public enum Contexts
        {
            /// <summary>
            /// The numbers are set explicitly: 1 to 3 are component views and 4 to 6 are connector
            /// views.
            /// </summary>
            ComponentBlock = 1,
            ComponentTerminalList = 2,
            ComponentTerminalWiring = 3,
            ConnectorBlock = 4,
            ConnectorWireList = 5,
            ConnectorWiring = 6,
        }

        public Contexts context { get; private set; }

        public bool requires_checking { get; private set; }

        public Telbevex.Base.CompositeObjects.SimObjectWrapper sw { get; private set; }

        public Diagram_VM(Telbevex.Base.CompositeObjects.SimObjectWrapper sw, Contexts context, bool requires_checking)
        {
            this.context = context;
            this.requires_checking = requires_checking;
            this.sw = sw;
            // Block contexts share one title, wiring contexts share another, and the list contexts
            // share a third. Every member of the enum is covered here.
            switch (context)
            {

                case Contexts.ComponentBlock:
                case Contexts.ConnectorBlock:
                    this.Title = "Block Connections";
                    break;
                case Contexts.ComponentTerminalWiring:
                case Contexts.ConnectorWiring:
                    this.Title = "Wiring Connections";
                    break;
                case Contexts.ComponentTerminalList:
                case Contexts.ConnectorWireList:
                    this.Title = "Connections";
                    break;
            }

        }
    }
}
