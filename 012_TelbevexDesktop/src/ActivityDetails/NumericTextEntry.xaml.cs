/*
 * A text box that keeps its input numeric and checks typed confirmation numbers. Typed and pasted
 * text are each tested with Helpers.IsNumeric and rejected when the test fails, while the space
 * key is swallowed at key-down. IsEqualTo compares the parsed text with a required number and
 * shows an error notice on a mismatch.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telbevex.Base;

namespace Telbevex.Desktop.ActivityDetails
{
    /// <summary>
    /// Interaction logic for NumericTextEntry.xaml
    /// </summary>
    public partial class NumericTextEntry : TextBox
    {
        public NumericTextEntry()
        {
            InitializeComponent();
            this.PreviewKeyDown += new KeyEventHandler(TextPreviewKeyDown);
        }

        public bool IsEqualTo(int expectedValue)
        {
            try
            {
                var value = 0;
                // A failed parse leaves value at 0, so empty or non-numeric text such as "" or
                // "12a" counts as 0 and passes only when expectedValue is 0.
                int.TryParse(this.Text, out value);
                if (value != expectedValue)
                {
                    // Thrown only to reach the catch below, which turns the message into an error
                    // notice and a false result.
                    throw new Exception(String.Format("As a safety precaution you must enter {0} before running this command.", expectedValue));
                }
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, WpfInterop.Display2.Category.Error);
                return false;
            }
            return true;
        }

        private void TextPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here at the key level, separately from the text-input check.
            e.Handled = e.Key == Key.Space;
        }

        private void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Helpers.IsNumeric(e.Text);
        }

        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                var pastedText = (String)e.DataObject.GetData(typeof(String));
                if (!Helpers.IsNumeric(pastedText))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                // Anything pasted that is not a string, such as a file list or an image, is
                // refused outright.
                e.CancelCommand();
            }
        }
    }
}
