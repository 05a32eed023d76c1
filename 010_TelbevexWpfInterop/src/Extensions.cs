/*
 * Collects WPF-side helpers: turning a BlobFile's bytes into a frozen, optionally rotated
 * BitmapImage, filling a FileAddition from a file on disk, finding a control's hosting Window,
 * turning typed object lists into Obj lists or distinct id lists, and asking a Window whether it
 * is shown modally. The typed ids overloads all copy into a List<Obj> and pass it to Obj_ids, so
 * the id extraction rules live in one place.
 */
using Telbevex.Base.Business;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Telbevex.WpfInterop
{
    public static class Extensions
    {
        public static BitmapImage GetBitmapImage(BlobFile bf_loaded)
        {
            return Extensions.GetRotatedBitmapImage(bf_loaded, Rotation.Rotate0);
        }
        public static BitmapImage GetRotatedBitmapImage(BlobFile bf_loaded, Rotation rotation)
        {
            BitmapImage retVal = new BitmapImage();
            using (var mem = new System.IO.MemoryStream(bf_loaded.Contents))
            {
                mem.Position = 0;
                retVal.BeginInit();
                retVal.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad decodes the whole image during EndInit, which is required because the
                // MemoryStream is disposed as soon as the using block ends.
                retVal.CacheOption = BitmapCacheOption.OnLoad;
                retVal.Rotation = rotation;
                retVal.UriSource = null;
                retVal.StreamSource = mem;
                RenderOptions.SetBitmapScalingMode(retVal, BitmapScalingMode.HighQuality);
                retVal.EndInit();
            }
            // Freezing makes the bitmap read-only so it can be shared, including across threads,
            // after the stream is gone.
            retVal.Freeze();
            return retVal;

        }
        /// <summary>
        /// Reads the whole file into memory at once; Length is the byte count, Filename is the name
        /// without its folder, and FileExtension keeps the leading dot, so a file a.pdf gives a.pdf
        /// and .pdf.
        /// </summary>
        public static void LoadFromFilename(this FileAddition fa, string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            BlobFile bf_loaded = new BlobFile();
            bf_loaded.Contents = System.IO.File.ReadAllBytes(filename);

            fa.Length = bf_loaded.Contents.Length;
            fa.Filename = fileInfo.Name;
            fa.FileExtension = fileInfo.Extension;
            fa.BinaryData = bf_loaded.Contents;
        }


        /// <summary>
        /// Recursively find a parent of a given type by walking up the visual tree
        /// Eg. Window wnd = Extensions.GetParentWindow(item as DependencyObject);
        /// </summary>
        public static Window GetParentWindow(DependencyObject child)
        {
            // get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            // we've reached the end of the tree
            if (parentObject == null) return null;

            // check if the parent matches the type we're looking for
            if (parentObject is Window parent)
            {
                return parent;
            }
            else
            {
                // use recursion to proceed with next level
                return GetParentWindow(parentObject);
            }
        }

        #region ObjToID
        public static List<int> ids(this List<ActivityInstance> objs)
        {
            List<Obj> tempList = new List<Obj>();
            tempList.AddRange(objs);
            return Obj_ids(tempList);
        }
        public static List<int> ids(this List<DataAtt> objs)
        {
            List<Obj> tempList = new List<Obj>();
            tempList.AddRange(objs);
            return Obj_ids(tempList);
        }
        public static List<int> ids(this List<XObj> objs)
        {
            List<Obj> tempList = new List<Obj>();
            tempList.AddRange(objs);
            return Obj_ids(tempList);
        }
        public static List<int> ids(this List<User> objs)
        {
            List<Obj> tempList = new List<Obj>();
            tempList.AddRange(objs);
            return Obj_ids(tempList);
        }
        /// <summary>
        /// A null list gives an empty list, null entries are skipped, and a repeated id is kept
        /// once in first-seen order, so ids 5, 3, 5 give 5, 3; the Contains check makes this
        /// quadratic in the list length.
        /// </summary>
        public static List<int> Obj_ids(this List<Obj> objs)
        {
            List<int> retVal = new List<int>();
            if (objs == null) return retVal;

            foreach (Obj obj in objs)
            {
                if (obj != null)
                {
                    if (!retVal.Contains(obj.id)) retVal.Add(obj.id);
                }
            }
            return retVal;
        }
        #endregion
        #region Other types as Objs
        /// <summary>
        /// Each ToList overload returns a new List&lt;Obj&gt; holding the same element references,
        /// so later adds or removes on one list do not affect the other.
        /// </summary>
        public static List<Obj> ToList(this List<ActivityRuleset> objs)
        {
            List<Obj> tempList = new List<Obj>();
            tempList.AddRange(objs);
            return tempList;
        }
        public static List<Obj> ToList(this List<DataAtt> objs)
        {
            List<Obj> tempList = new List<Obj>();
            tempList.AddRange(objs);
            return tempList;
        }
        public static List<Obj> ToList(this List<XObj> objs)
        {
            List<Obj> tempList = new List<Obj>();
            tempList.AddRange(objs);
            return tempList;
        }
        #endregion

        public static bool IsModal(this Window window)
        {
            // Reads Window's non-public _showingAsDialog field by reflection; if that field is not
            // found, GetField returns null and this line throws.
            return (bool)typeof(Window).GetField("_showingAsDialog", System.Reflection.BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
        }
    }
}
