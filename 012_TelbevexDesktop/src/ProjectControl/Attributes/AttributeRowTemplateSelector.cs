using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ProjectControl.Attributes;

/// <summary>
/// Selects the attributes-tree row template by VM type: folders, sets and placements get
/// their own templates, everything else gets the plain row (also the fallback).
/// </summary>
public sealed class AttributeRowTemplateSelector : DataTemplateSelector
{
   public DataTemplate? AttributeTemplate { get; set; }
   public DataTemplate? SetTemplate { get; set; }
   public DataTemplate? FolderTemplate { get; set; }
   public DataTemplate? PlacementTemplate { get; set; }
   public DataTemplate? CompactPlacementTemplate { get; set; }

   public override DataTemplate? SelectTemplate( object? item, DependencyObject container )
   {
      // A missing template for a kind always falls back to AttributeTemplate, so every row gets a
      // template whenever AttributeTemplate is set.
      if ( item is AttributeFolderListItem_VM )
         return FolderTemplate ?? AttributeTemplate;
      if ( item is AttributeSetListItem_VM )
         return SetTemplate ?? AttributeTemplate;
      // Compact placements fall back to the normal placement template before the plain row, so
      // leaving the compact template unset still shows a placement layout.
      if ( item is SetPlacement_VM placement )
         return placement.IsCompact ? ( CompactPlacementTemplate ?? PlacementTemplate ?? AttributeTemplate )
                                    : ( PlacementTemplate ?? AttributeTemplate );
      return AttributeTemplate;
   }
}
