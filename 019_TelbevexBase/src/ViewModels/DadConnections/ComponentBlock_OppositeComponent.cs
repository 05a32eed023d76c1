/*
 * Collects the high-level connections that lead to one opposite component, keeping its id and
 * description both as fields and as a minimal XObj in comp.
 */
using System.Collections.Generic;
using Telbevex.Base.External;

namespace Telbevex.Base.ViewModels.DadConnections;

public class ComponentBlock_OppositeComponent
{
    public List<XHighLevelConn> cables { get; set; }
    public XObj comp { get; set; }

    public string desc;
    public int id;

    /// <summary>
    /// Leaves cables and comp null.
    /// </summary>
    public ComponentBlock_OppositeComponent()
    {
    }

    public ComponentBlock_OppositeComponent(int id, string desc)
    {
        cables = [];
        this.id = id;
        this.desc = desc;
        comp = new XObj { id = id, D = desc };
    }
}
