/*
 * Picks the DataTemplate for a spreadsheet cell view model from its runtime type and looks the
 * template up by resource key from the container element. Fixed cell types map straight to one
 * key. DataRec_VM cells are split further by the value of da.C, and for dates, numbers and
 * barcodes also by isEditable. A null item, an unmatched type, or a DataRec_VM missing da or dr
 * gets the "NotApplicableCell" template. FindResource searches up from the container, so every key
 * named here must be reachable from it, or the lookup throws.
 */
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using Telbevex.UI.Core.Cells;

namespace Telbevex.Desktop.Spreadsheet.Editors
{
	public class CellTemplateSelector : DataTemplateSelector
	{

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			DataTemplate result = null;
			// The container is cast directly, so it must be a FrameworkElement. FindResource
			// resolves keys from this element outward through its ancestors and the application
			// resources.
			FrameworkElement element = (FrameworkElement)container;

			// A null item gets the same template as an explicit not-applicable cell, so an empty
			// slot still renders something.
			if (item == null || item is NotApplicableCell_VM)
			{
				return (DataTemplate)element.FindResource("NotApplicableCell");
			}
			if (item is ReadOnlyBooleanCell_VM)
			{
				return (DataTemplate)element.FindResource("ReadOnlyBooleanCell");
			}
			if (item is ReadOnlyStringCell_VM)
			{
				return (DataTemplate)element.FindResource("ReadOnlyStringCell");
			}
			if (item is Telbevex.Desktop.Spreadsheet.Editors.CellTypes.IconCell_VM)
			{
				return (DataTemplate)element.FindResource("Editor_Image");
			}
			if (item is HyperlinkCell_VM)
			{
				return (DataTemplate)element.FindResource("Editor_HyperlinkCell");
			}
			if (item is Telbevex.Desktop.Spreadsheet.Editors.CellTypes.ButtonCell_VM)
			{
				return (DataTemplate)element.FindResource("Editor_ButtonCell");
			}
			if (item is DataRec_VM)
			{
				DataRec_VM dataRecCell = (DataRec_VM)item;

				// If either da or dr is missing, the switch on da.C below cannot run, so the
				// not-applicable template is returned early.
				if (dataRecCell.da == null || dataRecCell.dr == null)
					return (DataTemplate)element.FindResource("NotApplicableCell");

				switch (dataRecCell.da.C)
				{
					case DataAtt.DataTypes.String:
						result = (DataTemplate)element.FindResource("EditableStringCellWithWrap");
						break;

					case DataAtt.DataTypes.Date:
						// Non-editable dates show in the plain string template, and only editable
						// ones get Editor_Date. Numeric below follows the same rule.
						if (!dataRecCell.isEditable)
						{
							result = (DataTemplate)element.FindResource("Editor_String");
						}
						else
						{
							result = (DataTemplate)element.FindResource("Editor_Date");
						}
						break;

					case DataAtt.DataTypes.Numeric:
						if (!dataRecCell.isEditable)
						{
							result = (DataTemplate)element.FindResource("Editor_String");
						}
						else
						{
							result = (DataTemplate)element.FindResource("Editor_Numeric");
						}
						break;

					case DataAtt.DataTypes.Boolean:
						result = (DataTemplate)element.FindResource("Editor_Boolean");
						break;

					case DataAtt.DataTypes.PickList:
						result = (DataTemplate)element.FindResource("Editor_Picklist");
						break;

					case DataAtt.DataTypes.Barcode:

						// Barcode does not follow the date and numeric pattern: editable cells use
						// Editor_String, and read-only cells use ReadOnlyStringCell.
						if (dataRecCell.isEditable)
							result = (DataTemplate)element.FindResource("Editor_String");
						else
							result = (DataTemplate)element.FindResource("ReadOnlyStringCell");

						break;

					case DataAtt.DataTypes.TextBlock:
						result = (DataTemplate)element.FindResource("ReadOnlyStringCell");
						break;

					case DataAtt.DataTypes.Hyperlink:
						result = (DataTemplate)element.FindResource("ReadOnly_Hyperlink");
						break;

					// These listed types have no template of their own and share the default
					// fallback.
					case DataAtt.DataTypes.Currency:
					case DataAtt.DataTypes.HyperlinkBlock:
					case DataAtt.DataTypes.Time:
					case DataAtt.DataTypes.SectionHeader:
					case DataAtt.DataTypes.SimGroupAttribute:
					case DataAtt.DataTypes.GeoCoords:
					default:
						result = (DataTemplate)element.FindResource("NotApplicableCell");
						break;
				}
			}

			// The result is still null when the item matched none of the type checks. One example
			// is a cell view model of some other class, which reaches here without entering the
			// DataRec_VM branch.
			if (result != null)
			{
				return result;
			}
			else
			{
				return (DataTemplate)element.FindResource("NotApplicableCell");
			}
		}
	}
}
