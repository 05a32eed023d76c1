/*
 * Defines the view models and row control for the layer-links grids. LayerLinksGrid_VM turns one
 * layer's relationship items into LayerLinksRow_VM rows with a fixed height and a cached icon.
 * LayerLinksRowControl builds its columns from a BaseRow_VM DataContext when it initializes,
 * reports per-column widths for auto-fitting, and opens a context menu for its row's object on
 * right-click. Dispose detaches that right-click handler.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.BindableMVVMGrid;
using Telbevex.Desktop.SimUiInterop.ContextFunctions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System;
using System.Collections.Generic;

namespace Telbevex.Desktop.SimUiInterop.Relationships
{
    public class LayerLinksRow_VM
    {
        /// <summary>
        /// Rels_VM divides its maximum height by this value to decide how many rows go into each
        /// grid, so changing it changes how layers are split.
        /// </summary>
        public const double ROW_HEIGHT = 31d;              // This is a fixed height...

        public Relationships_Item item { get; private set; }
        public double RowHeight { get { return ROW_HEIGHT; } }
        public ImageSource Icon { get; set; }

        public String D { get; set; }
        public String Location { get; set; }
        public String Type { get; set; }

        /// <summary>
        /// D, Location and Type are copied once here, so later changes to the source item do not
        /// show in the row. The icon is looked up by the item's IconName in the shared image cache.
        /// </summary>
        public LayerLinksRow_VM(Relationships_Item source_item, CachedImages ci)
        {
            item = source_item;
            Icon = ci.GetIcon(item.IconName).ImageSource;
            D = item.D;
            Location = item.Location;
            Type = item.Type;
        }
    }


    public class LayerLinksGrid_VM
    {
        private Relationships_Layer _item;
        public string Layer_Name { get; private set; }
        public List<LayerLinksRow_VM> Rows { get; set; } = new();

        /// <summary>
        /// A null layer leaves Layer_Name null and Rows empty. A layer with null Items gets a name
        /// but no rows.
        /// </summary>
        public LayerLinksGrid_VM(Relationships_Layer source_item, CachedImages ci)
        {
            _item = source_item;
            if(_item == null) return;
            Layer_Name = _item.Layer_Name;

            int dex = 0;
            if(_item.Items != null)
            {
                foreach (var relsitem in _item.Items)
                {
                    var newSimObjRowVm = new LayerLinksRow_VM(relsitem, ci);
                    Rows.Add(newSimObjRowVm);
                    dex++;
                }
            }
        }
    }

    /// <summary>
    /// Each constructor fills only one of the two properties, making the cell either a text cell or
    /// an icon cell; the other property stays null.
    /// </summary>
    public class LayerLinksCell_VM : BaseCell_VM
    {
        public string ValueString { get; set; }
        public ImageSource Icon { get; set; }

        public LayerLinksCell_VM(string caption)
        {
            this.ValueString = caption;
        }

        public LayerLinksCell_VM(ImageSource icon)
        {
            this.Icon = icon;
        }
    }

    /// <summary>
    /// Interaction logic for LayerLinksRowControl.xaml
    /// </summary>
    public partial class LayerLinksRowControl : Grid, IRowControl, IDisposable
    {
        private Grid _myGrid;
        private bool disposedValue;

        public LayerLinksRowControl()
        {
            InitializeComponent();
            // The right-click handler is attached to the background rectangle rectBG and removed
            // again in Dispose.
            this.rectBG.MouseRightButtonDown += Row_MouseRightButtonDown;
        }

        /// <summary>
        /// The disposedValue flag makes repeated Dispose calls harmless, so the handler is removed
        /// only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.rectBG.MouseRightButtonDown -= Row_MouseRightButtonDown;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Columns are added only on the first call, because _myGrid is set before the DataContext
        /// is checked. If the DataContext is not a BaseRow_VM at that moment, no columns are added
        /// and later calls do not retry.
        /// </summary>
        private void Grid_Initialized(object sender, EventArgs e)
        {
            if (_myGrid == null)
            {
                if (sender == null) return;
                _myGrid = (Grid)sender;           // Set myGrid to be the current Grid.

                BaseRow_VM? row = this.DataContext as BaseRow_VM;
                if (row != null)
                {
                    row.AddColumnsToGrid(_myGrid, true);
                }
            }
        }

        /// <summary>
        /// Returns one width per grid child, in child order, or an empty list before initialization
        /// or when there are no children. Each child must be a ContentPresenter with a visual child
        /// at index 0, or the cast throws.
        /// </summary>
        public List<double> GetAutoFitColumnMeasurements()
        {
            var autofitWidths = new List<double>();

            if (_myGrid == null || _myGrid.Children.Count==0)
                return autofitWidths;

            foreach (ContentPresenter cp in _myGrid.Children)
            {
                UIElement content = (UIElement)VisualTreeHelper.GetChild(cp, 0);

                // We're letting the UI size this per the border's height...
                double desWidth=content.DesiredSize.Width;

                if (content is TextBox)
                {
                    TextBox t = (TextBox)content;

                    // Text longer than 10 characters is measured with the box's own font, and its
                    // horizontal margins are added. The larger of that and DesiredSize wins: for
                    // example, text measuring 120 with 4 + 4 margins gives 128, which beats a
                    // desired 80. Empty text gives 0, and 1–10 characters keep DesiredSize.
                    if (t.Text.Length > 10)
                    {
                        var typeface = new Typeface(t.FontFamily, t.FontStyle, t.FontWeight, t.FontStretch);
                        FormattedText formattedText = new FormattedText(
                            t.Text,
                            System.Globalization.CultureInfo.CurrentCulture,
                            System.Windows.FlowDirection.LeftToRight,
                            typeface,
                            t.FontSize,
                            Brushes.Black);

                        double textWidth = formattedText.Width + t.Margin.Left + t.Margin.Right;

                        if (textWidth > desWidth)
                            desWidth = textWidth;
                    }
                    else if (t.Text.Length == 0)
                    {
                        // Tighten it up and don't consider the width style tag...
                        desWidth = 0;
                    }
                    else
                    {
                        // Short text - default to the content's desired width...
                    }
                }
                else
                {
                    // It's a non-textbox..., add it as-is
                }

                // Add the final width...
                autofitWidths.Add(desWidth);
            }

            return autofitWidths;
        }

        private async void Row_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The DataContext must be a LayerLinksRow_VM. The menu is prepared for the single
            // object behind this row.
            LayerLinksRow_VM rowVm=(LayerLinksRow_VM)this.DataContext;

            Telbevex.Desktop.SimUiInterop.ContextFunctions.Menu _menu = new Telbevex.Desktop.SimUiInterop.ContextFunctions.Menu();

            // Show the context menu
            if(await _menu.PrepForPopupAsync(new List<Obj>() {
                rowVm.item.xobj
            }))
                _menu.IsOpen = true;

            e.Handled = true;
        }
    }
}
