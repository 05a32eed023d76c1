/*
 * Picks a hierarchy folder and depth through a bound view model, which Init loads with the
 * caller's current values; OK and Cancel set DialogResult, and the selected properties read the
 * view model's state.
 */
using Telbevex.L4.Toolbox.Core;
using CustomChromeLibrary;
using System.Windows;
using System.Windows.Controls;


namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree;

public partial class SelectKedgeHierarchy : CustomChromeWindow
{
   public SelectKedgeHierarchy_VM VM { get; } = new();

   /// <summary>
   /// Yields 0 and an empty name when no hierarchy is selected.
   /// </summary>
   public int SelectedFolderId   => VM.SelectedHierarchy?.Id ?? 0;
   public string SelectedFolderName => VM.SelectedHierarchy?.Name ?? string.Empty;
   public int SelectedDepth      => VM.SelectedDepth;

   public SelectKedgeHierarchy()
   {
      InitializeComponent();
      DataContext = VM;

      btnOk.Click     += (_, _) => { DialogResult = true;  Close(); };
      btnCancel.Click += (_, _) => { DialogResult = false; Close(); };
   }

   /// <summary>
   /// Returns to the caller before loading finishes, since the view model's load is awaited inside
   /// an async void method.
   /// </summary>
   public async void Init(int currentFolderId, int currentDepth)
   {

      await VM.InitAsync(currentFolderId, currentDepth);
   }
}
