namespace Telbevex.Base.CompositeObjects;

/// <summary>
/// Header fields shared by every payload sent to the data services.
/// </summary>
public class BasePayload
{
    //used by dad raiser
    //used by add activity to all w/ team assign
    //used by timesheet w/ team project assign

    public int untrusted_user_id
    {
        get; set;
    }

    public int proj_id
    {
        get; set;
    }

    public int teamTelbevex_id
    {
        get; set;
    }

    /// <summary>
    /// Comparing this value with ServerReceivedTicks gives the delay between the client and the
    /// server. Both are raw tick counts.
    /// </summary>
    public long LocalClientSubmittedTicks              // Local Time of Client that Payload was created - should get through the pipe unscathed with the payload header - thus could compare ReceivedTicks - with SubmittedTicks
    {
        get; set;
    }

    public string LocalClientUniqueActionId
    {
        get; set;
    }

    public long ServerReceivedTicks                    // Server Time that Payload was received at Web Server - will be different to any Client SubmittedTicks - shows propagation delay
    {
        get; set;
    }

    /// <summary>
    /// Id given by the server. It is separate from LocalClientUniqueActionId, so one action can be
    /// traced on both sides.
    /// </summary>
    public string ServerUniqueActionId
    {
        get; set;
    }
}
