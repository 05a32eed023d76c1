/*
 * Loads packed image resources lazily by file name and keeps one CachedImage per name in a list of
 * name/image pairs. GetIcon searches that list by exact key and appends a new, not yet loaded
 * entry on a miss, so repeated requests for a name share one instance. GetIconFromObj turns an
 * ObjTypes value and two context integers into an icon name through each domain type's
 * GetIconName, then returns the image for that name. Each CachedImage builds and freezes its
 * bitmap on first access.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using Telbevex.Base.Objects;

namespace Telbevex.WpfInterop
{
    //Usage: Use of cached images to avoid having to fetch and render the same image multiple times 
    //the Lazy image fetching within each CachedImage object 
    //model image icon by name

    public class CachedImages : List<KeyValuePair<string, CachedImage>>
    {
        /// <summary>
        /// A linear scan with case-sensitive string equality, so "A.png" and "a.png" become
        /// separate entries; lookup cost grows with the number of cached names.
        /// </summary>
        public CachedImage GetIcon(string name)
        {
            foreach (KeyValuePair<string, CachedImage> kvp in this)
            {
                if (kvp.Key == name)
                {
                    return kvp.Value;
                }
            }

            // On a miss the entry is stored before it is returned, so the next request for the
            // same name finds it and shares its bitmap.
            CachedImage ci = new CachedImage(name);
            this.Add(new KeyValuePair<string, CachedImage>(name, ci));
            return ci;

        }

        //model image icon by ObjTypes
        public virtual ImageSource GetIconFromObj(ObjTypes type, int context1, int context2)
        {
            // context1 is used only for Folder and Team, cast to their enums; context2 only for
            // DataAtt; every other case ignores both. BadId and any unlisted type return null.
            switch (type)
            {
                case ObjTypes.BadId:
                    return null;
                case ObjTypes.DataAtt:
                    return (GetIcon(DataAtt.GetIconName((DataAtt.DataTypes)context2)).ImageSource);
                case ObjTypes.Unknown:
                    // BitmapImage and ImageSource return the same object here, because the
                    // ImageSource getter simply returns BitmapImage.
                    return (GetIcon("ic_unknown_blue.png").BitmapImage);
                case ObjTypes.User:
                    return (GetIcon(User.GetIconName()).BitmapImage);
                case ObjTypes.ActivityTemplate:
                    return (GetIcon(ActivityTemplate.GetIconName()).ImageSource);
                case ObjTypes.ActivityRuleset:
                    return (GetIcon(ActivityRuleset.GetIconName()).ImageSource);
                case ObjTypes.ActivityInstance:
                    return (GetIcon(ActivityInstance.GetIconName()).ImageSource);
                case ObjTypes.Client:
                    return (GetIcon(Client.GetIconName()).ImageSource);
                case ObjTypes.Asset:
                    return (GetIcon(Asset.GetIconName()).ImageSource);
                case ObjTypes.Project:
                    return (GetIcon(Project.GetIconName()).ImageSource);
                case ObjTypes.Folder:
                    return (GetIcon(Folder.GetIconName((Folder.Category)context1)).ImageSource);
                case ObjTypes.Team:
                    return (GetIcon(Team.GetIconName((Team.TeamTypes)context1)).ImageSource);
                case ObjTypes.PivotTree:
                    return (GetIcon(Telbevex.Base.Objects.PivotTree.PivotTree.GetIconName()).ImageSource);
                case ObjTypes.SavedReport:
                    return (GetIcon(Telbevex.Base.Objects.PivotTree.SavedReport.GetIconName()).ImageSource);
                case ObjTypes.SavedScope:
                    return (GetIcon(Telbevex.Base.Objects.PivotTree.SavedScope.GetIconName()).ImageSource);


                default:
                    return null;
            }
        }
    }
    /// <summary>
    /// Holds a resource name and loads its bitmap once, on first use.
    /// </summary>
    public class CachedImage
    {
        //lazy image object; Image not fetched until first used.
        private bool _fetchAttempted = false;

        private BitmapImage _icon;
        public BitmapImage BitmapImage
        {
            get
            {
                if (_fetchAttempted == false)
                {
                    // For example, the name "ic_unknown_blue.png" resolves to the
                    // drawable-hdpi/ic_unknown_blue.png resource of the Telbevex.WpfInterop.Net7
                    // assembly.
                    _fetchAttempted = true; //so won't try again
                    _icon = new BitmapImage();
                    _icon.BeginInit();
                    _icon.UriSource = new Uri("pack://application:,,,/Telbevex.WpfInterop.Net7;component/" + "drawable-hdpi/" + _name);
                    // OnLoad reads the whole image during EndInit so no stream stays open;
                    // freezing makes the bitmap immutable and usable across threads.
                    _icon.CacheOption = BitmapCacheOption.OnLoad;
                    _icon.EndInit();
                    _icon.Freeze();
                }
                return _icon;
            }
        }

        /// <summary>
        /// Each get creates a new Image control, because a WPF element can have only one parent;
        /// the bitmap underneath is shared.
        /// </summary>
        public Image ImageControl { get { return new Image() { Source = this.BitmapImage }; } }
        public ImageSource ImageSource
        {
            get { return this.BitmapImage; }

        }
        private string _name;
        public CachedImage(string name)
        {
            this._name = name;

        }

    }
}
