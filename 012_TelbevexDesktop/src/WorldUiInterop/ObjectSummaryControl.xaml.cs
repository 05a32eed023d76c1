/*
 * Code-behind for a summary panel of a linked thing whose DataContext is an ObjectSummary_VM. The
 * document button opens the thing's file, first resolving saved layouts to their referenced
 * document, and the two component buttons ask the view model to open details for component 1 or 2.
 * Every handler casts DataContext, so the control must be bound to that view model type before any
 * click.
 */
using System.Windows.Controls;
using System.Windows;
using Telbevex.UI.Core.ActivityDetails.External;
using Telbevex.Desktop.GeneralControls;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Base.External;
using Telbevex.Base.Objects.Dad;
using Telbevex.Desktop.GeneralControls.Attachments;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.WorldUiInterop;

/// <summary>
/// User Control to be able to see relevant details of a Linked Thing
/// </summary>
public partial class ObjectSummaryControl : UserControl
{
    private const int DadLayoutThingCode = 1819;

    public ObjectSummaryControl()
    {
        this.InitializeComponent();
        this.btnComponent1.Click += BtnComponent1_Click;
        this.btnComponent2.Click += BtnComponent2_Click;
        this.btnOpenDocument.Click += BtnOpenDocument_Click;
    }

    private async void BtnOpenDocument_Click(object sender, RoutedEventArgs e)
    {
        ObjectSummary_VM vm = (ObjectSummary_VM)this.DataContext;
        // Things with this code are saved layouts: the file to open is the referenced document
        // found in RefFiles, not the layout object itself.
        if (vm.sw.Obj.C == DadLayoutThingCode)
        {
            // A saved layout may have no document to open; that is reported, not treated as an error.
            XObj? refDoc = DadLocalFileRules.SavedLayoutDocument(vm.sw.RefFiles);

            if (refDoc == null)
            {
                Display.Notify("No document",
                    "This saved layout has no document in dad.",
                    Display2.Category.Error);
                return;
            }

            // The opened object copies the referenced document's fields, but its name D comes from
            // SavedLayoutDocumentName, built from the layout's name and the document's name.
            AttachmentFileObject_FromWorld file = new AttachmentFileObject_FromWorld(new XObj
            {
                id = refDoc.id,
                B = refDoc.B,
                C = refDoc.C,
                D = DadLocalFileRules.SavedLayoutDocumentName(vm.sw.Obj.D, refDoc.D),
                E = refDoc.E,
                Project = refDoc.Project,
                SystemAtts = refDoc.SystemAtts,
            });

            await FileOperations.OpenFileButCheckIfItExistAndPromptUser(file);
        }
        else
        {
            // Any other thing is opened as its own file object.
            AttachmentFileObject_FromWorld file = new AttachmentFileObject_FromWorld(vm.sw.Obj);

            await FileOperations.OpenFileButCheckIfItExistAndPromptUser(file);
        }
    }

    private void BtnComponent1_Click(object sender, RoutedEventArgs e)
    {
        ObjectSummary_VM vm = (ObjectSummary_VM)this.DataContext;

        // The number picks which of the two components the view model opens.
        vm.OpenComponentDetails(1);
        return;
    }

    private void BtnComponent2_Click(object sender, RoutedEventArgs e)
    {
        ObjectSummary_VM vm = (ObjectSummary_VM)this.DataContext;

        vm.OpenComponentDetails(2);
        return;
    }
}
