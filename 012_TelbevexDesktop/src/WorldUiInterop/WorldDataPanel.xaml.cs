/*
 * Builds a read-only, grouped view of an object's attributes at run time inside the spData panel.
 * Init may first add a reference-files group backed by an attachment list. It then turns each
 * section of a DadObjectData_VM into a group box holding a three-column grid of label, divider
 * line and value. SetIsPresentation later walks those group boxes to switch the attachment list's
 * presentation mode, so it only has an effect after Init has filled the panel. Hyperlink values
 * open through the shared file-operations helper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shapes;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.DadConnections;
using Telbevex.Base.ViewModels.Data;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.GeneralControls.Attachments;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.WorldUiInterop
{
    /// <summary>
    /// Interaction logic for WorldDataPanel.xaml
    /// </summary>
    public partial class WorldDataPanel : UserControl
    {
        /// <summary>
        /// Wrapped object last passed to Init; it is the source for both the reference-files group
        /// and the attribute sections.
        /// </summary>
        DadObjectWrapper           _sow;
        XObj                       _externalObj;

        public WorldDataPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears and rebuilds the whole panel on each call, so calling it again replaces content
        /// rather than appending to it; a null sow skips the reference-files group.
        /// </summary>
        public void Init( XObj externalObj, DadObjectWrapper sow )
        {
            _sow        = sow;
            _externalObj = externalObj;

            Style groupStyle    = (Style)Application.Current.FindResource("GroupBox_AttributeGroup");
            GroupBox groupBox   = null;
            Grid     grid       = null;
            var obj             = new DadObjectData_VM(_sow);

            spData.Children.Clear();

            // Reference files get their own group at the top, but only when there are any and the
            // object is not a saved-layout folder.
            if(  (_sow != null)
              && (_sow.RefFiles != null)
              && (_sow.RefFiles.Count > 0)
              && (_sow.Obj.C    != (int)Base.DADids.SubTypes.Folder_SavedLayout) )
            {
                groupBox = new GroupBox() {  Header = ("Reference Files"), Style = groupStyle };

                // The attachment list reads its files from the wrapper through Init_SimObj; its
                // view model is what SetIsPresentation later looks for.
                var attachments = new AttachmentListView() { Margin = new Thickness(4) };
                attachments.Init_SimObj(_sow);
                groupBox.Content = attachments;

                spData.Children.Add(groupBox);
            }


            foreach( var section in obj.Sections )
            {
                groupBox      = new GroupBox() { Header = (section.Header), Style = groupStyle };
                grid          = new Grid();
                groupBox.Content = grid;
                spData.Children.Add(groupBox);

                // Column 0 sizes to the widest label, column 1 is a fixed 5-pixel gutter holding
                // the vertical line, and column 2 takes the remaining width for values.
                grid.ColumnDefinitions.Add( new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) } );
                grid.ColumnDefinitions.Add( new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Pixel) }  );
                grid.ColumnDefinitions.Add( new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) } );

                var dataLine                        = new Rectangle();
                    dataLine.Fill                   = Brushes.LightGray;
                    dataLine.Width                  = 1;
                    dataLine.HorizontalAlignment    = HorizontalAlignment.Center;
                Grid.SetColumn( dataLine, 1 );
                // A row span of 100 lets one rectangle run down the gutter across every row the
                // loop adds, as long as there are no more than 100 rows; WPF clamps the span to
                // the rows that exist.
                Grid.SetRowSpan( dataLine, 100);
                grid.Children.Add(dataLine);


                // rl is the next free grid row: each attribute takes one row and each divider
                // after it another, so with three attributes the values land in rows 0, 2 and 4
                // and the dividers in rows 1 and 3.
                int rl = 0;
                foreach( var att in section.Atts )
                {
                   grid.RowDefinitions.Add( new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) } );

                   var label            = new Label() { Content=att.da.D, FontSize=12.0, VerticalAlignment = VerticalAlignment.Center };
                   grid.Children.Add(label);
                   Grid.SetRow( label, rl );

                    switch( att.da.C )
                    {
                        case DataAtt.DataTypes.Hyperlink:
                            // Hyperlink - value is a URL/path string, rendered clickable.
                            var linkText = att.da.DataRec.vString();

                            // Null or empty link text adds nothing to column 2, leaving the label
                            // without a value.
                            if( linkText != null && linkText.Length > 0 )
                            {
                                var hyperlink = new Hyperlink();
                                hyperlink.Inlines.Add( linkText );

                                // A string that Uri cannot parse, such as a bare relative name,
                                // throws here; the catch keeps the text shown as a hyperlink with
                                // no target and no navigation handler.
                                try
                                {
                                    var hyperlink_URI     = new Uri(linkText);
                                    hyperlink.NavigateUri = hyperlink_URI;

                                    hyperlink.RequestNavigate += OnHyperlink_RequestNavigate;
                                }
                                catch( Exception ) { }

                                var textBlock = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
                                textBlock.Inlines.Add( hyperlink );

                                grid.Children.Add( textBlock );

                                Grid.SetColumn( textBlock, 2 );
                                Grid.SetRow(    textBlock, rl );
                            }
                            break;

                        case DataAtt.DataTypes.Boolean:
                            // Flag (boolean) - display a checkbox, checked if the value represents true.
                            var checkbox              = new CheckBox();
                                checkbox.VerticalAlignment = VerticalAlignment.Center;
                                // Disabled so the box only reports the value and cannot be toggled
                                // by the user.
                                checkbox.IsEnabled        = false;
                                checkbox.Margin           = new Thickness(4);

                            object flagValue = att.da.DataRec.v;
                            // Only the strings "1" and "-1" count as true; any other string, a
                            // non-string value or null leaves the box unchecked.
                            if( flagValue != null && flagValue is string )
                            {
                                string flagString = (string)flagValue;
                                checkbox.IsChecked = (flagString == "1" || flagString == "-1");
                            }

                            grid.Children.Add(checkbox);

                            Grid.SetColumn( checkbox, 2 );
                            Grid.SetRow(    checkbox, rl );
                            break;

                        default:
                            // Any other type renders as plain text.
                            var value = new TextBlock()
                            {
                                Margin            = new Thickness(3),
                                Text              = att.da.DataRec.vString(),
                                FontSize          = 12.0,
                                VerticalAlignment = VerticalAlignment.Center,
                                TextWrapping      = TextWrapping.Wrap,
                            };
                            grid.Children.Add(value);

                            Grid.SetColumn( value, 2 );
                            Grid.SetRow(    value, rl );
                            break;
                    }


                    // Dividers go only between attributes because the comparison is by reference
                    // against the last item, so a section with one attribute gets none, and an
                    // item that is the same object as the last one also gets none.
                    if( att != section.Atts[ section.Atts.Count - 1 ] )
                    {
                        // The 1-pixel row gives the divider its own slot, which is why rl moves
                        // past it here before the attribute's own increment below.
                        grid.RowDefinitions.Add( new RowDefinition() { Height = new GridLength(1, GridUnitType.Pixel) } );

                        rl++;

                        var divider                 = new Rectangle();
                            divider.Stroke            = Brushes.LightGray;
                            divider.Height            = 1;
                            divider.StrokeThickness   = 0.5;
                            divider.Opacity           = 0.5;
                        grid.Children.Add(divider);

                        Grid.SetColumn( divider, 0 );
                        Grid.SetColumnSpan( divider, 3 );
                        Grid.SetRow( divider, rl );
                    }
                    
                    rl++;
                }
            }

            // The no-data label depends only on sections; a reference-files group on its own still
            // leaves the label visible.
            if( obj.Sections.Count > 0 )
            {
                lblNoData.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblNoData.Visibility = Visibility.Visible ;
            }
        }

        /// <summary>
        /// Sets IsPresentation on each attachment list view model found among the panel's group
        /// boxes; attribute groups hold a Grid and are passed over, and an empty panel returns at
        /// once.
        /// </summary>
        public void SetIsPresentation(bool b)
        {
            if (spData == null || spData.Children == null || spData.Children.Count == 0)
                return;

            foreach (var o in spData.Children)
            {
                if (o is GroupBox)
                {
                    var gb = o as GroupBox;
                    if (gb.Content is AttachmentListView)
                    {
                        var al = gb.Content as AttachmentListView;
                        var vm = al.DataContext;
                        if (vm is AttachmentList_VM)
                        {
                            (vm as AttachmentList_VM).IsPresentation = b;
                        }
                    }
                }
            }
        }//end SetIsPresentation()

        private void OnHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The absolute form of the hyperlink's target goes to the file-operations helper, and
            // marking the event handled stops it from routing further.
            FileOperations.OpenFileOnWindows( e.Uri.AbsoluteUri );
            e.Handled = true;
        }

    }
}
