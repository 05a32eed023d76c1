/*
 * Keeps the list of attributes linked to a project or team node for email. InitAsync fills the
 * selection list from the attributes already linked, the add button appends attributes picked in a
 * tree dialog, and AddIfNotAlready keeps each attribute listed once. Save replaces the stored
 * links: it deletes every existing link of this type for the node, then creates one per listed
 * attribute.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Base = Telbevex.Base;
using Telbevex.UI.Core.Toolsets;
using System.Windows;
using System;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.Desktop.Tree;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration
{
    public partial class EmailAdditionalOptions
    {
        public EmailAdditionalOptions()
        {
            InitializeComponent();

            this.selAttribs.btnAddRow.Click += OnBtnSelectedAttributes_Click;
            this.selAttribs.Changed += OnLvwSelectedAttributes_Changed;
        }

        public async Task InitAsync(Base.Objects.Obj proj_or_teamAE)
        {
            this.selAttribs.Init(new ObservableCollection<Base.Objects.Obj>(), true, "No attributes selected.", System.Windows.Controls.Orientation.Vertical);

            List<Base.Objects.DataAtt> atts = await Tools.AE.GetEmailAttributesAsync(proj_or_teamAE.id);
            foreach (Base.Objects.DataAtt att in atts)
            {
                selAttribs.AddIfNotAlready(att);
            }
        }

        public async Task Save(Base.Objects.Obj proj_or_teamAE)
        {
            Base.Rel.Rel_Email_Parent_Attrib rel = new Base.Rel.Rel_Email_Parent_Attrib()
            {
                idP = proj_or_teamAE.id,
            };

            // Deleting first means an empty list clears all links, and the early return below
            // leaves none.
            await Tools.AE.DeleteRelMatchesAsync((int)rel.rtA, 0, 0, rel.idP, 0);

            var lst = this.selAttribs._currentItems;
            if (lst == null || lst.Count == 0) { return; }

            //save new relations
            foreach(Base.Objects.Obj att in lst)
            {
                // One relation object is reused; only the child id changes before each create.
                rel.idC = att.id;
                await Tools.AE.CreateRelAsync(rel);
            }
        }

        private async void OnBtnSelectedAttributes_Click(object sender, RoutedEventArgs e)
        {
            List<Base.Objects.DataAtt>? atts = await TreeSelectNodes_CommonFunctions.SelectAttribs();
            // A null result means the dialog gave no selection, so the list is left as it is.
            if (atts == null) { return; }

            foreach (Base.Objects.DataAtt att in  atts)
            {
                this.selAttribs.AddIfNotAlready(att);
            }
        }

        private void OnLvwSelectedAttributes_Changed(object? sender, EventArgs e)
        {
        }
    }
}
