namespace Telbevex.Base.Objects;

/// <summary>
/// A user qualification (e.g. license) that may be associated with a user.
/// </summary>
public class UserQualificationType : Obj
{
    public override ObjTypes A => ObjTypes.UserQualificationType;

    /// <summary>
    /// Only a null D falls back to "Unknown"; an empty D is returned as empty.
    /// </summary>
    public string DisplayName => D ?? "Unknown";

    public override string ToString()
    {
        return DisplayName;
    }
}
