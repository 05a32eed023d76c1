/*
 * Code-behind for a search panel. It creates a QuickSearch_VM as its DataContext and passes button
 * clicks, the Enter key and double-clicks on to that view model. A right-click on one of four
 * result lists is handled in two steps. A preview handler first records which list was hit. A
 * mouse-down handler on the whole control, which also receives events already handled, then builds
 * a context menu for that list's selected items.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.Desktop.GeneralControls.QuickSearch
{
	public partial class QuickSearchControl : UserControl
	{
		public QuickSearchControl()
		{
			InitializeComponent();

			// Passing true means this handler still runs after a ListView has marked the
			// mouse-down as handled. It depends on the preview right-button handlers below having
			// already recorded the list.
			AddHandler(MouseDownEvent, new MouseButtonEventHandler(OnLvw_MouseDown), true);

			lvwActivities.PreviewMouseRightButtonDown += OnLvw_PreviewMouseDown;
			lvwComponents.PreviewMouseRightButtonDown += OnLvw_PreviewMouseDown;
			lvwConnectors.PreviewMouseRightButtonDown += OnLvw_PreviewMouseDown;
			lvwSavedLayouts.PreviewMouseRightButtonDown += OnLvw_PreviewMouseDown;

			btnSearch.Click += OnBtnSearch_Click;

			txtSearch.PreviewKeyDown += OnTxtSearch_KeyDown;

			lvwKedge.MouseDoubleClick += OnLvwKedge_DoubleClick;

			btnOverflow.PreviewMouseLeftButtonDown += OnBtnOverflow_LeftClick;
			btnOverflow.PreviewMouseRightButtonDown += OnBtnOverflow_RightClick;

			btnExcel1.Click += BtnExcel_Click;
			btnExcel2.Click += BtnExcel_Click;
			btnExcel3.Click += BtnExcel_Click;

			// Every handler casts DataContext back to QuickSearch_VM, so a DataContext of any
			// other type makes those casts throw.
			this.DataContext = new QuickSearch_VM();
		}

		private void BtnExcel_Click(object sender, RoutedEventArgs e)
		{
			QuickSearch_VM vm = (QuickSearch_VM)DataContext;
			// The three export buttons share one handler, and the sender picks the number passed
			// on; for example, btnExcel2 exports 2.
			if (sender == btnExcel1)
			{
				vm.ExportToExcel(1);
			}
			else if (sender == btnExcel2)
			{
				vm.ExportToExcel(2);
			}
			else if (sender == btnExcel3)
			{
				vm.ExportToExcel(3);
			}
		}

		private void OnBtnOverflow_LeftClick(object sender, RoutedEventArgs e)
		{
			QuickSearch_VM vm = (QuickSearch_VM)DataContext;
			vm.OpenAESpreadsheet(null);
		}

		private void OnBtnOverflow_RightClick(object sender, RoutedEventArgs e)
		{
			QuickSearch_VM vm = (QuickSearch_VM)DataContext;
			ContextFunctions.ResultsMenu menu = new ContextFunctions.ResultsMenu(vm);
			menu.IsOpen = true;
		}

		private void OnBtnSearch_Click(object sender, RoutedEventArgs e)
		{
			QuickSearch_VM vm = (QuickSearch_VM)DataContext;
			vm.Go();
		}

		private void OnTxtSearch_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				QuickSearch_VM vm = (QuickSearch_VM)DataContext;
				// Copies the box text explicitly before Go, so the search uses what is in the box
				// when Enter is pressed. Marking the key handled stops it going further.
				vm.SearchText = txtSearch.Text;
				vm.Go();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Set by the preview right-button handler and cleared when OnLvw_MouseDown reads it, so a
		/// later mouse-down outside the lists finds null.
		/// </summary>
		ListView? _currentLvw = null;

		private void OnLvw_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			_currentLvw = sender as ListView;
		}

		private void OnLvwKedge_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			QuickSearch_VM.KedgeResultRow? row =
				lvwKedge.SelectedItem as QuickSearch_VM.KedgeResultRow;
			if (row == null)
			{
				return;
			}

			Base.Kedge.KedgeSchema schema = App.CurrentScopeContainer?.CurrentKedgeSchema
				?? Base.Kedge.KedgeSchema.Empty;

			Desktop.WorldUiInterop.SchemaDriven.KedgeObjectDetailsWindow.Show(row.id, schema);
		}

		private async void OnLvw_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.RightButton != MouseButtonState.Pressed) { return; }
			if (_currentLvw == null) { return; }
			ListView lvw = _currentLvw;
			_currentLvw = null;
			if (lvw.SelectedItems.Count == 0) { return; }

			_menu = new ContextFunctions.Menu((QuickSearch_VM)DataContext);

			// Activity rows are wrappers, so their _ai instances are collected. Every other list's
			// items are cast directly to XObj in the foreach.
			if (lvw == lvwActivities)
			{
				List<Base.Objects.ActivityInstance> ais = new List<Base.Objects.ActivityInstance>();
				foreach (Desktop.GeneralControls.ActivityListView.ActivityListItem_VM o in lvw.SelectedItems)
				{
					ais.Add(o._ai);
				}
				if (await _menu.PrepForPopupAsync(ais))
				{
					_menu.IsOpen = true;
				}
			}
			else
			{
				List<Base.External.XObj> ais = new List<Base.External.XObj>();
				foreach (Base.External.XObj o in lvw.SelectedItems)
				{
					ais.Add(o);
				}
				if (await _menu.PrepForPopupAsync(ais))
				{
					_menu.IsOpen = true;
				}
			}
		}

		private ContextFunctions.Menu? _menu = null;
	}
}
