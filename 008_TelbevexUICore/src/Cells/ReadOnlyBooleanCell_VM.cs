/*
 * Read-only check cell parsed once from a string: "1" or "-1" is true, and anything else,
 * including null, is false.
 */
namespace Telbevex.UI.Core.Cells
{
	public class ReadOnlyBooleanCell_VM : Cell_VM
	{
		private bool _ValueBoolean;
		public bool ValueBoolean
        {
            get { return _ValueBoolean; }
            set
            {
                _ValueBoolean = value;
            }
        }

        public ReadOnlyBooleanCell_VM(int col, string str)
		{
			Col = col;
			if (str != null)
			{
				_ValueBoolean = str == "1" || str == "-1";
			}
		}
    }
}
