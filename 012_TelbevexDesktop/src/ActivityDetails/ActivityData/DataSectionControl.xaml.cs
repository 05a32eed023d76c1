using System.Windows;
using System.Windows.Controls;
using Telbevex.UI.Core.ActivityDetails.Data;

namespace Telbevex.Desktop.ActivityDetails.ActivityData
{
    /// <summary>
    /// Renders the rows of a data section.
    /// </summary>
    public partial class DataSectionControl : UserControl
    {
        /// <summary>
        /// Defaults to 3, the same default as ColumnFlowPanel.ColumnCap.
        /// </summary>
        public static readonly DependencyProperty ColumnCapProperty = DependencyProperty.Register(
            nameof(ColumnCap), typeof(int), typeof(DataSectionControl),
            new PropertyMetadata(3));

        /// <summary>The column cap this section lays its rows out in.</summary>
        public int ColumnCap { get => (int)GetValue(ColumnCapProperty); set => SetValue(ColumnCapProperty, value); }

        public DataSectionControl()
        {
            InitializeComponent();
        }
    }
}
