/*
 * Models a user's qualification with one string system attribute, a description kept in slot 0 of
 * a list built once per instance on first access. The Description property and GetDescription read
 * that same slot, and ToString joins it with the base D text.
 */
using System.Collections.Generic;

namespace Telbevex.Base.Objects;

/// <summary>
/// Holds qualifications and certifications of a user.
/// </summary>
public class UserQualification : Obj
{
    public override ObjTypes A => ObjTypes.UserQualification;

    #region Json-mapped properties
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public string Description
    {
        get => SystemAtts[(int)SysAttIdx.Description].DataRec?.vString();
        set { EnsureDataRec(0); SystemAtts[(int)SysAttIdx.Description].DataRec.v = value; }
    }
    #endregion
    public const int ATT_Description = 1581;

    public string GetDescription() => SystemAtts[(int)SysAttIdx.Description].DataRec?.vString();

    public override string ToString()
    {
        string desc = GetDescription();
        // An empty or missing description leaves just D, or "Unknown" when D is null; e.g. D
        // "First aid" with description "Level 2" gives "First aid: Level 2".
        if (!string.IsNullOrEmpty(desc))
            return $"{D}: {desc}";
        return D ?? "Unknown";
    }

    public enum SysAttIdx
    {
        Description = 0
    }

    public override List<DataAtt> SystemAtts
    {
        get
        {
            if (_SystemAtts == null)
            {
                _SystemAtts = new List<DataAtt>();
                _SystemAtts.Add(new DataAtt { id = ATT_Description, B = (int)A, C = DataAtt.DataTypes.String, D = "Description", E = DataAtt.Category.System });
            }
            return _SystemAtts;
        }
    }
}
