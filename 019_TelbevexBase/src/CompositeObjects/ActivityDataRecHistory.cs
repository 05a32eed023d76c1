/*
 * Holds one history record: an int IdD, a nullable last-modified date and user id, and a user name
 * string.
 */
using System;

namespace Telbevex.Base.CompositeObjects;

public class ActivityDataRecHistory
{
    public int IdD
    {
        get; set;
    }
    public DateTime? LastModified_Date
    {
        get; set;
    }

    public int? LastModified_UserId
    {
        get; set;
    }

    public string LastModified_User
    {
        get; set;
    }
}
