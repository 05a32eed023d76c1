using System.Collections.Generic;

namespace Telbevex.Base.PivotData;

/// <summary>
/// Top-level list of pivot objects, each carrying its own cell rows.
/// </summary>
public class PivotEs : List<PivotE>
{
    public PivotEs()
        :base()
    {
    }
}

public class PivotE
{
    /// <summary>
    /// The unique ID of a specific object.
    ///
    /// This is used to map objects together.
    ///
    /// </summary>
    public int EObj_id { get; set; }

    /// <summary>
    /// The layer id of the object (see <see cref="KedgeLayerId.For"/>).
    /// </summary>
    public int Layer_id { get; set; }
    /// <summary>
    /// a, b and c hold the raw ordinates; Layer_id is stored separately and is not recomputed from
    /// them here.
    /// </summary>
    public int a { get; set; }
    public int b { get; set; }
    public int c { get; set; }
    public string d { get; set; }
    public List<PivotED> data { get; set; }

    /// <summary>
    /// data starts as an empty list so callers can add rows without a null check; a deserializer
    /// may still replace it.
    /// </summary>
    public PivotE()
    {
        this.data = new List<PivotED>();
    }
}


/// <summary>
/// One cell of a pivot row; rows of one object share EObj_id and differ by attribute_id.
/// </summary>
public class PivotED{

    /// <summary>
    /// The unique ID of the object in this row of data.
    ///
    /// This is used to map all columns in a row together.
    ///
    /// </summary>
    public int EObj_id { get; set; }
    public int attribute_id { get; set; }
    public string depth { get; set; }

    public int category { get; set; }
    /// <summary>
    /// The value in the cell.
    ///
    /// </summary>
    public string v { get; set; }
    /// <summary>
    /// The numerical id of the datatype of the value
    /// </summary>
    public int attribDataType { get; set; }

    public PivotED()
    {
    }

}
