using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects;

/// <summary>
/// Client, asset and project chain stored in the Tier3 slots o1, o2 and o3.
/// </summary>
public class ClientAssetProject:Tier3
{
    public ClientAssetProject()
    {
    }

    public ClientAssetProject(Telbevex.Base.Objects.Client c, Telbevex.Base.Objects.Asset a, Telbevex.Base.Objects.Project p)
    {
        o1 = c;
        o2 = a;
        o3 = p;
    }

    /// <summary>
    /// Client and project may sit in either end slot. Each getter checks o1 and o3 by type, and
    /// returns null if neither slot matches.
    /// </summary>
    public Telbevex.Base.Objects.Client client
    {
        get
        {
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
            return (Telbevex.Base.Objects.Asset) o2;
        }
    }

    public Telbevex.Base.Objects.Project project
    {
        get
        {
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

    /// <summary>
    /// Compares by ids only. It returns false if the argument or any of its three parts is null.
    /// </summary>
    public bool IsEqualTo(ClientAssetProject value)
    {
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



    /// <summary>
    /// Returns "invalid" when any slot is empty. Otherwise it gives the three D texts joined by " -
    /// ".
    /// </summary>
    public override string ToString()
    {
        if (o1 == null || o2 == null || o3 == null)
        {
            return "invalid";
        }

        return  client.D + " - " + asset.D + " - "+ project.D;
    }
}
