/*
 * Runs a PDF export for a list of activity instances from a dialog window. Init makes an
 * ActivityDetailsExportOptions_VM the DataContext. The Create button saves its settings, then
 * loads and exports each activity in turn with progress updates. When merging is ticked and no
 * export threw, the per-activity files and any leading and trailing PDFs are merged into one file
 * before the window closes.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions {
	/// <summary>
	/// Interaction logic for ExportActivities.xaml
	/// </summary>
	public partial class ExportActivities : CustomChromeWindow {

		public ExportActivities() {
			InitializeComponent();
			btnCreate.Click += OnBtnCreate_Click;
			btnCancel.Click += OnBtnCancel_Click;
		}

		private List<ActivityInstance> ais;

		public async Task Init(List<ActivityInstance> ais, bool openAfterExport) {
			this.ais = ais;

			// Create stays disabled while the view model is built, because the click handler casts
			// DataContext to the options type.
			btnCreate.IsEnabled = false;

			var options = new ActivityDetailsExportOptions_VM();
			options.OpenFileAfterExport = openAfterExport;
			// Merging is only offered when more than one activity is chosen.
			options.MassiveMergeAllowed = ais.Count > 1;
			options.ExportCount = ais.Count;

			DataContext = options;

			btnCreate.IsEnabled = true;
		}

		private void OnBtnCancel_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		private async void OnBtnCreate_Click(object sender, RoutedEventArgs e) {
			btnCreate.IsEnabled = false;
			var vm = (ActivityDetailsExportOptions_VM)DataContext;
			vm.SaveSettings();

			// A 1-based counter for the progress text, for example "Activity 2/5".
			int i = 1;

			List<ActivityDocumentForExport_VM> afes = new List<ActivityDocumentForExport_VM>();

			try {
				vm.ProgressHeader = "Exporting";
				foreach(ActivityInstance ai in ais) {
					vm.Update_Busy_Status(true, $"Activity {i}/{ais.Count} - '{ai.D}' - Loading...", i, ais.Count);
					var afe = new ActivityDocumentForExport_VM(vm);

					await afe.Init(ai.id);

					// Documents are collected only when merging is ticked; an empty list later
					// skips the merge.
					if(vm.MassiveMergeTicked) afes.Add(afe);


					vm.Update_Busy_Status(true, $"Activity {i}/{ais.Count} - '{ai.D}' - Exporting...", i, ais.Count);
					var exporter = new ActivityExporter(vm);
					await exporter.ExportToPDF(afe, vm);
					
					i++;
				}
			} catch(Exception ex) {
				// Any failure drops the collected list, so no partial merge runs.
				afes.Clear();
				Display.Notify("Error", "Error exporting this type of PDF. " + ex.Message, Display2.Category.Error);
			} finally {
				vm.Update_Busy_Status(false, "");
			}

			if(afes.Count > 0) {
				vm.ProgressHeader = "Merging";
				vm.Update_Busy_Status(true, $"Merging {afes.Count} activities...", 0, 0);

				var action = new Telbevex.Base.JsonMapping.PdfMerge.PdfMergeAction();
				action.WorkingDirectory = vm.OutputDirectory;
				action.FinalFileName = @"MergedActivities.pdf";
				action.InputFileList = new List<Telbevex.Base.JsonMapping.PdfMerge.PdfMergeFile>();

				foreach(var afe in afes) {
					// The first activity's file becomes OriginalFilename and the rest go into
					// InputFileList. For activities A, B and C this gives A_final.pdf, then
					// B_final.pdf and C_final.pdf, with the trailing PDFs appended after them.
					if(action.OriginalFilename == null || action.OriginalFilename == "") {
						action.OriginalFilename = afe.shortFilenameNoExtension + "_final.pdf";
					}
					else {
						action.InputFileList.Add(new Telbevex.Base.JsonMapping.PdfMerge.PdfMergeFile(afe.shortFilenameNoExtension + "_final.pdf"));
					}
				}

				action.LeadingFileList = vm.LeadingPdfFiles();
				action.InputFileList.AddRange(vm.TrailingPdfFiles());

				await MergePdfs.Go(action);
			}

			// The window closes after a successful run and after a caught export error alike, so
			// Create is never re-enabled.
			Close();
		}
	}
}
