/*
 * Templates are looked up by key with FindResource on the container, so each key must resolve from
 * the container's resource scope, and a missing key throws. Comments mode is checked before any
 * datatype test and overrides it. Anything not matched falls back to the read-only string cell.
 */
using System.Windows;
using System.Windows.Controls;
using Telbevex.UI.Core.Cells;
using static Telbevex.Base.Objects.DataAtt;
using System.Linq;

namespace Telbevex.Desktop.ActivityDetails.ActivityData
{
    /// <summary>
    /// Picks a cell template from <c>DataRec_VM.da.C</c>, the attribute's datatype. Text datatypes share one
    /// read-only or editor cell; date/numeric/boolean/picklist get specific editors; hyperlinks, barcodes, file
    /// attachments and images get their own cells; the rest render read-only.
    /// </summary>
    public class RowDataTemplateSelector : DataTemplateSelector
    {
        // Comments rows: every record gets the comments cell, editable or read-only.
        public bool ForComments { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item, a null container, or a container that is not a FrameworkElement gets
            // the base selector's result, since FindResource needs a FrameworkElement.
            if (item == null || container == null || !(container is FrameworkElement)) return base.SelectTemplate(item, container);

            var fe = (FrameworkElement)container;
            // In comments mode every DataRec_VM gets a comments cell whatever its datatype, chosen
            // only by isEditable.
            if (ForComments && item is Telbevex.UI.Core.Cells.DataRec_VM commentsRec) return (DataTemplate)fe.FindResource(commentsRec.isEditable ? "DataCell_Editor_Comments" : "DataCell_ReadOnlyComments");

            if (item is Telbevex.UI.Core.Cells.DataRec_VM rec)
            {
                // A record with no attribute has no datatype to switch on, so it shows as
                // read-only text.
                if (rec.da == null) return (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");
                switch (rec.da.C)
                {
                    case DataTypes.String:
                        return rec.isEditable ? (DataTemplate)fe.FindResource("DataCell_Editor_String") : (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");

                    case DataTypes.Date:
                        // Read-only dates, numbers, currency and picklists all share the read-only
                        // string cell; only booleans have a read-only cell of their own.
                        return rec.isEditable ? (DataTemplate)fe.FindResource("Editor_Date") : (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");

                    case DataTypes.Numeric:
                    // Currency falls through to the numeric editor.
                    case DataTypes.Currency:
                        return rec.isEditable ? (DataTemplate)fe.FindResource("Editor_Numeric") : (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");

                    case DataTypes.Boolean:
                        return rec.isEditable ? (DataTemplate)fe.FindResource("Editor_Boolean_Big") : (DataTemplate)fe.FindResource("DataCell_ReadOnlyBooleanCell");

                    // Hyperlink, barcode, image and attachment cells choose their template
                    // without checking isEditable.
                    case DataTypes.Hyperlink:
                    case DataTypes.HyperlinkBlock:
                        return (DataTemplate)fe.FindResource("DataCell_Hyperlink");

                    case DataTypes.PickList:
                        return rec.isEditable ? (DataTemplate)fe.FindResource("Editor_Picklist") : (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");

                    case DataTypes.Barcode:
                        return (DataTemplate)fe.FindResource("BarcodeCell");

                    case DataTypes.ImageBlock:
                        return (DataTemplate)fe.FindResource("ImageCell");

                    case DataTypes.AttachmentBlock: // editable drop zone
                        return (DataTemplate)fe.FindResource("DataCell_AttachmentCell");

                    // Any other datatype renders as read-only text.
                    default:
                        return (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");
                }
            }
            else
            {
                // Items that are not DataRec_VM also render as read-only text.
                return (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");
            }
        }
    }
}
