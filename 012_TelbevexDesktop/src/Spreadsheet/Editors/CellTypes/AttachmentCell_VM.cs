using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.TrafficRouter.DesktopAE;
using Telbevex.WpfInterop;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
    /// <summary>
    /// AttachmentCell_VM
    /// </summary>
    public class AttachmentCell_VM : DataRec_VM
    {
        // be wary that this creates a lot of calls. On very big business projects, 50 files
        // could lead to 50 calls to the server and that can take a lot of time.
        protected BlobFile _bf;

        #region Properties
        private string _FileSizeDescription;
        public string FileSizeDescription
        {
            get => _FileSizeDescription;
            set
            {
                _FileSizeDescription = value;
                RaisePropertyChanged(nameof(FileSizeDescription));
            }
        }
        #endregion

        #region Command Handler
        private ICommand _clickCommand;

        public ICommand ClickCommand => _clickCommand ?? (_clickCommand = new CommandHandler(() => Clicked(), () => CanExecute));

        public bool CanExecute { get { return true; } }
        #endregion

        #region Click
        private bool _Initialised;
        /// <summary>
        /// Clicks before Init finishes are turned away; the cell is disabled while the file loads
        /// so it cannot be opened twice at once.
        /// </summary>
        public async void Clicked()
        {
            if (!_Initialised)
            {
                Display.Notify("Unavailable", "File has not been initialised yet.", Display2.Category.warning);
                return;
            }

            try
            {
                IsEnabled = false;

                if (_bf == null)
                {
                    Display.Notify("Unavailable", "File could not be loaded.", Display2.Category.critical);
                    return;
                }

                await Telbevex.Desktop.AppWorkflows.FileOperations.LoadFileContents_AE_TryCache(_bf, true);
            }
            catch (Exception e)
            {
                Display.Notify("Error", e.Message, Display2.Category.critical);
            }
            finally
            {
                IsEnabled = true;
            }
        }
        #endregion

        public AttachmentCell_VM(DataAtt da, DataRec dr, bool isEditable, int col) : base(da, dr, isEditable, col)
        {
            ProgressHeader = "Loading";
            Update_Busy_Status(true, "Initialising attachment...");
        }

        #region Init Loading Async
        /// <summary>
        /// Tries three sources in order: a long id resolved through the cache, then a server lookup
        /// for a related file, then a BlobFile already stored. The finally block always clears the
        /// busy state and marks the cell ready, even when _bf is still null.
        /// </summary>
        public override async Task Init()
        {
            try
            {
                if (da.DataRec == null)
                    da.DataRec = new DataRec();

                // Cache path: the stored long is narrowed to int for the lookup. If no filename
                // comes back, the code falls through to the server lookup.
                if (da.DataRec.v is long) // open from cache
                {
                    var fn = await Telbevex.Desktop.AppWorkflows.FileOperations.GetFilename_AE_UsingJustTheId((int)(long)da.DataRec.v);
                    if (fn != null)
                    {
                        _bf = await Telbevex.Desktop.AppWorkflows.FileOperations.GetBlobFile_AE_JustFromFilename(fn);
                        Update_Busy_Status(false, "");
                        return;
                    }
                }

                if (da.DataRec.v is not BlobFile) // we have discovered that we have a reference to a blobfile but no blobfile
                {
                    // Takes only the first related match. The result is written back to DataRec.v
                    // so later Init calls use the stored BlobFile without another request.
                    var bfs = await RelCalls.GetChildMatches(GeneralContext.pipeAE, ((Obj)da).id, [20]);
                    if (bfs != null && bfs.Count > 0)
                    {
                        _bf = (BlobFile)bfs[0].o1;
                        // I know this is a low-performance heavy method for getting all of the system variables for this file - it's done here because the rest of the file isn't required at this point.
                        ((Obj)_bf).SystemAtts = await ObjCalls.GetSystemDataRecs(GeneralContext.pipeAE, _bf);
                        da.DataRec.v = _bf;
                    }
                }
                else
                    // This is the good stuff - everything has come in and we don't need to do anything but use it.
                    _bf = (BlobFile)da.DataRec.v;
            }
            finally
            {
                if (_bf != null)
                    FileSizeDescription = Base.Helpers.GetBytesReadable(_bf.GetBlobSize());

                Update_Busy_Status(false, "");
                _Initialised = true;
            }
        }
        #endregion
    }
}
