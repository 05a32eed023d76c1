/*
 * Builds the data that an activity export page binds to. Init loads the full activity by id, takes
 * its ruleset name as the page title, loads that ruleset's logo and derives the output file name.
 * When an external object is attached, Init then fills the name, location and type lines for it.
 * The ai and externalObj getters read afl, so they need Init to have finished; before that, afl is
 * null and reading them throws.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using System.Threading.Tasks;
using System.Windows;
using static Telbevex.Desktop.GeneralContext;
using System.Collections.Generic;
namespace Telbevex.Desktop.Exporting
{
    public class ActivityDocumentForExport_VM : BaseDocument_VM
    {
        /// <summary>
        /// Holds everything Init loaded for the activity; it is null until Init has run.
        /// </summary>
        public ActivityFullyLoaded afl;

        public Visibility ActivityRightPanel_Vis { get; set; }

        public string PageTitle
        {
            get
            {
                return rulesetName;
            }
        }

        public string rulesetName { get; set; }

        public string xoName { get; set; }

        public string xoNameHeader { get; set; }

        public string xoLocation { get; set; }

        public string xoLocationHeader { get; set; }

        public string xoType { get; set; }

        public string xoTypeHeader { get; set; }

        public ActivityDocumentForExport_VM(BaseExportOptions_VM eo_vm) : base(eo_vm)
        {

        }

        private int activity_id;

        public ActivityInstance ai
        {
            get
            {
                return afl.Activity;
            }
        }


        public XObj externalObj
        {
            get
            {
                return afl.DadWrapper?.Obj;
            }
        }

        /// <summary>
        /// Joins the activity's display text and id and turns colons into dashes, so "Site: A" with
        /// id 12 becomes "Site - A (12)" before GetValidFileName runs. A result that still begins
        /// with "- ", such as "- Survey (7)", loses those two characters.
        /// </summary>
        public static string GetFileName(ActivityInstance ai)
        {
            string s = $"{ai.D} ({ai.id})".Replace(":", " -");
            s = Helpers.GetValidFileName(s);
            if (s.StartsWith("- "))
            {
                s = s.Remove(0, 2);
            }
            return s;
        }


        public async Task Init(int activity_id)
        {
            this.activity_id = activity_id;

            // Only the header labels are cleared here. Each is set below only when its value
            // exists, so with no attached object all three stay blank.
            xoName = "";
            xoNameHeader = "";
            xoLocationHeader = "";
            xoTypeHeader = "";

            afl = await ActivityLoader.Go(activity_id, true);

            rulesetName = afl.ActivityRuleset.D;

            // The logo is taken from the activity's ruleset rather than from the project logo that
            // the base Init loads.
            await InitLogoForRulesetAsync(afl.ActivityRuleset.id);

            this.shortFilenameNoExtension = GetFileName(this.ai);

            if (afl.DadWrapper != null)
            {
                if (GeneralContext.SupportsDadOperations)
                {
                    // Summary attributes are reloaded only when the platform supports these
                    // operations. A failed call or an empty list leaves the attributes already on
                    // the object as they were.
                    var sdr = await GeneralContext.Tools.Execute(
                        new Telbevex.L4.Toolbox.Dad.Tools.Objects.LoadSummaryDataTool(),
                        new L4.Toolbox.Dad.Tools.Objects.LoadSummaryDataInput(afl.DadWrapper.Obj.id));

                    if (sdr.Success)
                    {
                        List<DataAtt> l = sdr.Value;

                        if (l != null && l.Count > 0)
                        {
                            afl.DadWrapper.Obj.SummaryAtts.Clear();
                            afl.DadWrapper.Obj.SummaryAtts.AddRange(l);
                        }
                    }

                }
                this.xoName = afl.DadWrapper.Obj.D;

                // Without support m is -1, which always falls to the default case and uses the
                // generic object noun.
                double m = GeneralContext.SupportsDadOperations ? afl.DadWrapper.Obj.B : -1;

                // B selects the name label: 9, 10 and 75 get their own wording, and any other
                // value, such as 12, gives the application's noun followed by ": ".
                switch(m)
                {
                    case 9:
                        xoNameHeader = "Equipment Name: ";
                        break;
                    case 10:
                        xoNameHeader = "Connector Name: ";
                        break;
                    case 75:
                        xoNameHeader = "Document Name: ";
                        break;
                    default:
                        xoNameHeader = GeneralContext.WorldObjectNoun + ": ";
                        break;
                }
                this.xoLocation = afl.DadWrapper.Obj.LocationString;
                this.xoType = afl.DadWrapper.Obj.TypeString;

                // A blank location or type keeps its header empty, so a label appears only beside
                // a value.
                if (!string.IsNullOrWhiteSpace(this.xoLocation))
                    this.xoLocationHeader = "Location: ";

                if (!string.IsNullOrWhiteSpace(this.xoType))
                    this.xoTypeHeader = "Type: ";

            }

        }

    }
}
