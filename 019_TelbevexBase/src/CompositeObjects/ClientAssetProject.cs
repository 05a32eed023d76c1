/*
 * Wraps a Tier3 row as a client, asset and project, reading them from slots o1, o2 and o3. The
 * client and project getters check both end slots by type, so a row holding them in either order
 * still resolves. IsEqualTo compares the three parts by id, and ToString joins their D values.
 */
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects;

public class ClientAssetProject:Tier3
{
    /// <summary>
    /// Leaves every slot null, so ToString returns "invalid" until the slots are filled.
    /// </summary>
    public ClientAssetProject()
    {
    }

    /// <summary>
    /// The client, asset and project that hold the team @team_id, in the o1..o3 and r0..r2 columns a
    /// Tier3 row is read from (r0 Root_Client, r1 Client_Asset, r2 Asset_Project).
    /// </summary>
    public const string SQL_ForTeam = @"
select
    r0.id [r0id], r0.idP [r0idP], r0.idC [r0idC], r0.rtA [r0rtA], r0.rtB [r0rtB], r0.rtC [r0rtC], r0.Seq [r0Seq],
    r1.id [r1id], r1.idP [r1idP], r1.idC [r1idC], r1.rtA [r1rtA], r1.rtB [r1rtB], r1.rtC [r1rtC], r1.Seq [r1Seq],
    r2.id [r2id], r2.idP [r2idP], r2.idC [r2idC], r2.rtA [r2rtA], r2.rtB [r2rtB], r2.rtC [r2rtC], r2.Seq [r2Seq],
    o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e],
    o2.id [o2id], o2.a [o2a], o2.b [o2b], o2.c [o2c], o2.d [o2d], o2.e [o2e],
    o3.id [o3id], o3.a [o3a], o3.b [o3b], o3.c [o3c], o3.d [o3d], o3.e [o3e]
from tblRel pt
    inner join tblObj o3 on o3.id = pt.idP
    inner join tblRel r2 on r2.idC = o3.id and r2.rtA = 6
    inner join tblObj o2 on o2.id = r2.idP
    inner join tblRel r1 on r1.idC = o2.id and r1.rtA = 41
    inner join tblObj o1 on o1.id = r1.idP
    inner join tblRel r0 on r0.idC = o1.id and r0.rtA = 15
where pt.rtA = 60 and pt.idC = @team_id
order by o1.d, o2.d, o3.d";

    public ClientAssetProject(Telbevex.Base.Objects.Client c, Telbevex.Base.Objects.Asset a, Telbevex.Base.Objects.Project p)
    {
        // Only the three object slots are set here; the rel slots stay at their defaults.
        o1 = c;
        o2 = a;
        o3 = p;
    }

    public Telbevex.Base.Objects.Client client
    {
        get
        {
            // Looks in o1 first and then o3, so a row with the client and project swapped still
            // gives the client; any other content gives null.
            if (o1 is Telbevex.Base.Objects.Client)
            {
                return (Telbevex.Base.Objects.Client) o1;
            }
            else if (o3 is Telbevex.Base.Objects.Client)
            {
                return (Telbevex.Base.Objects.Client) o3;
            }
            else
            {
                return null;
            }
        }
    }

    public Telbevex.Base.Objects.Asset asset
    {
        get
        {
            // A plain cast: a null o2 gives null, and o2 of another type throws
            // InvalidCastException.
            return (Telbevex.Base.Objects.Asset) o2;
        }
    }

    public Telbevex.Base.Objects.Project project
    {
        get
        {
            // Mirrors the client getter: o3 first, then o1, otherwise null.
            if (o3 is Telbevex.Base.Objects.Project)
            {
                return (Telbevex.Base.Objects.Project) o3;
            }
            else if (o1 is Telbevex.Base.Objects.Project)
            {
                return (Telbevex.Base.Objects.Project) o1;
            }
            else
            {
                return null;
            }
        }
    }

    public bool IsEqualTo(ClientAssetProject value)
    {
        // Returns false when the argument or any of its three parts is null; otherwise all three
        // ids must match.
        if (value==null)
        {
            return false;
        }

        if (value.client == null)
        {
            return false;
        }

        if (value.asset == null)
        {
            return false;
        }

        if (value.project == null)
        {
            return false;
        }

        if (value.client.id != this.client.id)
        {
            return false;
        }


        if (value.asset.id != this.asset.id)
        {
            return false;
        }

        if (value.project.id != this.project.id)
        {
            return false;
        }

        return true;
    }



    public override string ToString()
    {
        // Any empty slot gives "invalid"; otherwise the result is "ClientD - AssetD - ProjectD",
        // built from each part's D.
        if (o1 == null || o2 == null || o3 == null)
        {
            return "invalid";
        }

        return  client.D + " - " + asset.D + " - "+ project.D;
    }
}
