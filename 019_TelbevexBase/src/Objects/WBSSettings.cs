/*
 * Holds work breakdown structure settings as seven system attributes: a numeric count of active
 * levels and six strings, each meant to hold a JSON object with a level's colour and name.
 * GetLevelLabel and GetLevelColour read a level's JSON through GetLevelJson and fall back to the
 * static defaults when the value is blank, unparsable or lacks the field. Default labels depend on
 * GetActiveLevelCount, so the deepest active level is named "Work Package". Every accessor indexes
 * SystemAtts by SysAttIdx, so the list's Add order must match that enum.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Telbevex.Base.Objects;

namespace Telbevex.Base.Objects;

public class WBSSettings : Obj
{
    // Attribute IDs that are unique to Work Breakdown Structure Settings.
    // If you create attributes in other classes you need to add them here with new attribute id values.
    public const int ATT_NumberOfActiveLevels = 1741;
    /// <summary>
    /// Each level's attribute id sits in SystemAtts at slots 1 to 6 in level order; GetLevelJson
    /// finds a level by slot position, not by this id.
    /// </summary>
    public const int ATT_L1_ColourAndName = 1742;
    public const int ATT_L2_ColourAndName = 1743;
    public const int ATT_L3_ColourAndName = 1744;
    public const int ATT_L4_ColourAndName = 1745;
    public const int ATT_L5_ColourAndName = 1746;
    public const int ATT_L6_ColourAndName = 1747;
    /// <summary>
    /// Fallback when no valid count is stored; it also feeds the default labels, e.g. with 3
    /// levels, level 3 becomes "Work Package".
    /// </summary>
    public const int DefaultActiveLevels = 3;

    /// <summary>Gets the configured number of active levels (2-6), defaulting to 3.</summary>
    public int GetActiveLevelCount()
    {
        double? val = SystemAtts[(int)SysAttIdx.NumberOfActiveLevels].DataRec?.vDouble();
        // A missing record gives null and fails the check; values in range are truncated by the
        // cast, e.g. 4.7 gives 4, while 1 or 7 give 3.
        if (val.HasValue && val.Value >= 2 && val.Value <= 6)
            return (int)val.Value;
        return DefaultActiveLevels;
    }

    /// <summary>Gets the raw JSON string for a given level (1-6).</summary>
    public string GetLevelJson(int level)
    {
        // Out-of-range levels return null without indexing the list, so GetLevelLabel and
        // GetLevelColour go straight to their defaults.
        if (level < 1 || level > 6) return null;
        // Slot is the L1 slot plus the level offset, e.g. level 4 maps to 1 + 3 = slot 4; this
        // relies on L1 to L6 being consecutive in SysAttIdx.
        int idx = (int)SysAttIdx.L1_ColourAndName + (level - 1);
        return SystemAtts[idx].DataRec?.vString();
    }

    /// <summary>Gets the display name for a level, preferring stored JSON name, falling back to default.</summary>
    public string GetLevelLabel(int level)
    {
        string json = GetLevelJson(level);
        if (!string.IsNullOrWhiteSpace(json))
        {
            try
            {
                var doc = JsonDocument.Parse(json);
                // TryGetProperty throws when the root is not an object and GetString throws when
                // the value is not a string, so such input, like malformed JSON, ends in the catch
                // and the default label.
                if (doc.RootElement.TryGetProperty("name", out var nameEl))
                {
                    string name = nameEl.GetString();
                    if (!string.IsNullOrWhiteSpace(name)) return name;
                }
            }
            catch { }
        }
        // The default uses the current active count, so a level without a stored name is labelled
        // for the present depth of the structure.
        return GetDefaultLevelLabel(level, GetActiveLevelCount());
    }

    /// <summary>Gets the colour for a level, preferring stored JSON colour, falling back to default.</summary>
    public string GetLevelColour(int level)
    {
        string json = GetLevelJson(level);
        if (!string.IsNullOrWhiteSpace(json))
        {
            try
            {
                var doc = JsonDocument.Parse(json);
                // Same parsing and fallback as GetLevelLabel, reading the "colour" field instead
                // of "name".
                if (doc.RootElement.TryGetProperty("colour", out var colourEl))
                {
                    string colour = colourEl.GetString();
                    if (!string.IsNullOrWhiteSpace(colour)) return colour;
                }
            }
            catch { }
        }
        return GetDefaultLevelColour(level);
    }

    public static string GetDefaultLevelColour(int level)
    {
        // Fixed fallback per level; any other number, such as 0 or 7, gets the last entry.
        return level switch
        {
            1 => "#2E86AB",
            2 => "#A23B72",
            3 => "#F18F01",
            4 => "#2CA58D",
            5 => "#7B68EE",
            6 => "#E85D04",
            _ => "#607D8B"
        };
    }

    /// <summary>AccuPlan Package Status row colour (#3B7DD8).</summary>
    public static string WorkPackageColour => "#3B7DD8";

    public static string GetDefaultLevelLabel(int level, int levelCount)
    {
        // Checked first so the deepest active level is always "Work Package"; e.g. count 3 gives
        // Phase, Discipline, Work Package, and count 5 gives Phase, System, Discipline, Level 4,
        // Work Package.
        if (level == levelCount) return "Work Package";
        return level switch
        {
            1 => "Phase",
            2 => levelCount >= 4 ? "System" : "Discipline",
            3 => "Discipline",
            _ => $"Level {level}"
        };
    }

    public override AppIcon GetIcon() => AppIcon.Project;

    #region System Attributes

    // These were automatically generated

    public override ObjTypes A => ObjTypes.WBSSettings;

    #region Json-mapped properties
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public double? NumberOfActiveLevels
    {
        // Each property here reads its slot, giving null when no record exists, and its setter
        // calls EnsureDataRec with the same slot number it then writes, so that number must stay
        // equal to the SysAttIdx value on the same line.
        get => SystemAtts[(int)SysAttIdx.NumberOfActiveLevels].DataRec?.vDouble();
        set { EnsureDataRec(0); SystemAtts[(int)SysAttIdx.NumberOfActiveLevels].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public string L1_ColourAndName
    {
        get => SystemAtts[(int)SysAttIdx.L1_ColourAndName].DataRec?.vString();
        set { EnsureDataRec(1); SystemAtts[(int)SysAttIdx.L1_ColourAndName].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public string L2_ColourAndName
    {
        get => SystemAtts[(int)SysAttIdx.L2_ColourAndName].DataRec?.vString();
        set { EnsureDataRec(2); SystemAtts[(int)SysAttIdx.L2_ColourAndName].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public string L3_ColourAndName
    {
        get => SystemAtts[(int)SysAttIdx.L3_ColourAndName].DataRec?.vString();
        set { EnsureDataRec(3); SystemAtts[(int)SysAttIdx.L3_ColourAndName].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public string L4_ColourAndName
    {
        get => SystemAtts[(int)SysAttIdx.L4_ColourAndName].DataRec?.vString();
        set { EnsureDataRec(4); SystemAtts[(int)SysAttIdx.L4_ColourAndName].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public string L5_ColourAndName
    {
        get => SystemAtts[(int)SysAttIdx.L5_ColourAndName].DataRec?.vString();
        set { EnsureDataRec(5); SystemAtts[(int)SysAttIdx.L5_ColourAndName].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public string L6_ColourAndName
    {
        get => SystemAtts[(int)SysAttIdx.L6_ColourAndName].DataRec?.vString();
        set { EnsureDataRec(6); SystemAtts[(int)SysAttIdx.L6_ColourAndName].DataRec.v = value; }
    }
    #endregion

    /// <summary>
    /// Members are positions in SystemAtts, not attribute ids; renumbering or reordering them
    /// breaks every accessor unless the Add order changes to match.
    /// </summary>
    public enum SysAttIdx
    {
        NumberOfActiveLevels = 0,
        L1_ColourAndName,
        L2_ColourAndName,
        L3_ColourAndName,
        L4_ColourAndName,
        L5_ColourAndName,
        L6_ColourAndName
    }

    public override List<DataAtt> SystemAtts
    {
        get
        {
            if (_SystemAtts == null)
            {
                _SystemAtts = new List<DataAtt>();

                // Add order fixes each slot; the list is kept in _SystemAtts and built only on
                // first read, so later reads reuse the same entries.
                _SystemAtts.Add(new DataAtt { id = ATT_NumberOfActiveLevels, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Number of Active Levels", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = ATT_L1_ColourAndName, B = (int)A, C = DataAtt.DataTypes.String, D = "Level 1 Colour and Name", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = ATT_L2_ColourAndName, B = (int)A, C = DataAtt.DataTypes.String, D = "Level 2 Colour and Name", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = ATT_L3_ColourAndName, B = (int)A, C = DataAtt.DataTypes.String, D = "Level 3 Colour and Name", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = ATT_L4_ColourAndName, B = (int)A, C = DataAtt.DataTypes.String, D = "Level 4 Colour and Name", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = ATT_L5_ColourAndName, B = (int)A, C = DataAtt.DataTypes.String, D = "Level 5 Colour and Name", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = ATT_L6_ColourAndName, B = (int)A, C = DataAtt.DataTypes.String, D = "Level 6 Colour and Name", E = DataAtt.Category.System });
            }
            return _SystemAtts;
        }
    }
    #endregion
}
