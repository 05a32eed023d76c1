using System.Collections.Generic;

using System.Reflection.Emit;

namespace Telbevex.Desktop.BindableMVVMGrid
{
    // Contract a grid row control fulfills so the grid can autofit its columns: each row reports
    // the widths its columns want.
    public interface IRowControl
    {
        /// <summary>
        /// The widths this row's content wants, which the grid uses to autofit its columns.
        /// </summary>
        List<double> GetAutoFitColumnMeasurements();
    }
}
