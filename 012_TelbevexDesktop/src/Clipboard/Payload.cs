/*
 * Holds one cut, copy or drag: a context naming the action and area, an optional object list and
 * an untyped source, all set by the constructor.
 */
using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.Clipboard;

public class Payload
{
    public enum Contexts
    {
        /// <summary>
        /// Numbering starts at 1, so a default zero Contexts matches no named action.
        /// </summary>
        Cut_WBS = 1,
        Copy_WBS = 2,
        Drag_WBS = 3,
        Cut_Rulesets = 4,
        Copy_Rulesets = 5,
        Drag_Rulesets = 6,
        Drag_PivotTree = 7,
        Cut_Reports = 8,
        Cut_Scopes = 9,
    }

    public Contexts Context { get; set; }
    public List<Obj>? Objects { get; set; }
    public object? Source { get; set; }

    public Payload(Contexts context, List<Obj>? objects, object? source)
    {
        this.Context = context;
        this.Objects = objects;
        this.Source = source;
    }
}
