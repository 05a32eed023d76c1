/*
 * Pairs a UserControl that only loads its XAML with a WpfCore_VM subclass that keeps the
 * relationships list given to its constructor.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.Dad;
using Telbevex.WpfInterop.Tree;
// ReSharper disable AsyncVoidMethod
//===================================================================

namespace Telbevex.Desktop.WorldUiInterop.Relationships{
/// <summary>
/// Interaction logic for RelsControl.xaml
/// </summary>
public partial class RelsControl : UserControl
{
  public RelsControl()
  {
    InitializeComponent();
  }
}

public class RelsCore : WpfCore_VM
{
  #region Public Properties
  public List<Relationships_Item> rels {get; set;}
  #endregion
  /// <summary>
  /// The list is kept by reference, so later changes to the caller's list show through rels.
  /// </summary>
  public RelsCore(List<Relationships_Item> rels)
  {
    this.rels = rels;
  }
}
}
