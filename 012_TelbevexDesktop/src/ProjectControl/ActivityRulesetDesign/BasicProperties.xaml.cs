/*
 * Supplies the properties panel of the ruleset dialog. It shows example text for each category and
 * reports itself valid when both the name and verb boxes are non-empty. It raises
 * EnableDisableShowHideTabs on every edit of those two boxes so the owner can re-check. InitAsync
 * fills the boxes from a ruleset's D value and SystemAtts entries 0, 4, 8 and 9.
 * UpdateRulesetAsync writes the same entries back, each one only when its text differs from the
 * stored value. The RWF label and box are collapsed unless the RequirementsWorkflow feature is
 * enabled.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.AE.Tools.Pivot;
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Features;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using static Telbevex.WpfInterop.Extensions;
using Telbevex.WpfInterop.Tree;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    public partial class BasicProperties: UserControl
    {
        private ActivityRuleset.Category _workflow;

        public BasicProperties ()
        {
            InitializeComponent();

            Visibility rwfVisibility = FeatureGate.IsEnabled( AppFeature.RequirementsWorkflow )
                ? Visibility.Visible : Visibility.Collapsed;
            lblRulesetRWF.Visibility = rwfVisibility;
            txtRulesetRWF.Visibility = rwfVisibility;
            lblRulesetRWFCaption.Visibility = rwfVisibility;

            txtRulesetName.TextChanged += OnTxtRuleset_TextChanged;
            txtRulesetVerb.TextChanged += OnTxtRuleset_TextChanged;
        }

        public bool IsValid
        {
            get
            {
                // Only name and verb are required; the other boxes may stay empty. Example: name
                // "Pumps" with an empty verb is invalid.
                bool isAnyEmpty = txtRulesetName.Text.Length == 0 || txtRulesetVerb.Text.Length == 0;

                return !isAnyEmpty;
            }
        }

        public event EventHandler EnableDisableShowHideTabs;

        public async Task InitAsync ( ActivityRuleset ruleset )
        {
            // A null ruleset, as passed when creating a new one, leaves every box at its designer
            // default.
            if ( ruleset is not null )
            {
                txtRulesetName.Text = ruleset.D;
                txtRulesetVerb.Text = ruleset.SystemAtts[0].DataRec.vString();
                txtRulesetAtt1.Text = ruleset.SystemAtts[4].DataRec.vString();
                txtRulesetScopeDescription.Text = ruleset.SystemAtts[8].DataRec.vString();
                txtRulesetRWF.Text = ruleset.SystemAtts[9].DataRec.vString();
            }
        }

        public void RefreshUI ( ActivityRuleset.Category workflow )
        {
            _workflow = workflow;
            RefreshUIAccordingToWorkflow( workflow );
        }

        public void RefreshUIAccordingToWorkflow ( ActivityRuleset.Category workflow )
        {
            // Any category not listed here, including None, leaves the example labels as they
            // were.
            switch ( workflow )
            {
                case ActivityRuleset.Category.Planned:
                    lblRulesetNameExample.Content = "e.g. Security Camera Installations";
                    lblRulesetVerbExample.Content = "e.g. Install, Terminate, Test, Final Inspection";
                    break;
                case ActivityRuleset.Category.Recurring:
                    lblRulesetNameExample.Content = "e.g. Quarterly Service of Motors";
                    lblRulesetVerbExample.Content = "e.g. Maintain, Service, Inspect, Test";
                    break;

                case ActivityRuleset.Category.AdHoc:
                    lblRulesetNameExample.Content = "e.g. Emergency Repair Report";
                    lblRulesetVerbExample.Content = "e.g. Repair";
                    break;

                case ActivityRuleset.Category.DesignReview:
                    lblRulesetNameExample.Content = "e.g. Review Design For Construction";
                    lblRulesetVerbExample.Content = "e.g. Review";
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the verb changed; AddNewRuleset does not use the result. D is
        /// written every time, while each indexed entry is written only when it changed. After each
        /// write, its local DataRec gets the new value.
        /// </summary>
        public async Task<bool> UpdateRulesetAsync ( ActivityRuleset rs )
        {
            bool tryUpdateTemplate = false;

            await Tools.AE.UpdateObjDAsync(
                rs.id,
                "",
                txtRulesetName.Text );
            rs.D = txtRulesetName.Text;

            var dr = rs.SystemAtts[0].DataRec;
            var newValue = txtRulesetVerb.Text;
            if ( dr.vString() != newValue )
            {
                await Tools.AE.UpdateStringByRowIdAsync( dr.idD, newValue );
                dr.v = newValue;
                tryUpdateTemplate = true;
            }

            dr = rs.SystemAtts[4].DataRec;
            newValue = txtRulesetAtt1.Text;
            if ( dr.vString() != newValue )
            {
                await Tools.AE.UpdateStringByRowIdAsync( dr.idD, newValue );
                dr.v = newValue;
                // A change to entry 4 also resyncs the rulesets pivot table.
                await Tools.AE.ResyncRulesetsPivotTableAsync();
            }

            dr = rs.SystemAtts[8].DataRec;
            // A null box text is treated as empty before comparing.
            newValue = txtRulesetScopeDescription.Text ?? "";
            if ( dr.vString() != newValue )
            {
                await Tools.AE.UpdateStringByRowIdAsync( dr.idD, newValue );
                dr.v = newValue;
            }

            dr = rs.SystemAtts[9].DataRec;
            // RWF accepts blank, which clears it, or a non-negative integer stored in normal form,
            // so " 007 " becomes "7". Any other text, such as "-3" or "abc", keeps the stored
            // value, so nothing is written.
            string rwfRaw = ( txtRulesetRWF.Text ?? "" ).Trim();
            if ( rwfRaw.Length == 0 )
            {
                newValue = "";
            }
            else if ( int.TryParse( rwfRaw, out int rwfVal ) && rwfVal >= 0 )
            {
                newValue = rwfVal.ToString();
            }
            else
            {
                newValue = dr.vString();
            }
            if ( dr.vString() != newValue )
            {
                await Tools.AE.UpdateStringByRowIdAsync( dr.idD, newValue );
                dr.v = newValue;
            }
            return tryUpdateTemplate;
        }

        private void OnTxtRuleset_TextChanged ( object sender, TextChangedEventArgs e )
        {
            // Event args are null; subscribers only react to the notification itself.
            EnableDisableShowHideTabs?.Invoke( this, null );
        }
    }
}
