/*
 * Fills the summary panel for an external object from a loaded wrapper. Init copies the object's
 * id, name, layer, location and type. It then branches on the object's B type, and for folders
 * also on C, to set the heading text and the visibility flags. A connector with exactly two block
 * entries also records both component ids and names. A saved-layout folder with a second
 * referenced file loads that file as a thumbnail. OpenComponentDetails later uses the recorded
 * component ids to load one of those components and navigate to it, so it only finds something
 * after Init has run for a connector.
 */
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.ActivityDetails.External
{
    /// <summary>
    /// What an external object is: its name, layer, location and type, the
    /// components a connector links, and — for saved layouts — a thumbnail.
    /// </summary>
    public class ObjectSummary_VM : BusyViewModelBase
    {
        string _id, _xoLocation, _xoName, _xoType, _xoTypeDesc, _xoLayer;
        string _Component1_Name, _Component2_Name;

        /// <summary>
        /// Each flag below is raised through OnPropertyChanged by its setter, so bound views update
        /// as Init assigns them one by one.
        /// </summary>
        bool _IsConnectedToVisible, _IsLocationVisible, _IsTypeVisible, _IsDocumentObject, _hasGeoCoords;

        bool _IsSavedLayout;
        AttachmentFileObject _SavedLayoutThumbnail;

        public string id { get => _id; set { _id = value; OnPropertyChanged(nameof(id)); } }
        public string xoLocation { get => _xoLocation; set { _xoLocation = value; OnPropertyChanged(nameof(xoLocation)); } }
        public string xoName { get => _xoName; set { _xoName = value; OnPropertyChanged(nameof(xoName)); } }
        public string xoType { get => _xoType; set { _xoType = value; OnPropertyChanged(nameof(xoType)); } }
        public string xoTypeDesc { get => _xoTypeDesc; set { _xoTypeDesc = value; OnPropertyChanged(nameof(xoTypeDesc)); } }
        public string xoLayer { get => _xoLayer; set { _xoLayer = value; OnPropertyChanged(nameof(xoLayer)); } }
        public string Component1_Name { get => _Component1_Name; set { _Component1_Name = value; OnPropertyChanged(nameof(Component1_Name)); } }
        public string Component2_Name { get => _Component2_Name; set { _Component2_Name = value; OnPropertyChanged(nameof(Component2_Name)); } }
        public bool IsConnectedToVisible { get => _IsConnectedToVisible; set { _IsConnectedToVisible = value; OnPropertyChanged(nameof(IsConnectedToVisible)); } }
        public bool IsLocationVisible { get => _IsLocationVisible; set { _IsLocationVisible = value; OnPropertyChanged(nameof(IsLocationVisible)); } }
        public bool IsTypeVisible { get => _IsTypeVisible; set { _IsTypeVisible = value; OnPropertyChanged(nameof(IsTypeVisible)); } }
        public bool IsDocumentObject { get => _IsDocumentObject; set { _IsDocumentObject = value; OnPropertyChanged(nameof(IsDocumentObject)); } }
        public bool hasGeoCoords { get => _hasGeoCoords; set { _hasGeoCoords = value; OnPropertyChanged(nameof(hasGeoCoords)); } }
        public bool IsSavedLayout { get => _IsSavedLayout; set { _IsSavedLayout = value; OnPropertyChanged(nameof(IsSavedLayout)); } }
        public AttachmentFileObject SavedLayoutThumbnail { get => _SavedLayoutThumbnail; set { _SavedLayoutThumbnail = value; OnPropertyChanged(nameof(SavedLayoutThumbnail)); } }

        public DadObjectWrapper sw { get; private set; }

        readonly ToolDispatcher _tools;
        readonly IFileCache _files;
        readonly ISessionContext _session;
        readonly IActivityNavigator _navigator;
        readonly IAttachmentFactory _attachments;

        /// <summary>
        /// Set only in Init's connector branch; otherwise they keep their earlier values, 0 on a
        /// fresh instance.
        /// </summary>
        int _component1_id, _component2_id;

        public ObjectSummary_VM(
            ToolDispatcher tools, IFileCache files, ISessionContext session,
            IActivityNavigator navigator, IAttachmentFactory attachments)
        {
            _tools = tools;
            _files = files;
            _session = session;
            _navigator = navigator;
            _attachments = attachments;
        }

        /// <summary>
        /// Only id, IsConnectedToVisible and IsLocationVisible are reset at the start; the other
        /// flags and texts keep their earlier values unless a branch below sets them.
        /// </summary>
        public async Task Init(DadObjectWrapper Loaded_simWrapper)
        {
            sw = Loaded_simWrapper;

            id = "0";
            IsConnectedToVisible = false;
            IsLocationVisible = false;

            if (sw != null)
            {
                id = sw.Obj.id.ToString();
                xoName = sw.Obj.D;
                xoLayer = sw.Obj.LayerString;
                xoLocation = sw.Obj.LocationString;
                xoType = sw.Obj.TypeString;

                if (sw.Obj.B == (int)Telbevex.Base.DADids.Types.Connector)
                {
                    xoTypeDesc = "Connector Details";
                    IsTypeVisible = true;
                    // The "connected to" pair is shown only for exactly two block entries; a
                    // connector with one or three entries shows its type details but no linked
                    // components.
                    if (sw.Block != null && sw.Block.Count == 2)
                    {
                        IsConnectedToVisible = true;
                        _component1_id = sw.Block[0].Component_id;
                        _component2_id = sw.Block[1].Component_id;
                        Component1_Name = sw.Block[0].Component_Description;
                        Component2_Name = sw.Block[1].Component_Description;
                    }
                }
                else if (sw.Obj.B == (int)Telbevex.Base.DADids.Types.Component)    // A component or equipment
                {
                    IsLocationVisible = true;
                    xoTypeDesc = "Equipment Details ";
                    IsTypeVisible = true;
                }
                else if (sw.Obj.B == (int)Telbevex.Base.DADids.Types.File)
                {
                    IsLocationVisible = true;
                    xoTypeDesc = "Document Details ";
                    IsTypeVisible = false;
                    IsDocumentObject = true;
                }
                else if (sw.Obj.B == (int)Telbevex.Base.DADids.Types.Folder && sw.Obj.C == (int)Telbevex.Base.DADids.SubTypes.Folder_SavedLayout)
                {
                    IsLocationVisible = true;
                    xoTypeDesc = "Saved Layout Details ";
                    IsTypeVisible = false;
                    IsDocumentObject = true;

                    // The thumbnail is taken from RefFiles[1], so it needs at least two referenced
                    // files; with zero or one, IsSavedLayout and the thumbnail are left as they
                    // were.
                    if (sw.RefFiles != null && sw.RefFiles.Count > 1)
                    {
                        var thumb = sw.RefFiles[1];
                        // The file is loaded into the cache before the attachment is built, so
                        // GetFilename can resolve it for ImageSource.
                        await _files.LoadExternalFileAsync(thumb, false);

                        var afo = _attachments.FromExternalFile(thumb);
                        afo.ImageSource = await afo.GetFilename();
                        SavedLayoutThumbnail = afo;
                        IsSavedLayout = true;
                    }
                }

                // When a cached layer's id equals the object's E, its D replaces the LayerString
                // set above; with no match the object's own layer text stays.
                var layer = _session.CachedLayers.Where(l => l.id == sw.Obj.E).FirstOrDefault();
                if (layer != null)
                    xoLayer = layer.D;

                // A null array and an empty array both count as having no coordinates.
                hasGeoCoords = sw.GeoCoords != null && sw.GeoCoords.Length > 0;
            }

            // With a null wrapper, or a type that matches no branch, the title is whatever
            // xoTypeDesc already holds, or empty if it was never set.
            Title = xoTypeDesc ?? "";
        }

        /// <summary>
        /// 1 = the component at Component1, 2 = the one at Component2; loads
        /// that object and navigates to its details.
        /// </summary>
        public async void OpenComponentDetails(int index)
        {
            // Any index other than 1 or 2 returns without loading anything.
            int id;
            if (index == 1) id = _component1_id;
            else if (index == 2) id = _component2_id;
            else return;

            var result = await _tools.Execute<GetXObjInput, XObj>(
                new GetXObjTool(), new GetXObjInput(id));

            // A failed tool result is treated like a missing object, and no navigation happens.
            var selectedXObj = result.Success ? result.Value : null;

            if (selectedXObj != null)
                _navigator.OpenWorldObjectDetails(selectedXObj);
        }
    }
}
