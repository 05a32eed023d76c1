using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Data;

namespace Telbevex.UI.Core.Cells
{
	/// <summary>
	/// Read-only cell for a legacy pass/fail or N/A child value. Never editable.
	/// </summary>
	public class LegacyPassFailNACell_VM : DataRec_VM
	{
		public LegacyPassFailNACell_VM(DataAtt da, DataRec dr, int col) : base(da, dr, false, col)
		{
		}

		/// <summary>
		/// Hides the base ValueString; bindings through this type get the computed text, not the
		/// raw record value.
		/// </summary>
		public string ValueString => DataRowRules.LegacyPassFailNAText(da, dr);
	}
}
