/*
 * Tree node that adds Material icon settings to ObjNode_VM; the icon size defaults to 28.
 */
namespace Telbevex.WpfInterop.Tree
{
  using System.Windows.Media;

  using Material.Icons;

  public class MaterialNode_VM : ObjNode_VM
  {
    public bool IsFontIconVisible { get; set; }

    public Brush FontIconColor { get; set; }

    public MaterialIconKind FontIconContent { get; set; }

    public double FontIconSize { get; set; } = 28;
  }
}
