/*
 * Turns a SimObjectWrapper into bindable display fields for the object summary control, and lets
 * the user open a connected component. Init copies the name, layer, location and type strings,
 * then picks a detail mode from Obj.B: 10, 9, 38, or 14 when C is also 1819. That choice sets
 * visibilities and flags, and stores component ids for connectors. For the B 14 / C 1819 case it
 * also loads a thumbnail from the second reference file. Finally the layer text is replaced from
 * the cached layers and the title is set. OpenComponentDetails relies on the component ids that
 * Init captured.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;

using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.CompositeObjects;

using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using Telbevex.Base.External;
using Telbevex.TrafficRouter.DesktopDAD;
using Telbevex.Desktop.GeneralControls.Attachments;

namespace Telbevex.Desktop.SimUiInterop
{
    public class ObjectSummary_VM : Base_VM
    {
        public ObjectSummary_VM() { }

        /// <summary>
        /// Must be awaited before the other members are read, since sw and every display field are
        /// set only here. With a null wrapper, id becomes "0" and both sections stay collapsed. The
        /// title then takes whatever xoTypeDesc already holds, which is empty on a new instance.
        /// </summary>
        public async Task Init(SimObjectWrapper Loaded_simWrapper)
        {
            sw = Loaded_simWrapper;

            //Set defaults
            id = "0";
            // Both sections start collapsed, and only the branches below show them. Type_Vis,
            // IsDocumentObject and IsSavedLayout are not reset here.
            ConnectedTo_Vis = Visibility.Collapsed;
            Location_Vis = Visibility.Collapsed;

            if (sw != null)
            {
                id = sw.Obj.id.ToString();
                xoName = sw.Obj.D;
                xoLayer = sw.Obj.LayerString;
                xoLocation = sw.Obj.LocationString;
                xoType = sw.Obj.TypeString;

                if (sw.Obj.B == 10)
                {
                    xoTypeDesc = "Connector Details";
                    Type_Vis = Visibility.Visible;
                    // Names and ids are filled only for exactly two blocks, the first block being
                    // component 1. With any other count, ConnectedTo stays collapsed and the ids
                    // keep their prior values, which are 0 on a new instance.
                    if (sw.Block != null && sw.Block.Count == 2)
                    {
                        ConnectedTo_Vis = Visibility.Visible;
                        _component1_id = sw.Block[0].Component_id;
                        _component2_id = sw.Block[1].Component_id;
                        Component1_Name = sw.Block[0].Component_Description;
                        Component2_Name = sw.Block[1].Component_Description;
                    }
                }
                else if (sw.Obj.B == 9)
                {
                    Location_Vis = Visibility.Visible;
                    xoTypeDesc = "Equipment Details ";
                    Type_Vis = Visibility.Visible;
                }
                else if (sw.Obj.B == 38)
                {
                    Location_Vis = Visibility.Visible;
                    xoTypeDesc = "Document Details ";
                    Type_Vis = Visibility.Collapsed;
                    IsDocumentObject = true;
                }
                else if (sw.Obj.B == 14 && sw.Obj.C == 1819)
                {
                    Location_Vis = Visibility.Visible;
                    xoTypeDesc = "Saved Layout Details ";
                    Type_Vis = Visibility.Collapsed;
                    IsDocumentObject = true;

                    // Needs at least two reference files, because index 1 is used as the thumbnail
                    // while the control opens index 0 as the document. The contents are loaded
                    // first, and the wrapper's filename is then used as the image source.
                    if (sw.RefFiles != null && sw.RefFiles.Count > 1)
                    {
                        XObj thumb = sw.RefFiles[1];
                        await AppWorkflows.FileOperations.LoadFileContents_DAD_TryCache(thumb);
                        
                        AttachmentFileObject_FromExternal afo = new AttachmentFileObject_FromExternal(thumb);
                        afo.ImageSource = await afo.GetFilename();
                        SavedLayoutThumbnail = afo;
                        this.IsSavedLayout = true;
                    }
                }
                
                // Replaces the LayerString set above with the D of the cached layer whose id
                // equals Obj.E. If no layer matches, LayerString stays.
                XObj layer = App.CurrentScopeContainer.CachedLayers.Where(l => l.id == sw.Obj.E).FirstOrDefault();
                if (layer != null)
                {
                    xoLayer = layer.D;
                }

                // True only when GeoCoords is non-null and has at least one element.
                hasGeoCoords = sw.GeoCoords != null && sw.GeoCoords.Length > 0 ? true : false;
            }

            // Falls back to an empty title when xoTypeDesc is null, for example when B matches
            // none of the branches on a new instance.
            this.Title = this.xoTypeDesc ?? "";

        }

        /// <summary>
        /// Index values other than 1 or 2 return without a call. The chosen id is fetched again
        /// through pipeDAD, and the details window opens only if an object comes back.
        /// </summary>
        public async void OpenComponentDetails(int index)
        {
            int id;
            if (index == 1)
                id = _component1_id;
            else if (index == 2)
                id = _component2_id;
            else
                return;

            XObj resultXO = null;
            resultXO = await SingleObjectCalls.GetNewObjAsync(GeneralContext.pipeDAD, id);

            if (resultXO != null)
                Telbevex.Desktop.ContextFunctions.BaseFunction.go_OpenSimDetailsWindow(resultXO);
        }

        #region Bindable Properties

        #region Variables

        private string _id;
        private string _xoLocation;
        private string _xoName;
        private string _xoType;
        private string _xoTypeDesc;
        private string _xoLayer;
        private string _Component1_Name;
        private string _Component2_Name;
        private Visibility _ConnectedTo_Vis = Visibility.Collapsed;
        private Visibility _Location_Vis = Visibility.Collapsed;
        private Visibility _Type_Vis = Visibility.Collapsed;
        private bool _IsDocumentObject;
        private bool _hasGeoCoords;
        private bool _IsSavedLayout;
        private AttachmentFileObject_FromExternal _SavedLayoutThumbnail;
        /// <summary>
        /// Set only in the two-block connector branch and not exposed for binding; read by
        /// OpenComponentDetails.
        /// </summary>
        private int _component1_id;
        private int _component2_id;

        #endregion //Variables

        #region Properties

        public string id
        {
            get { return _id; }
            set { _id = value; base.RaisePropertyChanged("id"); }
        }

        public string xoLocation
        {
            get { return _xoLocation; }
            set { _xoLocation = value; base.RaisePropertyChanged("xoLocation"); }
        }

        public string xoName
        {
            get { return _xoName; }
            set { _xoName = value; base.RaisePropertyChanged("xoName"); }
        }

        public string xoType
        {
            get { return _xoType; }
            set { _xoType = value; base.RaisePropertyChanged("xoType"); }
        }

        public string xoTypeDesc
        {
            get { return _xoTypeDesc; }
            set { _xoTypeDesc = value; base.RaisePropertyChanged("xoTypeDesc"); }
        }

        public string xoLayer
        {
            get { return _xoLayer; }
            set { _xoLayer = value; base.RaisePropertyChanged("xoLayer"); }
        }

        public string Component1_Name
        {
            get { return _Component1_Name; }
            set { _Component1_Name = value; base.RaisePropertyChanged("Component1_Name"); }
        }

        public string Component2_Name
        {
            get { return _Component2_Name; }
            set { _Component2_Name = value; base.RaisePropertyChanged("Component2_Name"); }
        }
        public Visibility ConnectedTo_Vis
        {
            get { return _ConnectedTo_Vis; }
            set { _ConnectedTo_Vis = value; base.RaisePropertyChanged("ConnectedTo_Vis"); }
        }

        public Visibility Location_Vis
        {
            get { return _Location_Vis; }
            set { _Location_Vis = value; base.RaisePropertyChanged("Location_Vis"); }
        }

        public Visibility Type_Vis
        {
            get { return _Type_Vis; }
            set { _Type_Vis = value; base.RaisePropertyChanged("Type_Vis"); }
        }

        public bool IsDocumentObject
        {
            get { return this._IsDocumentObject; }
            set { this._IsDocumentObject = value; this.RaisePropertyChanged("IsDocumentObject"); }
        }

        public bool hasGeoCoords
        {
            get { return this._hasGeoCoords; }
            set { this._hasGeoCoords = value; this.RaisePropertyChanged("hasGeoCoords"); }
        }

        public bool IsSavedLayout
        {
            get { return this._IsSavedLayout; }
            set { this._IsSavedLayout = value; this.RaisePropertyChanged("IsSavedLayout"); }
        }

        public AttachmentFileObject_FromExternal SavedLayoutThumbnail
        {
            get { return this._SavedLayoutThumbnail; }
            set { this._SavedLayoutThumbnail = value; this.RaisePropertyChanged("SavedLayoutThumbnail"); }
        }
        /// <summary>
        /// Null until Init runs. Only Init assigns it, and the control reads it to decide which
        /// file to open.
        /// </summary>
        public SimObjectWrapper sw { get; private set; }


        #endregion //Properties

        #endregion //Bindable Properties
    }
}
