/*
 * Holds one scope of a pivot tree level: integer Params, a second list ParamsThatAreDates, and
 * ScopeLayerId, which reads and writes the base C value. KedgeFolderScope is the constant -1.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

using System.Text.Json.Serialization;

namespace Telbevex.Base.Objects.PivotTree
{
    public class PivotTreeLevelScope : Obj
    {
        public const int KedgeFolderScope = (-1);
        public List<int> Params { get; set; }
        public List<int> ParamsThatAreDates { get; set; }


        public override AppIcon GetIcon()
        {
            return AppIcon.Filter;
        }
        public override ObjTypes A
        {
            get { return ObjTypes.PivotTreeLevelScope; }
        }

        public int ScopeLayerId
        {
            get { return base.C; }
            set { base.C = value; }
        }
    }


}
