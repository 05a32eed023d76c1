/*
 * Builds a project's two database connections, one for the activity exchange store and one for the
 * world store, from connection records that are linked to the project and read through a master
 * connection. The file also has queries that find rulesets, the project, a project by its
 * activation code, and a project's logo blob. LoadProject_and_AE_and_DAD_Conns calls
 * LoadDbConnInfos only while the project's AE info is still null. The info fields that method
 * fills therefore decide which of the two connections receive Params. Both server names pass
 * through the same pair of regex replacements before use.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.Extensions
{
    // This class is SEALED

    public static class EProj
    {
        /// <summary>
        /// Builds both per-project connections, AE and DAD, and stores them on the project. They
        /// are assigned even when no connection info was found. In that case they have no Params,
        /// and their User is null when dbTelbevex is null.
        /// </summary>
        public static void LoadProject_and_AE_and_DAD_Conns(this Project proj, DbConn dbTelbevex, bool allowLogFile = false)
        {
            User user = null;
            if (dbTelbevex != null)
            {
                user = dbTelbevex.User;

                if (proj.dbInfoActivityExchange == null) //if this is null, the object has not been initialized
                {
                    // returns ONLY the backendOnly system values so the User's cached data for this library can be updated
                    Telbevex.Ext.ADO.Extensions.EObj.LoadAndPopulateSystemDataRecs_backendOnly(proj, dbTelbevex);

                    // Sets dbInfoActivityExchange and dbInfoWorld from the project's relations. If
                    // no AE record is found, the null check above stays true, and every later call
                    // runs both loads again.
                    proj.LoadDbConnInfos(dbTelbevex);
                }
            }

            // The AE connection's category is fixed here. Only its Params depend on the loaded
            // info.
            Connectivity.DbConn dbAE = new Connectivity.DbConn(DbConnInfo.Category.ActivityExchange);

            dbAE.User = user;
            if (proj.dbInfoActivityExchange != null)
            {
                dbAE.Params = new Connectivity.DbConnParams()
                {
                    ApplicationName = "ActivityExchange (AE)",
                    DatabaseName = proj.dbInfoActivityExchange.Database.vString(),
                    UserName = proj.dbInfoActivityExchange.User.vString(),
                    Password = proj.dbInfoActivityExchange.Pass.vString(),
                };

                // The two case-insensitive replacements run in order, so the second one sees the
                // output of the first. The DAD block below repeats the same pair.
                string s = proj.dbInfoActivityExchange.ServerInternet.vString();
                s = Regex.Replace(s, Module1.AE_Server_001_d, Module1.AE_Server_001_v, RegexOptions.IgnoreCase);
                s = Regex.Replace(s, Module1.AE_Server_002_d, Module1.AE_Server_002_v, RegexOptions.IgnoreCase);

                dbAE.Params.ServerName =  s;
            }

            // Without allowLogFile, TempDirectory keeps whatever value the DbConn constructor gave
            // it.
            if (allowLogFile)
            {
                dbAE.TempDirectory = Module1.MyDocumentsRoot() + @"\Temp";
            }

            // The connection is assigned even without Params, and it replaces any connection the
            // project already held.
            proj.dbAE = dbAE;

            /************************/
            /**** BEGIN          ****/
            /**** DAD            ****/

            Connectivity.DbConn dbDAD = new Connectivity.DbConn(DbConnInfo.Category.Unknown);

            dbDAD.User = user;
            if (proj.dbInfoWorld != null)
            {
                // The DAD category comes from the stored info, not from the constructor's Unknown.
                // It can be any of the world categories.
                dbDAD.DataSourceCategory = proj.dbInfoWorld.B;

                dbDAD.Params = new Connectivity.DbConnParams()
                {
                    ApplicationName = "ActivityExchange (DAD)",
                    DatabaseName = proj.dbInfoWorld.Database.vString(),
                    UserName = proj.dbInfoWorld.User.vString(),
                    Password = proj.dbInfoWorld.Pass.vString(),
                };

                string s = proj.dbInfoWorld.ServerInternet.vString();
                s = Regex.Replace(s, Module1.AE_Server_001_d, Module1.AE_Server_001_v, RegexOptions.IgnoreCase);
                s = Regex.Replace(s, Module1.AE_Server_002_d, Module1.AE_Server_002_v, RegexOptions.IgnoreCase);


                dbDAD.Params.ServerName = s;
            }

            if (allowLogFile)
            {
                dbDAD.TempDirectory = Module1.MyDocumentsRoot() + @"\Temp";
            }

            proj.dbWorld = dbDAD;

            /**** end DAD              ***/
            /**************************/
        }


        public static void LoadDbConnInfos(this Project adb, DbConn dbTelbevexMaster)
        {
            // Only idP is set, so the match below is keyed on this project's id.
            Rel_Project_DbConnInfo rel = new Rel_Project_DbConnInfo()
            {
                idP = adb.id,
            };

            List<Rel> rels = Telbevex.Ext.ADO.Extensions.ERel.GetMatches_backendOnly(rel, dbTelbevexMaster);
            
            foreach (Rel r in rels)
            {
                // Relations of any other Rel type that come back from the match are ignored.
                if (r is Rel_Project_DbConnInfo)
                {
                    DbConnInfo dbConnInfo = new DbConnInfo();

                    // idC is the id of the linked connection-info object, loaded through the
                    // master connection. The cast fails if that object is not a DbConnInfo.
                    dbConnInfo = (DbConnInfo)Telbevex.Ext.ADO.Extensions.EObj.GetNewObj(dbTelbevexMaster, r.idC);

                    // If several records fall into the same group, the last one returned wins,
                    // because each assignment overwrites the field.
                    switch (dbConnInfo.B)
                    {
                        case DbConnInfo.Category.ActivityExchange:

                            adb.dbInfoActivityExchange = dbConnInfo;

                            break;

                        // All three world categories go into the same field, and the connection
                        // builder later copies the category onto the DAD connection.
                        case DbConnInfo.Category.DAD_v13:
                        case DbConnInfo.Category.DAD_v14:
                        case DbConnInfo.Category.Kedge:
                            adb.dbInfoWorld = dbConnInfo;
                            break;


                        default:
                            // Skip unrecognized database types
                            break;
                    }
                }
            }
        }

        public static List<ActivityRuleset> GetAllRulesets(DbConn dbAE)
        {
            List<ActivityRuleset> ret = new List<ActivityRuleset>();
            // Selects every object row whose type column a equals the ActivityRuleset type code.
            // There is no paging, so all matching rows are loaded at once.
            string sql = "select * from tblObj where a = " + (int)ObjTypes.ActivityRuleset;
            DataTable dt = dbAE.ExDt(sql);

            foreach(DataRow dr in dt.Rows)
            {
                // Each row becomes an object built from its columns and is then cast, so a row
                // that builds into another type makes the cast fail.
                ret.Add((ActivityRuleset)EObj.GetNewObjFromDataRow(null, dr));
            }

            return ret;
        }

        public static Project GetProjAE(DbConn dbAE)
        {
            string sql = $"select id from tblObj where a = {(int)ObjTypes.Project}" ;

            // Only the first row's id is used if several match. No row gives null, and the
            // method then returns null.
            object o = dbAE.ExSc(sql);
            // A missing result and DBNull both become 0, which the id > 0 check turns into a null
            // return. A scalar that is not a boxed int makes the cast throw.
            int id = (o == null || o is DBNull) ? 0 : (int)o;

            if (id > 0)
            {
                return (Project)EObj.GetNewObj(dbAE, id);
            }
            return null;
        }

        public static Project GetProjectByActivationCode(this DbConn conn, string activationCode)
        {
            // A code is accepted only when it is exactly 10 characters long. No other format check
            // is made.
            if (activationCode == null || activationCode.Length != 10)
            {
                throw new ArgumentException($"Invalid Activation Code");
            }

            // A blank Project is made only to read its first system attribute, whose id and C
            // become the search record's idA and dt.
            Project p = new Project();
            DataAtt a_activationCode = p.SystemAtts[0];
            DataRec dr = new DataRec()
            {
                idA = a_activationCode.id,
                dt = a_activationCode.C,
                v = activationCode,
            };

            // Finds stored data records with the same attribute and value, and each record's idO
            // is the id of the object that owns it.
            List<DataRec> projects = EDat.LoadMatchesForAdtV_backendOnly(dr, conn);

            if (projects.Count == 0)
            {
                return null;
            }

            if (projects.Count > 1)
            {
                throw new Exception($"Duplicate entries for activation code '{activationCode}'.");
            }

            // Only the id is set here, and the next call fills the system data through conn.
            Project ret = new Project { id = projects[0].idO };

            EObj.LoadAndPopulateSystemDataRecs_backendOnly(ret, conn);
            return ret;
        }

        /// <summary>
        /// The method is marked async but awaits nothing, so it runs synchronously and returns an
        /// already completed task.
        /// </summary>
        public static async Task<BlobFile> GetLogoBlob(DbConn dbAE, int proj_id)
        {
            Rel_Project_LogoBlobFile rel = new Rel_Project_LogoBlobFile()
            {
                idP = proj_id
            };

            List<Rel> rels = ERel.GetMatches_backendOnly(rel, dbAE);

            if (rels == null || rels.Count == 0)
            {
                return null;
            }
            else
            {
                // When a project has several logo relations, the first one returned is used.
                return (BlobFile)EObj.GetNewObj(dbAE, rels[0].idC);
            }
        }

    }
}
