/*
 * Plain holder pairing a step's number and title, both kept as strings that start out empty.
 */
using Telbevex.Base;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telbevex.Desktop.RaiseActivityTab.Import
{
    public class StepTitleItem
    {
        public string Number { get; set; } = "";
        public string Title { get; set; } = "";
    }
}
