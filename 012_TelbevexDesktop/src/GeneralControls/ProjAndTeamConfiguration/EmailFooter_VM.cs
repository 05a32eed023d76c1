/*
 * Holds the email footer text of a project or team node and writes it back to storage. InitAsync
 * takes the footer attribute from the node's system attributes and reads its data row, and the
 * FooterText setter copies edits into that row. SaveFooter updates the row by its id when it has
 * one, or else sets the value through the attribute id.
 */
using Base = Telbevex.Base;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using Telbevex.UI.Core.Toolsets;
using System;
using System.Threading.Tasks;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration
{
    public class EmailFooter_VM : Base_VM
    {
        public string FooterText
        {
            get => _footerText;
            set
            {
                // A null assignment becomes an empty string.
                _footerText = value ?? "";
                if (_footer_dr != null)
                {
                    _footer_dr.v = _footerText;
                }
            }
        }

        private string _footerText = "";
        private Base.Objects.DataRec? _footer_dr;
        private int _footerAttId;
        public Base.Objects.Obj proj_or_teamAE { get; private set; }

        public EmailFooter_VM(Base.Objects.Obj proj_or_teamAE) {
            this.proj_or_teamAE = proj_or_teamAE;
        }

        public Task InitAsync()
        {
            if (proj_or_teamAE == null) { return Task.CompletedTask; }

            Base.Objects.DataAtt? footerAtt = null;
            if (proj_or_teamAE is Base.Objects.Project project)
            {
                footerAtt = project.SystemAtts[8]; // Email Footer
            }

            if (proj_or_teamAE is Base.Objects.Team team)
            {
                footerAtt = team.SystemAtts[2]; // Email Footer
            }

            // A node that is neither a project nor a team leaves the id at 0 and the row null, so
            // SaveFooter then writes nothing.
            _footerAttId = footerAtt?.id ?? 0;
            _footer_dr = footerAtt?.DataRec;
            _footerText = _footer_dr == null ? "" : _footer_dr.vString();

            this.RaisePropertyChanged(nameof(FooterText));
            return Task.CompletedTask;
        }

        public async Task SaveFooter()
        {
            // Updating by row id is preferred; the attribute-id path is used only when no stored
            // row exists yet.
            if (_footer_dr != null && _footer_dr.idD > 0)
            {
                await Tools.AE.UpdateStringByRowIdAsync(_footer_dr.idD, _footerText);
            }
            else if (proj_or_teamAE != null && _footerAttId > 0)
            {
                await Tools.AE.SetSystemAttStringAsync(proj_or_teamAE.id, _footerAttId, _footerText);
            }

            this.RaisePropertyChanged(nameof(FooterText));
        }
    }
}
