/*
 * Gathers WPF-side UI helpers: static message-box wrappers, a notification hook for subclasses to
 * override, a lazily created image cache and an opacity fade, plus extension methods over project
 * types. The extensions turn a BlobFile's bytes into a frozen BitmapImage, fill a FileAddition
 * from a file on disk, find an element's host Window, and reduce lists of Obj-derived items to
 * distinct ids or to one shared A or B value. Each typed ids and ToList overload copies its items
 * into a new List<Obj>, so all id extraction runs through Obj_ids. Notify_Error and
 * Notify_FunctionalityMissing both route through the virtual Notify, which does nothing in this
 * base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Telbevex.Base.Business;
using Telbevex.Base.External;
using Telbevex.Base.Objects;

namespace Telbevex.WpfInterop;

public class Display2
{
    /// <summary>
    /// Values start at 1, so default(Category), which is 0, matches no named member.
    /// </summary>
    public enum Category
    {
        Success = 1,
        Info = 2,
        Error = 3,
        FunctionalityMissing = 4
    }

    public delegate void delEmpty();

    /// <summary>
    /// Stays null until the CachedImages property is first read; code inside the class should read
    /// the property, not this field.
    /// </summary>
    private CachedImages _cachedImages;
    public CachedImages CachedImages
    {
        get
        {
            if (_cachedImages == null)
                _cachedImages = new CachedImages();
            return _cachedImages;
        }
    }

    public static MessageBoxResult ErrorDialog(string caption, string content)
    {
        return MessageBox.Show(content,
            caption,
            MessageBoxButton.OK,
            MessageBoxImage.Warning);
    }

    public static MessageBoxResult MessageDialog(string caption, string content)
    {
        return MessageBox.Show(content,
            caption,
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    /// <summary>
    /// Unlike the other two dialogs, this one goes through QuestionWindow.Ask instead of
    /// MessageBox.
    /// </summary>
    public static MessageBoxResult QuestionDialog(string caption, string content)
    {
        return QuestionWindow.Ask(caption, content);
    }

    /// <summary>
    /// The base body is empty, so notifications only appear in a subclass that overrides this; both
    /// Notify_ helpers below end up here.
    /// </summary>
    public virtual void Notify(string caption, string content, Category category)
    {
    }

    /// <summary>
    /// Sends content under the fixed caption "Error" with Category.Error.
    /// </summary>
    public void Notify_Error(string content, Exception ex)
    {
        Notify("Error", content, Category.Error);
    }

    public void Notify_FunctionalityMissing(string extraMsg = "")
    {
        Notify("Uh-oh", "Functionality has not been enabled. " + extraMsg, Category.FunctionalityMissing);
    }

    /// <summary>
    ///     WPF method to animate the opacity of a user control.
    /// </summary>
    /// <param name="sender">UI control object reference.</param>
    public static void AnimateOpacity(UserControl sender, double valFrom, double valTo, double durationInSeconds = 0.5)
    {
        // From is set explicitly, so the fade starts at valFrom even when the control's current
        // opacity is different; the default duration is half a second.
        DoubleAnimation anim = new()
        {
            From = valFrom,
            To = valTo,
            Duration = new Duration(TimeSpan.FromSeconds(durationInSeconds))
        };
        // BeginAnimation with the default handoff replaces any opacity animation already running
        // on the control.
        sender.BeginAnimation(UIElement.OpacityProperty, anim);
    }
}

public static class Extensions
{
    public static BitmapImage GetBitmapImage(this BlobFile bf_loaded)
    {
        return GetRotatedBitmapImage(bf_loaded, Rotation.Rotate0);
    }

    public static BitmapImage GetRotatedBitmapImage(this BlobFile bf_loaded, Rotation rotation)
    {
        var bmp = new BitmapImage();
        // The stream is disposed when this block ends, which is why the OnLoad cache option is
        // needed: it decodes the pixels during EndInit, while the stream is still open.
        using (var ms = new MemoryStream(bf_loaded.Contents))
        {
            ms.Position = 0;
            bmp.BeginInit();
            // PreservePixelFormat keeps the source's pixel format instead of converting it.
            bmp.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.Rotation = rotation;
            bmp.UriSource = null;
            bmp.StreamSource = ms;
            RenderOptions.SetBitmapScalingMode(bmp, BitmapScalingMode.LowQuality);
            bmp.EndInit();
        }

        // After Freeze the bitmap can't be changed and can be read from threads other than the one
        // that made it.
        bmp.Freeze();
        return bmp;
    }

    /// <summary>
    /// Reads the whole file into memory; File.ReadAllBytes throws if the file can't be read.
    /// Filename gets the name without its directory, and FileExtension keeps the leading dot, e.g.
    /// "scan.png" gives ".png".
    /// </summary>
    public static void LoadFromFilename(this FileAddition fa, string filename)
    {
        var fi = new FileInfo(filename);
        var bf = new BlobFile();
        bf.Contents = File.ReadAllBytes(filename);
        fa.Length = bf.Contents.Length;
        fa.Filename = fi.Name;
        fa.FileExtension = fi.Extension;
        fa.BinaryData = bf.Contents;
    }

    public static Window GetParentWindow(this DependencyObject child)
    {
        // The climb begins at the parent, so a Window passed in as child isn't returned itself;
        // null comes back when the root is reached with no Window, e.g. for an element not yet
        // placed in one.
        var parentObject = VisualTreeHelper.GetParent(child);

        if (parentObject == null) return null;

        if (parentObject is Window parent) return parent;
        return GetParentWindow(parentObject);
    }

    public static List<int> ids(this List<Obj> objs)
    {
        return Obj_ids(objs);
    }

    /// <summary>
    /// Returns 0 for a null or empty list, the shared A value when all items agree, -1 at the first
    /// mismatch and -2 at the first null item. Because 0 also means not yet set, an item whose A is
    /// 0 leaves the value open: A values 3,3 give 3, 3,4 give -1, 0,5 give 5, and 3,4,null give -1,
    /// since the loop stops before the null.
    /// </summary>
    public static int AllOfA(this List<Obj> objects)
    {
        var res = 0;
        if (objects != null)
            foreach (var _obj in objects)
            {
                if (_obj == null)
                {
                    res = -2;
                    break;
                }

                if (res == 0)
                {
                    res = (int)_obj.A;
                }
                else
                {
                    if (res != (int)_obj.A)
                    {
                        res = -1;
                        break;
                    }
                }
            }

        return res;
    }

    /// <summary>
    /// Same pattern as AllOfA, but for B and with no -2 result.
    /// </summary>
    public static int AllOfB(this List<Obj> objects)
    {
        var res = 0;
        if (objects != null)
            foreach (var _obj in objects)
            {
                if (res == 0)
                {
                    res = _obj.B;
                }
                else
                {
                    if (res != _obj.B)
                    {
                        res = -1;
                        break;
                    }
                }
            }

        return res;
    }

    /// <summary>
    /// Copying into a List&lt;Obj&gt; lets every typed overload share Obj_ids.
    /// </summary>
    public static List<int> ids(this List<ActivityInstance> objs)
    {
        var _objs = new List<Obj>();
        _objs.AddRange(objs);
        return Obj_ids(_objs);
    }

    public static List<int> ids(this List<DataAtt> objs)
    {
        var _objs = new List<Obj>();
        _objs.AddRange(objs);
        return Obj_ids(_objs);
    }

    public static List<int> ids(this List<XObj> objs)
    {
        var _objs = new List<Obj>();
        _objs.AddRange(objs);
        return Obj_ids(_objs);
    }

    public static List<int> ids(this List<User> objs)
    {
        var _objs = new List<Obj>();
        _objs.AddRange(objs);
        return Obj_ids(_objs);
    }

    /// <summary>
    /// Skips null items and repeated ids and keeps the order in which ids first appear: ids 5,2,5
    /// give [5,2]. A null list gives an empty list.
    /// </summary>
    public static List<int> Obj_ids(this List<Obj> objs)
    {
        var _ids = new List<int>();
        if (objs != null)
            foreach (var _obj in objs)
                if (_obj != null && !_ids.Contains(_obj.id))
                    _ids.Add(_obj.id);

        return _ids;
    }

    /// <summary>
    /// Builds a new list, so changes to the result don't touch the caller's list.
    /// </summary>
    public static List<Obj> ToList(this List<ActivityRuleset> objs)
    {
        var _objs = new List<Obj>();
        _objs.AddRange(objs);
        return _objs;
    }

    public static List<Obj> ToList(this List<DataAtt> objs)
    {
        var _objs = new List<Obj>();
        _objs.AddRange(objs);
        return _objs;
    }

    public static List<Obj> ToList(this List<XObj> objs)
    {
        var _objs = new List<Obj>();
        _objs.AddRange(objs);
        return _objs;
    }

    /// <summary>
    /// Reads the non-public WPF field _showingAsDialog through reflection, so this depends on
    /// framework internals rather than on public API.
    /// </summary>
    public static bool IsModal(this Window window)
    {
        return (bool)typeof(Window).GetField("_showingAsDialog",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
    }
}
