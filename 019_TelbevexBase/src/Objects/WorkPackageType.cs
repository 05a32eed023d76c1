using System.Collections.Generic;

namespace Telbevex.Base.Objects;

/// <summary>
/// A type definition of a Work Package e.g. phase, discipline, team
/// When used as these simple subtypes, the id should fall inside the range of the enum defined in the client/service pair, as per
/// The Protocol in ub2_Security_manual.docx
/// Do not give User supply values like this a range - just define them in the TSQL with discrete numbers inside the allowed range
/// with supersetting-style
/// </summary>
public class WorkPackageType : Obj
{
    public override ObjTypes A => ObjTypes.WorkPackageType;

    #region Json-mapped properties
    [Newtonsoft.Json.JsonIgnore]
    public string Description => SystemAtts[(int)SysAttIdx.Description].DataRec is DataRec rec ? rec.vString() : "";
    #endregion

    public enum SysAttIdx
    {
        Description = 0,
    }

    /// <summary>
    /// Attribute id 1801 must stay unique and match storage; position 0 is SysAttIdx.Description.
    /// </summary>
    public override List<DataAtt> SystemAtts
    {
        get
        {
            if (_SystemAtts == null)
            {
                _SystemAtts = new List<DataAtt>();

                _SystemAtts.Add(new DataAtt { id = 1801, B = (int)A, C = DataAtt.DataTypes.String, D = "Description", E = DataAtt.Category.System });
            }
            return _SystemAtts;
        }
    }

    public override AppIcon GetIcon() => AppIcon.ExecuteAuto;
}
