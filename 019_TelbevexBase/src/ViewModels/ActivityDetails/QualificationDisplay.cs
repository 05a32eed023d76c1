using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.ActivityDetails;

/// <summary>
/// A required qualification display item, for read-only display.
/// </summary>
public class QualificationDisplayItem
{
    public string TypeName { get; set; } = "";

    /// <summary>
    /// The description of the matching qualification the user holds - empty when none is held.
    /// </summary>
    public string UserDescription { get; set; } = "";
}

/// <summary>
/// Builds a display list of qualification requirements merged with what the user holds.
/// </summary>
public static class QualificationDisplay
{
    /// <summary>
    /// Output keeps the order of required, one item per non-null requirement; held may be null and
    /// then every description is empty.
    /// </summary>
    public static List<QualificationDisplayItem> Build(
        IEnumerable<UserQualificationType>? required,
        IEnumerable<UserQualification>? held)
    {
        var items = new List<QualificationDisplayItem>();
        if (required is null)
            return items;

        // Materialised once because it is searched again for each requirement.
        var heldList = held?.ToList() ?? new List<UserQualification>();

        foreach (var reqType in required)
        {
            if (reqType == null) continue;
            // With several held matches only the first is used; none gives an empty description.
            var userQual = heldList.FirstOrDefault(q => q.B == reqType.C);
            string desc = userQual?.GetDescription() ?? "";
            items.Add(new QualificationDisplayItem
            {
                TypeName = reqType.DisplayName,
                UserDescription = desc,
            });
        }

        return items;
    }
}
