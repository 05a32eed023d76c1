/*
 * Holds what every export document shares: page size and margins, the client, asset and project
 * captions, a default output file name and a logo image. Page size and margins are read from the
 * export options on each access, in millimetres, and are converted to device-independent pixels.
 * The constructor fills the captions and file name from the current context. One of the two Init
 * methods then loads a logo, and whichever runs last sets imgLogoSrc.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.Desktop.Exporting.Logos;
using Telbevex.WpfInterop;
using System;
using System.Windows;
using System.Windows.Media;

namespace Telbevex.Desktop.Exporting
{
    public class BaseDocument_VM : Base_VM
    {
        /// <summary>
        /// Stays null until one of the Init methods has run.
        /// </summary>
        public ImageSource imgLogoSrc { get; private set; }

        public string client { get; protected set;  }
        public string asset { get; protected set; }
        public string project { get; protected set; }

        public string shortFilenameNoExtension { get; set; }

        public string FooterLink { get; set; }

        public BaseExportOptions_VM ExportOptions { get; private set; }

        /// <summary>
        /// Each read converts the current millimetre value again, so a change in the export options
        /// shows on the next read.
        /// </summary>
        public double PageWidth_in_dip
        {
            get
            {
                return BaseExporter.MmToDip(PageWidth_in_mm);
            }
        }

        public double PageHeight_in_dip
        {
            get
            {
                return BaseExporter.MmToDip(PageHeight_in_mm);
            }
        }

        public double Margins_in_dip
        {
            get
            {
                return BaseExporter.MmToDip(Margins_in_mm);
            }
        }

        public double Margins_in_mm
        {
            get
            {
                return ExportOptions.Margins_in_mm;
            }
        }

        public double PageWidth_in_mm
        {
            get
            {
                return ExportOptions.PageWidth_in_mm;
            }
        }

        public double PageHeight_in_mm
        {
            get
            {
                return ExportOptions.PageHeight_in_mm;
            }
        }

        public double Scale_of_dip_to_mm
        {
            get
            {
                return ExportOptions.Scale_of_dip_to_mm;
            }
        }


        public bool ScaleContents { get; set; } = true;

        public BaseDocument_VM(BaseExportOptions_VM exportOptions) 
        {
            ExportOptions = exportOptions;

            // The default name is "ae_" plus a number from 10000 to 99998, such as "ae_48213".
            // ActivityDocumentForExport_VM.Init replaces it with a name built from the activity.
            var rnd = new Random();
            int a = rnd.Next(10000, 99999);
            this.shortFilenameNoExtension = $"ae_{a}";

            this.client = GeneralContext.client.D;
            this.asset = GeneralContext.asset.D;
            this.project = GeneralContext.proj.D;


            int cid = GeneralContext.client.id;
            
            
            // For two particular client ids combined with one project id, all three captions are
            // replaced by fixed texts. Every other client or project keeps the display names from
            // the context.
            if (cid == 10002 || cid == 15159)
            {
                if (GeneralContext.proj.id == 16223)
                {
                    this.client = "Project: SAMPLECO - NORTH SITE ENABLER LTE INFRASTRUCTURE";
                    this.asset = "Client Reference : 1000000000";
                    this.project = "Contractor Job Number: P00000";
                }
            }
        }


        /// <summary>
        /// Loads the current project's logo; activity documents call InitLogoForRulesetAsync
        /// instead.
        /// </summary>
        public async System.Threading.Tasks.Task Init()
        {
            BlobFile logo = await GeneralContext.GetProjectLogo();
            SetLogo(logo);
        }

        public async System.Threading.Tasks.Task InitLogoForRulesetAsync(int rulesetId)
        {
            BlobFile logo = await GeneralContext.GetLogoForRulesetAsync(rulesetId);
            SetLogo(logo);
        }

        private void SetLogo(BlobFile logo)
        {
            imgLogoSrc = LogoImages.TryGet(logo);
        }
    }
}
