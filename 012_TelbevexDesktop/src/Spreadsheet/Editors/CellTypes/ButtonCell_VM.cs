/*
 * Shows a caption as a clickable cell in the spreadsheet, and opens the file behind it when that
 * object is a file. The constructor decides once whether the button is enabled and valid.
 * LinkClicked repeats the same object test at click time. While the file opens, the cell's busy
 * status is set, and it is cleared afterwards. Any exception is caught and shown to the user as a
 * notification.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.GeneralControls.Attachments;
using Telbevex.UI.Core.Cells;
using Telbevex.WpfInterop;
using System;
using Telbevex.Base.External;

namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
    public class ButtonCell_VM : Cell_VM
    {
        public String Caption { get; set; }


        private bool _IsValid;
        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; OnPropertyChanged("IsValid"); }
        }

        private Telbevex.Base.Objects.Obj _obj;

        private System.Windows.Input.ICommand _LinkClickCommand;


        public ButtonCell_VM(String caption, Obj obj, int col)
        {
            this.Caption = caption;
            this.Col = col;
            this._obj = obj;

            // Only an XObj of the File type gets an enabled, valid button. Every other object keeps
            // the defaults, and LinkClicked does nothing for it.
            if (_obj is XObj && _obj.B == (int)Base.DADids.Types.File)
            {
                IsEnabled = true;
                IsValid = true;

            }
        }

        public override void CalcMyWidthUsingVM()
        {

            // Width is the caption's measured width in Arial at size 12, plus 80, and never less
            // than 40. For example, a caption measuring 50 gives 130.
            CellWidth = (int)Helpers.MeasureString(Caption, new System.Windows.Media.Typeface("Arial"), 12).Width + 80;
            if (CellWidth < 40)
                CellWidth = 40;
        }




        public System.Windows.Input.ICommand LinkClickCommand
        {
            get
            {
                // Created on first read and reused after that. Its can-execute check is
                // LinkCanExecute.
                return _LinkClickCommand ?? (_LinkClickCommand = new CommandHandler(() => LinkClicked(), () => LinkCanExecute));
            }
        }

        public bool LinkCanExecute
        {
            get { return true; }
        }


        /// <summary>
        /// Declared async void, so callers cannot await it. Every failure is handled by the catch
        /// below rather than passed back to the caller.
        /// </summary>
        public async void LinkClicked()
        {
            try
            {
                if (_obj is XObj && _obj.B == (int)Base.DADids.Types.File)
                {
                    this.Update_Busy_Status(true, "Opening...");
                    await AppWorkflows.FileOperations.OpenFileButCheckIfItExistAndPromptUser(new AttachmentFileObject_FromWorld(_obj as XObj));
                    this.Update_Busy_Status(false, "");
                }
            }
            catch (Exception exc)
            {
                // Clearing the status here means a failure does not leave the cell showing
                // "Opening...".
                this.Update_Busy_Status(false, "");
                Display.Notify("Button Failed", "Error on internal button function. " + System.Environment.NewLine + exc.Message + ".", WpfInterop.Display2.Category.Error);
            }
        }



    }

}
