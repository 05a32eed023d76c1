namespace Telbevex.Base.Business.Admin;

/// <summary>
/// An access event received from the server.
/// </summary>
public class RecentAccessRecord
{
    ///<summary>
    ///the number of columns here.
    ///</summary>
    public const int colCount = 14;

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public string? s1 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public string? s2 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public string? s3 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public string? s4 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public string? s5 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public string? s6 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public string? s7 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public string? s8 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public string? s9 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public int i1 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public int i2 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public int i3 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public int i4 { get; set; }

    /// <summary>
    /// as passed by client app.
    /// </summary>
    public int i5 { get; set; }
}
