using System.Collections.Generic;

using Telbevex.Base.External;

namespace Telbevex.Base.CompositeObjects;

/// <summary>
/// A DAD object together with the connection points, files and connections raised under it from its
/// data source.
/// </summary>
public class DadObjectWrapper
{
    //XObj with .id etc
    public XObj Obj
    {
        get; set;
    }

    //list of connpnts raised child of Object within the DataSource
    public List<XObj> ConnPnts
    {
        get; set;
    }

    //list of ReferenceFiles raised child of Object within the DataSource
    public List<XObj> RefFiles
    {
        get; set;
    }

    //list of XHighLevelConn raised child of Object within the DataSource
    public List<XHighLevelConn> Block
    {
        get; set;
    }

    //list Of XLowLevelConn raised child of Object within the DataSource
    public List<XLowLevelConn> Wiring                                        
    {
        get; set;
    }

    /// <summary>
    /// Latitude & Longitude combined into single string value separated by semi-colon
    /// </summary>
    public string GeoCoords
    {
        get; set;
    }

    /// <summary>
    /// Raw Data from data sources - so embedded documents data can be extracted and raised to Activity level
    /// Other aspects of raw data can also be extracted and raised as required
    /// </summary>
    public Telbevex.Base.Objects.Dad.Relationships            Relationships
    {
        get; set;
    }


    /// <summary>
    /// Rebuilds Obj.LocationString and Obj.TypeString from the relationship tree nodes. If Obj,
    /// Relationships or the tree nodes are null, nothing is changed.
    /// </summary>
    public void UpdateLocationTypeStrings(Telbevex.Base.Objects.DbConnInfo.Category DataSourceCategory)
    {
        if (Obj == null)
        {
            return;
        }

        if (Relationships == null)
        {
            return;
        }

        if (Relationships.TreeNodes == null)
        {
            return;
        }

        //it will get appended to Object_LocationString and Object_TypeString 
        Obj.LocationString = "";
        Obj.TypeString = "";


        //look through the reputationship data HANDLINF VERSION differences
        switch (DataSourceCategory)
        {
            case Objects.DbConnInfo.Category.DAD_v13:

                foreach (var item in Relationships.TreeNodes)
                {
                    // In v13, nodes without children are skipped. The first match for each string
                    // wins, because the string is filled only while it is still empty.
                    if (item.ChildNodes != null && item.ChildNodes.Count > 0)
                    {
                        if (Obj.LocationString=="")
                        {
                            //search for first occurrance of 'location' string
                            if (item.D == "Location" || item.D == "Component Location")
                            {
                                Obj.LocationString = item.ChildNodes[0].GetHierarchyOfFirstChildNodes_v13(Obj.id);
                                continue;
                            }
                        }
                        
                        if (Obj.TypeString == "")
                        {
                            //search for first occurrance of 'type' string - includes Connector Type i.e. pipe etc
                            if (item.D == "Type" || item.D == "Component Type" || item.D == "Connector Type")
                            {
                                Obj.TypeString = item.ChildNodes[0].GetHierarchyOfFirstChildNodes_v13(Obj.id);
                               
                                continue;
                            }
                        }

                        // Documents or Work are used as the location only when no Location node
                        // has already filled it.
                        if (Obj.LocationString == "")
                        {
                            //search for first occurrance of 'Documents' string - includes Work
                            if (item.D == "Documents" || item.D == "Work")
                            {
                                Obj.LocationString = item.ChildNodes[0].GetHierarchyOfFirstChildNodes_v13(Obj.id);
                                continue;
                            }
                        }

                    }
                }

                break;
            case Objects.DbConnInfo.Category.DAD_v14:

                // In v14 there is no check for empty strings, so the last matching node sets the
                // final value.
                foreach (var item in Relationships.TreeNodes)
                {
                    if (item.D =="Key View")
                    {
                        //object keyview would match metaview - which is not what we want
                        Obj.LocationString =  item.GetHierarchyOfFirstChildNodes_v14(Relationships.TreeNodes);
                        continue;
                    }
                    else if (item.D == "Component Type" || item.D == "Connector Type")
                    {
                        Obj.TypeString =  item.GetHierarchyOfFirstChildNodes_v14(Relationships.TreeNodes);
                        continue;
                    }
                    else if (item.D == "Documents")
                    {
                        Obj.LocationString =  item.GetHierarchyOfFirstChildNodes_v14(Relationships.TreeNodes);
                        continue;
                    }
                }

                break;
        }


        //this doesnt apply for most locations - as its mostly paths - but chance important for component type "pipe type \ 8"
        var removeives = "\\ " + Obj.D;

        if (Obj.LocationString.EndsWith(removeives))
        {
            Obj.LocationString = Obj.LocationString.Substring(0,Obj.LocationString.Length-removeives.Length-1);
        }

        if (Obj.TypeString.EndsWith(removeives))
        {
            Obj.TypeString = Obj.TypeString.Substring(0,Obj.TypeString.Length-removeives.Length-1);
        }
    }
}
