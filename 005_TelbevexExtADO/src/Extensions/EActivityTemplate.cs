/*
 * Builds an ActivityTemplate from a data row: the generic object reader fills its fields, then the
 * row's system data records, with idD, are attached.
 */
using System.Data;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EActivityTemplate
    {
        public static ActivityTemplate GetNewObj(DataRow dr, string prefix = "")
        {
            var ret = (ActivityTemplate)EObj.GetNewObjFromDataRow(null, dr, prefix);
            EObj.PopulateSystemDataRecs_with_idD(ret, dr);
            return ret;
        }
    }
}
