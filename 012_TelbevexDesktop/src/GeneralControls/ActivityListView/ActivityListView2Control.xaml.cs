/*
 * Code-behind for an activity list that stretches the name column to fill spare width and opens a
 * context menu on right-click. Each selection change rebuilds the list of selected activities,
 * which the menu receives before it opens. The menu's Refresh item calls back into Refresh, which
 * raises RefreshRequested so the owner can reload.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.GeneralControls.ActivityListView.ContextFunctions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.Desktop.GeneralControls.ActivityListView
{
    public partial class ActivityListView2Control : UserControl
    {
        Telbevex.Desktop.GeneralControls.ActivityListView.ContextFunctions.Menu _menu;

        /// <summary>
        /// Null until the first selection change, then rebuilt from scratch on every change.
        /// </summary>
        public List<ActivityInstance> _selecteds;

        private const double NameMinWidth = 350;

        public event EventHandler RefreshRequested;

        public ActivityListView2Control()
        {
            InitializeComponent();
            // Passing true registers for events that are already handled, so right-clicks still
            // arrive after the ListView's own item handling marks them handled.
            AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnLvw_MouseDown), true);
            lvw.SelectionChanged += OnLvw_SelectionChanged;
        }

        public void Refresh()
        {
            RefreshRequested?.Invoke(this, null);
        }

        public void ShowNameColumnOnly()
        {
            colLastModified.Width = 0;
            colDueDate.Width = 0;
            colLatestComments.Width = 0;
            // Forces a new measure pass, so FitNameColumn gives the freed width to the name
            // column.
            InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            FitNameColumn(constraint.Width);
            return base.MeasureOverride(constraint);
        }

        private void FitNameColumn(double offered)
        {
            // An infinite or NaN width, as offered by a horizontally scrolling parent, gives no
            // width to fill, so the current width is kept.
            if (double.IsNaN(offered) || double.IsInfinity(offered))
                return;

            if (lvw.View is not GridView gv)
                return;

            double occupied = 0;
            foreach (var column in gv.Columns)
            {
                if (column == colName)
                    continue;

                // Auto-sized columns have a NaN Width, so their rendered width is counted instead.
                occupied += double.IsNaN(column.Width) ? column.ActualWidth : column.Width;
            }

            if (spLeftButtons.Visibility == Visibility.Visible)
                occupied += spLeftButtons.ActualWidth;

            // Offered 1000 with the other columns at 470 and the button panel hidden gives
            // floor(1000 - 470 - 4) = 526. Offered 700 would give 226, so the 350 minimum applies.
            double target = Math.Max(NameMinWidth, Math.Floor(offered - occupied - 4));
            // Changes smaller than one unit are skipped, so repeated measure passes settle instead
            // of resizing again.
            if (Math.Abs(colName.Width - target) < 1)
                return;

            colName.Width = target;
        }

        private async void OnLvw_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton != MouseButtonState.Pressed) return;

            _menu ??= new Telbevex.Desktop.GeneralControls.ActivityListView.ContextFunctions.Menu(this);

            bool go = await _menu.PrepForPopupAsync(_selecteds);
            if (!go) return;

            _menu.IsOpen = true;
        }

        private void OnLvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _selecteds = [];
            if (lvw.SelectedItems != null && lvw.SelectedItems.Count > 0)
            {
                foreach(ActivityListItem_VM selectedItem in lvw.SelectedItems)
                {
                    _selecteds.Add(selectedItem._ai);
                }
            }
        }
    }
}
