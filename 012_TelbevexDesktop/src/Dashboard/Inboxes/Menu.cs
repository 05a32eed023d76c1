using Telbevex.Desktop.ContextFunctions;

namespace Telbevex.Desktop.Dashboard.Inboxes;

// ******************************************************************************** Menu —single "Inbox2_VM" entry so the unified Inbox2Control
//could use ContextFunctions.Open for the upper 2 menu Items
public class Menu : BaseMenu
{
	// ******************************************************************** Inbox
	public Inbox2_VM Inbox { get; private set; }

	// ******************************************************************** constructor
	public Menu(Inbox2_VM inbox)
	{
		// Both menu entries read the inbox through this menu, so it must be set before they are
		// added.
		Inbox = inbox;
		Items.Add(new BaseMenuItem(new OpenIn(this), ci));
		Items.Add(new BaseMenuItem(new OpenReportFormat(this), ci));
	}
}
