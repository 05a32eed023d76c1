using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static Telbevex.Base.Business.CriticalPath;

namespace Telbevex.Desktop.WBS
{
/// <summary>
/// Read-only flat list of the dependency relations stored for one work package (both
/// that it depends on and that depend on it), rendered straight from the two
/// <c>GetTier1ForApiAsync</c> result sets. Editing happens in the Dependency Maps window.
/// </summary>
public partial class DependencyListWindow
{
	/// <summary>True when the user asked to switch to the Dependency Maps editor.</summary>
	public bool OpenDependencyMapsRequested { get; private set; }

	/// <summary>
	/// Owned by the main window so CenterOwner in the XAML has a window to center on.
	/// </summary>
	public DependencyListWindow()
	{
		InitializeComponent();
		Owner = Application.Current.MainWindow;

		// Sets DialogResult before closing so ShowDialog returns true and the caller can read
		// OpenDependencyMapsRequested; Close alone leaves the result false.
		btnOpenMaps.Click += (_, _) =>
		{
			OpenDependencyMapsRequested = true;
			DialogResult = true;
			Close();
		};
		btnClose.Click += (_, _) => Close();
	}

	/// <summary>Loads the stored dependency relations for <paramref name="workPackage"/>.</summary>
	public async Task InitAsync(Base.Objects.Obj workPackage)
	{
		txtHeader.Text = $"Dependencies for: {workPackage.D}";
		Title = $"Dependencies — {workPackage.D}";
		txtStatus.Text = "Loading…";

		try
		{
			// Any failure in either query lands in the status line and leaves the grid empty
			// rather than partly filled.
			var rows = await LoadAsync(workPackage);
			dgDeps.ItemsSource = rows;
			txtStatus.Text = rows.Count == 0
				? "No dependencies stored for this work package. Author them in Dependency Maps."
				: $"{rows.Count} stored dependency(s) — read-only.";
		}
		catch (Exception ex)
		{
			txtStatus.Text = $"Could not load dependencies: {ex.Message}";
		}
	}

	/// <summary>
	/// Queries the relations where this work package is the parent and those where it is
	/// the child, both restricted to relation type 616, and skips relations already listed.
	/// </summary>
	private static async Task<List<DependencyListRow>> LoadAsync(Base.Objects.Obj workPackage)
	{
		var rows = new List<DependencyListRow>();
		// A relation returned by both queries is listed once, under the first direction seen, so
		// outgoing rows win.
		var seenRelIds = new HashSet<int>();
		var wpId = workPackage.id;

		// The work package id goes in the parent slot here and in the child slot below; both calls
		// filter on the single relation type 616.
		var outgoing = await Tools.AE.GetTier1ForApiAsync(95, 0, wpId, 0,
			[616], null, null);
		var incoming = await Tools.AE.GetTier1ForApiAsync(95, 0, 0, wpId,
			[616], null, null);

		if (outgoing is not null)
			foreach (var t1 in outgoing)
				if (t1.rel0 is not null && seenRelIds.Add(t1.rel0.id))
					rows.Add(Row("Successor of this", workPackage.D ?? "", t1.o1?.D ?? $"#{t1.rel0.idC}", t1.rel0));

		if (incoming is not null)
			foreach (var t1 in incoming)
				if (t1.rel0 is not null && seenRelIds.Add(t1.rel0.id))
					rows.Add(Row("Predecessor", t1.o1?.D ?? $"#{t1.rel0.idP}", workPackage.D ?? "", t1.rel0));

		return rows;
	}

	private static DependencyListRow Row(string direction, string pred, string succ, Base.Rel.Rel rel)
	{
		// An rtB of zero or less is shown as Finish → Start; any other value is cast straight to
		// the enum.
		var type = rel.rtB > 0 ? (DependencyType)rel.rtB : DependencyType.FinishToStart;
		return new DependencyListRow
		{
			Direction = direction,
			Predecessor = pred,
			Successor = succ,
			TypeLabel = TypeLabel(type),
			LagDays = rel.rtC
		};
	}

	private static string TypeLabel(DependencyType type) => type switch
	{
		DependencyType.FinishToStart => "Finish → Start",
		DependencyType.StartToStart => "Start → Start",
		DependencyType.FinishToFinish => "Finish → Finish",
		DependencyType.StartToFinish => "Start → Finish",
		_ => type.ToString()
	};
}

/// <summary>One displayed row of <see cref="DependencyListWindow"/>.</summary>
public class DependencyListRow
{
	/// <summary>"Successor of this" or "Predecessor" — the stored relation's direction relative to the displayed work package.</summary>
	public string Direction { get; set; } = "";
	public string Predecessor { get; set; } = "";
	public string Successor { get; set; } = "";
	public string TypeLabel { get; set; } = "";
	public int LagDays { get; set; }
}
}
