namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// Receives spreadsheet grid input events; the platform registers itself as the sink.
    /// </summary>
    public interface IGridEventSink
    {
        /// <summary>
        /// A right click / long press landed on a grid cell.
        /// </summary>
        void CellRightClicked(int row, int col, int dataAttId, int dataRecId);
    }
}
