/*
 * Defines the view model for one main-menu entry, with an icon and optional nested children, and
 * the selector that picks each entry's item template. An entry with a null Parameter gets the
 * "sep" template and any other entry gets "bmi". Items that are not such entries fall back to the
 * default selection.
 */
namespace Telbevex.Desktop.MainInterface;


using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

public class MainMenuItemBase_VM : Telbevex.WpfInterop.Base_VM
{
  private ImageSource _Icon;

  public ICommand Command { get; set; }

  public string Header => this.Text;

  public string Text { get; set; }

  public object Parameter { get; set; }

  public bool Checked { get; set; }

  public bool IsCheckable { get; set; }

  public ImageSource Icon
  {
    get => this._Icon;
    set
    {
      this._Icon = value;
      // Only Icon raises change notification, so changing the other properties after binding does
      // not refresh the menu.
      this.RaisePropertyChanged(nameof (Icon));
    }
  }

  public ObservableCollection<MainMenuItemBase_VM> Children { get; set; } = new ObservableCollection<MainMenuItemBase_VM>();
}



  public class MainMenuTemplateSelector : ItemContainerTemplateSelector
  {
    public override DataTemplate SelectTemplate(object item, ItemsControl parentItemsControl)
    {
      if (item is MainMenuItemBase_VM)
      {
        MainMenuItemBase_VM mainMenuItemBaseVm = (MainMenuItemBase_VM) item;
        return mainMenuItemBaseVm.Parameter == null ? (DataTemplate) parentItemsControl.FindResource("sep") : (DataTemplate) parentItemsControl.FindResource("bmi");
      }
      return base.SelectTemplate(item, parentItemsControl);
    }
  }
