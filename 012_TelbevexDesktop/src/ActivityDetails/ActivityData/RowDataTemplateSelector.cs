using System.Windows;
using System.Windows.Controls;
using Telbevex.UI.Core.Cells;
using Telbevex.Base.Objects.DataAtt;
using Telbevex.UI.Core.Scope;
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
            // Resource lookup needs a FrameworkElement container. Any other case falls back to the
            // base selector.
            if (item == null || container == null || !(container is FrameworkElement)) return base.SelectTemplate(item, container);

            // FindResource throws when a key is not found from the container. Every key below must
            // therefore be reachable from the container's resources.
            var fe = (FrameworkElement)container;
            // Checked before the datatype switch. With ForComments on, every DataRec_VM gets a
            // comments cell whatever its datatype.
            if (ForComments && item is Telbevex.UI.Core.Cells.DataRec_VM commentsRec) return (DataTemplate)fe.FindResource(commentsRec.isEditable ? "DataCell_Editor_Comments" : "DataCell_ReadOnlyComments");

            if (item is Telbevex.UI.Core.Cells.DataRec_VM rec)
            {
                // A record with no attribute has no datatype, so it renders as read-only text.
                if (rec.da == null) return (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");
                switch (rec.da.C)
                {
                    // These datatypes render read-only even when the record is editable.
                    case DataTypes.uri1:
                    case DataTypes.multiline:
                    case DataTypes.structured:
                        return (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");

                    case DataTypes.textblock:
                    case DataTypes.richtext:
                        return rec.isEditable ? (DataTemplate)fe.FindResource("DataCell_Editor_String") : (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");

                    case DataTypes.date:
                        return rec.isEditable ? (DataTemplate)fe.FindResource("Editor_Date") : (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");

                    case DataTypes.numeric:
                        return rec.isEditable ? (DataTemplate)fe.FindResource("Editor_Numeric") : (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");

                    case DataTypes.boolean:
                        return rec.isEditable ? (DataTemplate)fe.FindResource("Editor_Boolean_Big") : (DataTemplate)fe.FindResource("DataCell_ReadOnlyBooleanCell");

                    // Hyperlink, barcode, image and both attachment types choose their template
                    // without checking isEditable.
                    case DataTypes.hyperlink:
                        return (DataTemplate)fe.FindResource("DataCell_Hyperlink");

                    case DataTypes.picklist:
                        return rec.isEditable ? (DataTemplate)fe.FindResource("Editor_Picklist") : (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");

                    case DataTypes.barcode:
                        return (DataTemplate)fe.FindResource("BarcodeCell");

                    case DataTypes.image:
                        return (DataTemplate)fe.FindResource("ImageCell");

                    case DataTypes.formula:
                    case DataTypes.question:
                    case DataTypes.signature:
                    case DataTypes.picture:
                        return (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");

                    case DataTypes.file_attachment: // editable drop zone
                        return (DataTemplate)fe.FindResource("DataCell_AttachmentCell");

                    case DataTypes.file_attachment_ro: // read-only attachments list
                        return (DataTemplate)fe.FindResource("DataCell_ReadOnlyHyperlink");

                    default:
                        return (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");
                }
            }
            else
            {
                return (DataTemplate)fe.FindResource("DataCell_ReadOnlyStringCell");
            }
        }
    }
}
