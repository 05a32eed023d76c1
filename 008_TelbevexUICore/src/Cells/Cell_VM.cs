/*
 * Base for grid cells: header text, required mark and single-line state, plus an empty async Init
 * and a fixed width of 20 for derived cells to override.
 */
using System;
using System.Threading.Tasks;

using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;

namespace Telbevex.UI.Core.Cells
{
	public class Cell_VM : BaseCell_VM
    {
        public bool header_visible { get; set; } = true;

        public string header_text { get; set; }
		public string verbose_text { get; set; }
		public bool header_required { get; set; }
		/// <summary>
		/// With header_required set, a header "Name" shows as "Name *".
		/// </summary>
		public string header_required_mark => header_required ? " *" : string.Empty;

		public bool IsFullWidthCell { get; set; } = false;

        private bool _isSingleLine;
		public bool IsSingleLine
		{
			get { return _isSingleLine; }
			set { SetProperty(ref _isSingleLine, value); }
		}

		public virtual async Task Init()
		{
		}

        //Override this if your cell type needs to decide its own width.
        public override void CalcMyWidthUsingVM()
		{
			CellWidth = 20;
		}

		/// <summary>
		/// Null passes through unchanged. Otherwise the delimiter is stripped from the end by
		/// Helpers.RemoveFromEnd, then every remaining delimiter becomes a line break.
		/// </summary>
		public static string GetWrapValue(string v , string delim)
		{
			if (v != null)
			{
				v = Helpers.RemoveFromEnd(v, delim);
				v = v.Replace(delim, Environment.NewLine);
			}

			return v;
		}
	}
}
