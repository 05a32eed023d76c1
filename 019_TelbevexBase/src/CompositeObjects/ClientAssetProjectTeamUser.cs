/*
 * Views a Tier5 row as a chain of client, asset, project, team and user, with four typed
 * relationship slots between them. Each typed property is a cast of the matching o or rel slot.
 * Sql builds a select whose column aliases follow that slot layout and has no where clause.
 * Sql_ApprovedTeamsForUser appends one for a single user, and the nested Comparer treats rows as
 * equal by client, asset and project ids alone.
 */
using System.Collections.Generic;

using Telbevex.Base.Objects;
using Telbevex.Base.Rel;


namespace Telbevex.Base.CompositeObjects;

public class ClientAssetProjectTeamUser:Tier5
{
    public Telbevex.Base.Objects.Client client
    {
        get
        {
            // Each typed accessor is a plain cast of its slot: a null slot gives null, and a slot
            // holding another type throws InvalidCastException.
            return (Telbevex.Base.Objects.Client) o1;
        }
    }

    public Telbevex.Base.Objects.Asset asset
    {
        get
        {
            return (Telbevex.Base.Objects.Asset) o2;
        }
    }

    public Telbevex.Base.Objects.Project project
    {
        get
        {
            return (Telbevex.Base.Objects.Project) o3;
        }
    }

    public Telbevex.Base.Objects.Team team
    {
        get
        {
            return (Telbevex.Base.Objects.Team) o4;
        }
    }

    public Telbevex.Base.Objects.User user
    {
        get
        {
            return (Telbevex.Base.Objects.User) o5;
        }
    }

    public Telbevex.Base.Rel.Rel_Client_Asset client_asset
    {
        get
        {
            return (Telbevex.Base.Rel.Rel_Client_Asset) rel1;
        }
    }

    public Telbevex.Base.Rel.Rel_Asset_Project asset_project
    {
        get
        {
            return (Telbevex.Base.Rel.Rel_Asset_Project) rel2;
        }
    }

    public Telbevex.Base.Rel.Rel_Project_Team project_team
    {
        get
        {
            return (Telbevex.Base.Rel.Rel_Project_Team) rel3;
        }
    }

    public Telbevex.Base.Rel.Rel_Parent_User team_user
    {
        get
        {
            return (Telbevex.Base.Rel.Rel_Parent_User) rel4;
        }
    }






    public static string Sql()
    {
        // Relationship type filters are RelTypes values cast to int and written into the SQL text;
        // the statement stops after the joins so that callers can append their own where clause.
        return "select " +
            "\r\n" + "o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e], " +
            "\r\n" + "r1.id [r1id], r1.idP [r1idP], r1.idC [r1idC], r1.rtA [r1rtA], r1.rtB [r1rtB], r1.rtC [r1rtC], r1.Seq [r1Seq], " +
            "\r\n" + "o2.id [o2id], o2.a [o2a], o2.b [o2b], o2.c [o2c], o2.d [o2d], o2.e [o2e], " +
            "\r\n" + "r2.id [r2id], r2.idP [r2idP], r2.idC [r2idC], r2.rtA [r2rtA], r2.rtB [r2rtB], r2.rtC [r2rtC], r2.Seq [r2Seq]," +
            "\r\n" + "o3.id [o3id], o3.a [o3a], o3.b [o3b], o3.c [o3c], o3.d [o3d], o3.e [o3e]," +
            "\r\n" + "r3.id [r3id], r3.idP [r3idP], r3.idC [r3idC], r3.rtA [r3rtA], r3.rtB [r3rtB], r3.rtC [r3rtC], r3.Seq [r3Seq]," +
            "\r\n" + "o4.id [o4id], o4.a [o4a], o4.b [o4b], o4.c [o4c], o4.d [o4d], o4.e [o4e]," +
            "\r\n" + "r4.id [r4id], r4.idP [r4idP], r4.idC [r4idC], r4.rtA [r4rtA], r4.rtB [r4rtB], r4.rtC [r4rtC], r4.Seq [r4Seq]," +
            "\r\n" + "o5.id [o5id], o5.a [o5a], o5.b [o5b], o5.c [o5c], o5.d [o5d], o5.e [o5e]" +
            "\r\n" + "from " +
            "\r\n" + "tblObj o1" +
            "\r\n" + "inner join tblRel r1 on o1.id = r1.idP and r1.rtA = " + (int) RelTypes.Client_Asset + " " +
            "\r\n" + "inner join tblObj o2 on o2.id = r1.idC  " +
            "\r\n" + "inner join tblRel r2 on o2.id = r2.idP and r2.rtA = " + (int) RelTypes.Asset_Project + "   " +
            "\r\n" + "inner join tblObj o3 on o3.id = r2.idC  " +
            "\r\n" + "inner join tblRel r3 on o1.id = r3.idP and r3.rtA = " + (int) RelTypes.Project_Team + "   " +
            "\r\n" + "inner join tblObj o4 on o4.id = r3.idC " +
            "\r\n" + "inner join tblRel r4 on o4.id = r4.idP and r4.rtA = " + (int) RelTypes.Team_User + "   " +
            "\r\n" + "inner join tblObj o5 on o5.id = r4.idC  " +
            "\r\n";
    }

    public ClientAssetProject ToCAP()
    {
        // Keeps only client, asset and project, in o1..o3; team, user and the rels are dropped.
        return new ClientAssetProject(client, asset, project);
    }

    public static string Sql_ApprovedTeamsForUser(int user_id, bool onlyApproved)
    {
        // user_id is an int, so it is formatted straight into the text, for example "and r4.idC =
        // 42" for user 42.
        string sql = Sql();


        //define chain search criteria
        sql = sql + " where  o1.a = " + (int) ObjTypes.Client + " and o2.a = " + (int) ObjTypes.Asset + " and o3.a = " + (int) ObjTypes.Project + " and o4.a = " + (int) ObjTypes.Team + " and o5.a = " + (int) ObjTypes.User + " and r4.idC = " + user_id.ToString();

        // When true, this narrows to user links whose rtC is at least 0 and whose rtB equals
        // Approved; when false, any team link of the user is returned.
        if (onlyApproved)
        {
            sql = sql + " and r4.rtC >= 0";
            sql = sql + " and r4.rtB = " + ((int) Rel_Parent_User.enStatus.Approved) + "";
        }

        return sql;
    }

    public override string ToString()
    {
        // Null parts become empty text between separators, so a row with every part null prints "
        // -  -  -  -  - ", and there is always a trailing " - ".
        return (client == null ? null : client.ToString()) + " - " + (asset == null ? null : asset.ToString()) + " - " + (project == null ? null : project.ToString()) + " - " + (team == null ? null : team.ToString()) + " - " + (user == null ? null : user.ToString()) + " - ";
    }

    public class Comparer:IEqualityComparer<ClientAssetProjectTeamUser>
    {
        /// <summary>
        /// Team and user are ignored, so Distinct with this comparer keeps one row per client,
        /// asset and project.
        /// </summary>
        public bool Equals(ClientAssetProjectTeamUser x, ClientAssetProjectTeamUser y)
        {
            return (x.client.id == y.client.id && x.asset.id == y.asset.id && x.project.id == y.project.id);
        }

        public int GetHashCode(ClientAssetProjectTeamUser obj)
        {
            // Hashes the same three ids that Equals compares, so equal rows always hash alike;
            // unchecked lets the 17*23 arithmetic wrap around instead of throwing on overflow.
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + obj.client.id.GetHashCode();
                hash = hash * 23 + obj.asset.id.GetHashCode();
                hash = hash * 23 + obj.project.id.GetHashCode();

                return hash;
            }
        }
    }
}
