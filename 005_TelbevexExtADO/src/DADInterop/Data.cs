/*
 * Loads attribute records for an object from spDataRecords and wraps each row as a DataAtt with
 * its DataRec attached. Every entry is tagged with the DADXObj type and the ExternalSummary
 * category. LoadSummaryData and LoadSystemData are thin entry points that only pick the context
 * value passed to the shared private loader: 3 or 1.
 */
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Collections.Generic;
using System.Data;

namespace Telbevex.Ext.ADO.DADInterop
{
    public class Data
    {
        /// <summary>
        /// Processes rows in result order. A row with attribute id 0 supplies the label prefix for
        /// the text-block rows that follow it, and that row is itself left out of the result.
        /// </summary>
        private static List<DataAtt> LoadData(
            DbConn dbDAD,
            int id,
            int context)
        {
            string sp = "exec spDataRecords " + id.ToString() + "," + context.ToString();
            var dataFromDb = dbDAD.ExDt(sp, 30);

            DataAtt dA;
            DataRec dR;
            List<DataAtt> dAs = new List<DataAtt>();
            // Starts empty, so text-block rows seen before any id-0 row get a prefix of " - "
            // only.
            string label = "";

            foreach (DataRow r in dataFromDb.Rows)
            {
                int subType = (int)r["Attribute_idSubType"];
                // Rows of this subtype are dropped before any DataAtt is built.
                if (subType == 1844)
                {
                    continue;
                }
                dA = new DataAtt()
                {
                    id = (int)r["idAttribute"],
                    B = (int)ObjTypes.DADXObj,
                    C = (DataAtt.DataTypes)r["Attribute_DataType"],
                    D = (string)r["Attribute_Description"],
                    E = DataAtt.Category.ExternalSummary
                };
                dR = new DataRec()
                {
                    dt = dA.C,
                    idA = dA.id,
                    idD = (int)r["idData"],
                    idO = (int)r["idObject"],
                    v = r["Value"]
                };
                dA.DataRec = dR;

                if (dA.id == 0)
                {
                    label = dA.D;
                }

                // For the listed subtypes, the type is forced to TextBlock and the description
                // gets the label as a prefix. For example, label "Pump" and description "Notes"
                // give "Pump - Notes". The DataRec keeps the type read from the row, because dt
                // was copied from dA.C before this change.
                switch (subType)
                {
                    case 1278:
                    case 1317:
                    case 1444:
                    case 1843:
                    case 1844:
                    case 1848:
                        dA.C = DataAtt.DataTypes.TextBlock;
                        dA.D = label + " - " + dA.D;
                        break;
                }

                // Only positive ids are returned. Rows with id 0 serve only as labels, and
                // negative ids are dropped as well.
                if (dA.id > 0)
                {
                    dAs.Add(dA);
                }
            }
            return dAs;
        }

        public static List<DataAtt> LoadSummaryData(int id, DbConn dbDAD)
        {
            return LoadData(dbDAD, id, 3);
        }

        /// <summary>
        /// Returns the context-1 attribute records for the object id.
        /// </summary>
        public static List<Telbevex.Base.Objects.DataAtt> LoadSystemData(
            int id,
            DbConn dbDAD)
        {
            List<DataAtt> dAs = LoadData(dbDAD, id, 1);

            var okayToShowUpdateButtonForAttributes = new List<int> {
                2809,
                2298,
                2433,
                2294,
                2297,
                2295,
            };

            foreach (var ats in dAs)
            {
                if (okayToShowUpdateButtonForAttributes.Contains(ats.id))
                {
                    dAs = LoadData(dbDAD, id, 1);
                }
            }

            return dAs;
        }
    }
}
