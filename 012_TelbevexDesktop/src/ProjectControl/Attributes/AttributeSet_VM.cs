using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Telbevex.WpfInterop.List;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.ProjectControl.Attributes;

/// <summary>Identity of one entry in the "Sets on this form" stack: a set plus its position
/// (for Seq).</summary>
public sealed record SetChoice( int Id, string Name, int Seq = 0 )
{
   public override string ToString() => Name;
}

public sealed class AttributeSetListItem_VM : GenericListItem_VM, IAttributeTreeRow
{
   private readonly WpfInterop.CachedImages _ci;

   public SetChoice Set { get; }
   public string Description { get; }

   /// <summary>The node of this set in the attributes tree.</summary>
   public AttributeTreeNode? Node { get; set; }

   public string Name => Set.Name;
   public int MemberCount => Members.Count;
   public string CountText => $"{Members.Count} attribute{( Members.Count == 1 ? "" : "s" )}" +
                              ( _copiesOnForm > 0 ? " · " + Telbevex.Base.Business.AttributeSetText.OnThisForm( _copiesOnForm ) : "" );
   private int _copiesOnForm;
   public void SetOnThisForm( int copies )
   {
      // Skipping an unchanged count avoids redundant refreshes of both texts.
      if ( _copiesOnForm == copies ) return;
      _copiesOnForm = copies;
      RaisePropertyChanged( nameof( CountText ) );
      RaisePropertyChanged( nameof( OnFormText ) );
   }
   /// <summary>Capitalised "on this form" line; empty when unused.</summary>
   public string OnFormText =>
      _copiesOnForm > 0 && Telbevex.Base.Business.AttributeSetText.OnThisForm( _copiesOnForm ) is { Length: > 0 } s
         ? char.ToUpperInvariant( s[ 0 ] ) + s[ 1.. ] : "";
   public string MembersTip => string.Join( "\n",
      Members.Select( ( m, i ) => $"{i + 1}. {m.da.D}" ) );
   public Material.Icons.MaterialIconKind IconKind => Material.Icons.MaterialIconKind.Shape;

   /// <summary>"Edit &lt;set&gt;" command; null hides the menu entry. Raises PropertyChanged
   /// so the context menu refreshes.</summary>
   private ICommand? _editSetCommand;
   public ICommand? EditSetCommand
   {
      get => _editSetCommand;
      // ShowEditSet depends on the command, so both must be raised together or the menu entry
      // keeps its old visibility.
      set { _editSetCommand = value; RaisePropertyChanged( nameof( EditSetCommand ) ); RaisePropertyChanged( nameof( ShowEditSet ) ); }
   }
   public bool ShowEditSet => _editSetCommand != null;
   public string EditSetName => "Edit " + Name;

   public List<AttributeListItem_VM> Members { get; } = [ ];

   public AttributeSetListItem_VM( SetChoice set, string description, WpfInterop.CachedImages ci )
   {
      _ci = ci;
      Set = set;
      Description = description ?? "";
   }

   /// <summary>Replaces the members, stamping each with this set's identity.</summary>
   public void SetMembers( IEnumerable<AttributeListItem_VM> members )
   {
      Members.Clear();
      foreach ( var m in members )
      {
         // Members are stamped in place, so an item moved here from another set is overwritten
         // with this set's id and name; items with no definition are kept unstamped.
         if ( m.da is not null ) { m.da.SetId = Set.Id; m.da.SetName = Set.Name; }
         Members.Add( m );
      }
      // Members is a plain list with no change notification, so the derived texts must be raised
      // by hand after every replacement.
      RaisePropertyChanged( nameof( CountText ) );
      RaisePropertyChanged( nameof( MembersTip ) );
   }

   /// <summary>A new placement of this set with its own header, built from the members'
   /// definitions.</summary>
   public SetPlacement_VM CreatePlacement() =>
      new( SetPlacement_VM.NewHeader( Set.Id, Set.Name, 1 ),
           Members.Select( m => m.da ),
           _ci,
           Members.Select( m => m.da ) );

   /// <summary>
   /// The filter is compared as given, so it must already be lower-case; lower-cases the name,
   /// description and member texts, and a null member definition counts as empty.
   /// </summary>
   public override bool MeetsFilter( string filter ) =>
      Name.ToLower().Contains( filter ) || Description.ToLower().Contains( filter ) ||
      Members.Any( m => ( m.da?.D ?? "" ).ToLower().Contains( filter ) );
   public override string ToString() => Name;
}

/// <summary>A set's definition: its members and, per position, the shadow members saved
/// against that slot.</summary>
public sealed class AttributeSetDef
{
   public int Id { get; init; }
   public string Name { get; init; } = "";
   public List<DataAtt> Members { get; init; } = [ ];
   /// <summary>
   /// Keyed by slot position; an absent key means no shadows were saved for that slot.
   /// </summary>
   public Dictionary<int, List<DataAtt>> ShadowsBySlot { get; } = [ ];
}
