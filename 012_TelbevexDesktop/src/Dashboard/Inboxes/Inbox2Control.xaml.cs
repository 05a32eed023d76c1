/*
 * Code-behind for the inbox card, with an Inbox2_VM expected in DataContext, wiring the overflow
 * button and the activity list to their actions. Row selection is copied into _selecteds on every
 * change. A right mouse press on the list hands that copy to an activity-list context menu. The
 * menu is created once and refreshes the card's lists after it acts.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.Spreadsheet.RowContextFunctions;
using Activity = Telbevex.Base.Objects.ActivityInstance;
using Activities = System.Collections.Generic.Dictionary<int, Telbevex.Base.Objects.ActivityInstance>;

namespace Telbevex.Desktop.Dashboard.Inboxes;

// ******************************************************************************** Inbox2Control
public partial class Inbox2Control : UserControl
{
	private Telbevex.Desktop.GeneralControls.ActivityListView.ContextFunctions.Menu _rowMenu;
	private List<Telbevex.Base.Objects.ActivityInstance> _selecteds = new List<Telbevex.Base.Objects.ActivityInstance>();

    // ******************************************************************** constructor
    public Inbox2Control()
    {
        InitializeComponent();

        // Preview events let the button's presses be handled before its own click handling. A left
        // press opens the spreadsheet with a null argument, and a right press opens this
        // namespace's Menu for the card.
        btnOverflow.PreviewMouseLeftButtonDown += OnBtnOverflow_LeftClick;
        btnOverflow.PreviewMouseRightButtonDown += OnBtnOverflow_RightClick;
        // Registered with handledEventsToo, so the handler still runs when the list or its items
        // have already marked the press handled.
        lvw.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnRows_MouseDown), handledEventsToo: true);
        lvw.SelectionChanged += OnRows_SelectionChanged;
    }

    // ******************************************************************** OnBtnOverflow_LeftClick
    private void OnBtnOverflow_LeftClick(object sender, RoutedEventArgs e)
    {
        ((Inbox2_VM)DataContext).OpenSpreadsheet(null);
    }

    // ******************************************************************** OnBtnOverflow_RightClick
    private void OnBtnOverflow_RightClick(object sender, RoutedEventArgs e)
    {
        new Menu(((Inbox2_VM)DataContext)).IsOpen = true;
    }

	// ******************************************************************** OnRows_SelectionChanged
	private void OnRows_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		_selecteds = new List<Telbevex.Base.Objects.ActivityInstance>();
		if (lvw.SelectedItems == null) return;
		// The foreach casts each selected item to ActivityListItem_VM, so any other item type
		// would throw.
		foreach (Telbevex.Desktop.GeneralControls.ActivityListView.ActivityListItem_VM item in lvw.SelectedItems)
			_selecteds.Add(item._ai);
	}

	// ******************************************************************** OnRows_MouseDown -- right-click a shown row -> standard activity-list context menu
	private async void OnRows_MouseDown(object sender, MouseButtonEventArgs e)
	{
		if (e.RightButton != MouseButtonState.Pressed) return;
		try
		{
			// The refresh callback reads DataContext when it runs, so it follows later DataContext
			// changes and does nothing if DataContext is not an Inbox2_VM.
			if (_rowMenu == null) _rowMenu = new Telbevex.Desktop.GeneralControls.ActivityListView.ContextFunctions.Menu(() => (DataContext as Inbox2_VM)?.RefreshListsAsync());
			// The menu opens only when PrepForPopupAsync returns true. Exceptions are caught here
			// because this async void handler would otherwise let them escape, and they are shown
			// as a notification.
			if (await _rowMenu.PrepForPopupAsync(_selecteds)) _rowMenu.IsOpen = true;
		}
		catch (System.Exception ex)
		{   Display.Notify("Could not open the menu", ex.Message, Display2.Category.Error);
		}
	}
}
