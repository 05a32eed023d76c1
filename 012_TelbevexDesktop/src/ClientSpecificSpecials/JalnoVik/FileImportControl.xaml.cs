/*
 * Hosts a three-step file import in which the buttons drive FileImport_VM through picking and
 * loading a file, checking its format and performing the import. Init must run before any button
 * is used, because each handler casts DataContext to the view model that Init creates. Every
 * handler shows errors as a notification and clears the busy state in finally, so a failed step
 * leaves the control usable. FileImportRow_VM is an export row whose match settings are keyed to a
 * lot number.
 */
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.SimUiInterop.ViewModels;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ClientSpecificSpecials.JalnoVik
{
    /// <summary>
    /// Interaction logic for FileImportControl.xaml
    /// </summary>
    public partial class FileImportControl : UserControl
    {
        public FileImportControl()
        {

            InitializeComponent();
            btn1.Click += Btn1_Click;
            btn2.Click += Btn2_Click;
            btn3.Click += Btn3_Click;
        }

        /// <summary>
        /// DataContext is set before vm.Init is awaited, so bindings attach to the view model while
        /// it is still loading.
        /// </summary>
        public async Task Init()
        {
            FileImport_VM vm = new FileImport_VM();
            this.DataContext = vm;
            await vm.Init();
        }

        /// <summary>
        /// Errors are caught here because an async void handler has no caller to pass them to.
        /// </summary>
        private async void Btn1_Click(object sender, RoutedEventArgs e)
        {
            FileImport_VM vm = (FileImport_VM)this.DataContext;
            try
            {
                vm.Update_Busy_Status(true, "Select File");
                await vm.Step1_FindAndLoadFile(grid1);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                vm.Update_Busy_Status(false, "");
            }
        }

        private async void Btn2_Click(object sender, RoutedEventArgs e)
        {
            FileImport_VM vm = (FileImport_VM)this.DataContext;
            try
            {
                // Steps 2 and 3 set their own progress header before marking the view busy, while
                // step 1 keeps whatever header is current.
                vm.ProgressHeader = "Verify File Contents";
                vm.Update_Busy_Status(true, "Loading...");
                await vm.Step2_ValidateFormat(grid1);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                vm.Update_Busy_Status(false, "");
            }
        }
        private async void Btn3_Click(object sender, RoutedEventArgs e)
        {
            FileImport_VM vm = (FileImport_VM)this.DataContext;
            try
            {
                vm.ProgressHeader = "Perform Import";
                vm.Update_Busy_Status(true, "Loading...");
                await vm.Step3_Go();
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                vm.Update_Busy_Status(false, "");
            }

        }

    }

    public class FileImportRow_VM : ApiExportRowItem_VM
    {

        /// <summary>
        /// Passes null and zeros for the base row's other arguments. The lot number is used both as
        /// the match value and as the new tag value, under a fixed match type.
        /// </summary>
        public FileImportRow_VM(CachedImages ci, int row, string LotNo)
            : base(ci, row, null, 0, LotNo, 0)
        {
            dataLakeRow.match_type = "DAD:Tag Name";
            dataLakeRow.match_new_tag_value = LotNo;
            dataLakeRow.match_value = LotNo;
        }
       
    }

}
