/*
 * Wraps an external object for display, exposing its object and relationships and grouping its
 * summary attributes into titled sections. An attribute with id 0 starts a new section titled with
 * its description and value, and the other attributes fill the current section. DadWire_VM turns a
 * low-level connection, or a wire object plus connection, into a display row with a description, a
 * wire marker and first/last flags.
 */
using Telbevex.Base.External;
using Telbevex.Base.ViewModels.Data;
using static Telbevex.Base.TelbevexConstants;
using System.Collections.Generic;
using System.Text.Json;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects.Dad;


namespace Telbevex.Base.ViewModels.DadConnections;







public class DadObjectData_VM
{
    public List<DataAttSection_VM>? Sections { get; set; }
    /// <summary>
    /// Both this and Relationships are null whenever no wrapper is set.
    /// </summary>
    public XObj? SimObj => ExternalObjWrapper?.Obj;

    public DadObjectWrapper? ExternalObjWrapper { get; set; }

    public Relationships? Relationships
    {
        get
        {
            if (ExternalObjWrapper == null)
                return null;
            return ExternalObjWrapper.Relationships;
        }
    }

    public DadObjectData_VM()
    {
        
    }
    public DadObjectData_VM(DadObjectWrapper? externalObjWrapper)
    {
        this.ExternalObjWrapper = externalObjWrapper;
        DataAttSection_VM? section = null;
        Sections = new();
        // Without an object, Sections stays an empty list rather than null.
        if (SimObj != null)
        {
            foreach (var att in SimObj?.SummaryAtts)
            {
                // Attributes before the first id-0 entry go to a "Data" section; for ids 5, 0, 7
                // you get a "Data" section with 5 and a named section with 7.
                if (att.id == 0) //simulation name
                {
                    section = new DataAttSection_VM($"{att.D}: {att.DataRec.vString()}", 0);
                    Sections.Add(section);
                }
                else
                {
                    if (section == null)
                    {
                        section = new DataAttSection_VM("Data", 0);
                        Sections.Add(section);
                    }

                    section.Atts.Add(new DataAttRow_VM(att));
                }
            }
        }
    }
}




public class DadWire_VM : DadBase_VM
{
    public bool IsFirstWire
    { get; set; }

    /// <summary>
    /// Inverse of IsFirstWire, exposed as its own property so the view can bind to it directly.
    /// </summary>
    public bool IsNotFirstWire
    {
        get { return !IsFirstWire; }
    }

    public bool IsLastWire
    { get; set; }
    public bool IsNotLastWire
    {
        get { return !IsLastWire; }
    }

    public string? SharedSizeGroup  { get; set; }
    public bool ShowVerticalSheathBar { get; set; }
    public string? wm { get; set; }
    public XLowLevelConn llc { get; private set; }

    /// <summary>
    /// Description and marker both come from the connection; a null connection leaves them unset.
    /// </summary>
    public DadWire_VM(XLowLevelConn llc) : base(llc)
    {
        this.llc = llc;
        if (llc != null)
        {
            this.d = llc.ConnectorWire_Description;
            this.wm = llc.ConnectorWire_Marker;
        }
    }

    /// <summary>
    /// The description comes from the wire object, and the marker only from a non-null connection.
    /// </summary>
    public DadWire_VM(XObj wire, XLowLevelConn? llc)
        : base(wire)
    {
        this.llc = llc;
        this.d = wire.D;
        if (llc != null)
        {
            this.wm = llc.ConnectorWire_Marker;
        }
    }
}
