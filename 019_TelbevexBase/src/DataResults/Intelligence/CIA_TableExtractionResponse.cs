/*
 * Newtonsoft.Json wire shapes for table extraction: a response holds a list of tables, and each
 * table holds a list of cells. Every list starts empty, so omitted arrays deserialize as empty
 * collections. A cell is placed by RowIndex and ColumnIndex, with spans and kind falling back to
 * initializer values when the JSON leaves them out.
 */
using Newtonsoft.Json;

namespace Telbevex.Base.DataResults.Intelligence
{
    /// <summary>
    /// Response of the table extraction path: the tables found on a page,
    /// with their cells and bounding polygons.
    /// </summary>
    public class CIA_TableExtractionResponse
    {
        [JsonProperty("blobId")]
        public int BlobId { get; set; }

        [JsonProperty("pageCount")]
        public int PageCount { get; set; }

        [JsonProperty("modelId")]
        public string ModelId { get; set; } = "";

        [JsonProperty("tables")]
        public List<CIA_ExtractedTable> Tables { get; set; } = new();
    }

    public class CIA_ExtractedTable
    {
        [JsonProperty("tableIndex")]
        public int TableIndex { get; set; }

        [JsonProperty("rowCount")]
        public int RowCount { get; set; }

        [JsonProperty("columnCount")]
        public int ColumnCount { get; set; }

        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; }

        /// <summary>
        /// Kept as a flat list of floats rather than point objects, so any grouping of the values
        /// into points is left to the code that reads it.
        /// </summary>
        [JsonProperty("boundingPolygon")]
        public List<float> BoundingPolygon { get; set; } = new();

        [JsonProperty("cells")]
        public List<CIA_ExtractedTableCell> Cells { get; set; } = new();
    }

    public class CIA_ExtractedTableCell
    {
        [JsonProperty("rowIndex")]
        public int RowIndex { get; set; }

        [JsonProperty("columnIndex")]
        public int ColumnIndex { get; set; }

        /// <summary>
        /// Both spans start at 1, so a cell whose JSON omits rowSpan and columnSpan still reports a
        /// one-by-one extent instead of 0.
        /// </summary>
        [JsonProperty("rowSpan")]
        public int RowSpan { get; set; } = 1;

        [JsonProperty("columnSpan")]
        public int ColumnSpan { get; set; } = 1;

        /// <summary>
        /// Starts as "content" when the JSON has no kind field.
        /// </summary>
        [JsonProperty("kind")]
        public string Kind { get; set; } = "content";

        [JsonProperty("content")]
        public string Content { get; set; } = "";
    }
}
