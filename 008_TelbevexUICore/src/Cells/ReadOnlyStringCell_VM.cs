/*
 * Read-only text cell holding a string fixed at construction, with no record.
 */
namespace Telbevex.UI.Core.Cells
{
	public class ReadOnlyStringCell_VM : Cell_VM
    {

        private string _ValueString;
        public string ValueString
        {
            get { return _ValueString; }
            private set
            {
                _ValueString = value;
            }
        }

        public ReadOnlyStringCell_VM(int col, string str)
		{
			Col = col;
            _ValueString = str;
		}

		public override void CalcMyWidthUsingVM()
		{
			// Under the default measure, null text measures 0, giving 10, which is then raised to
			// 40.
			CellWidth = (int)CellServices.MeasureTextWidth(_ValueString, 12) + 10;
            if (CellWidth < 40)
                CellWidth = 40;
        }

    }
}
