/*
 * Code-behind for a list of activities. Init binds the list to the view model's activities and
 * creates the context menu once. Every selection change rebuilds _selecteds from the selected
 * rows. Either the menu button or a right mouse-button press hands that list to the menu, which
 * opens only if its preparation returns true. Refresh only raises RefreshRequested for a listener
 * to act on.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using Telbevex.WpfInterop;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.Desktop.GeneralControls.ActivityListView;

public partial class ActivityListView : UserControl
{
    private ContextFunctions.Menu _menu;
    /// <summary>
    /// Rebuilt as a new list on each selection change and not null once Init has run; it is empty
    /// when nothing is selected.
    /// </summary>
    public List<ActivityInstance> _selecteds;
    private ActivityListView_VM _vm;

    public ActivityListView()
    {
        InitializeComponent();

        btnMenu.Click += OnBtnMenu_Click;
        // Registered with handledEventsToo set to true, so right clicks still arrive when a child
        // element has already handled the mouse-down.
        this.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnLvw_MouseDown), true);
        this.lvw.SelectionChanged += OnLvw_SelectionChanged;
    }

    /// <summary>
    /// Must run before either menu handler fires, since _menu is created here; later calls reuse
    /// the same menu and only rebind the list.
    /// </summary>
    public void Init(ActivityListView_VM vm)
    {
        _vm = vm;
        if (_menu == null)
        {
            _menu = new ContextFunctions.Menu(this);
        }
        lvw.ItemsSource = _vm.activities;

        // Set the initial value of _selecteds.
        OnLvw_SelectionChanged(null, null);
    }

    public event EventHandler? RefreshRequested;

    public void Refresh()
    {
        // The event carries null arguments, so handlers can rely only on the sender.
        RefreshRequested?.Invoke(this, null);
    }


    private async void OnBtnMenu_Click(object sender, RoutedEventArgs e)
    {
        if ( await _menu.PrepForPopupAsync(_selecteds)  == true )
        {
            _menu.IsOpen = true;
        }
    }
    private async void OnLvw_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.RightButton != MouseButtonState.Pressed)
        {
            return;
        }
        if ( await _menu.PrepForPopupAsync(_selecteds) == true)
        {
            _menu.IsOpen = true;
        }
    }

    /// <summary>
    /// Init calls this with null arguments, which works because the method reads lvw directly and
    /// never touches them. Each selected item is cast to ActivityListItem_VM, so the list must hold
    /// only that type.
    /// </summary>
    private void OnLvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _selecteds = new List<ActivityInstance>();
        if (lvw.SelectedItems != null && lvw.SelectedItems.Count > 0)
        {
            foreach (ActivityListItem_VM item in lvw.SelectedItems)
            {
                _selecteds.Add(item._ai);
            }
        }
    }
}
