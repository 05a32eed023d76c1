using Telbevex.Base.Objects;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Telbevex.WpfInterop
{
    /// <summary>
    /// Linear list of name-image pairs; lookup returns the first entry whose key matches.
    /// </summary>
    public class CachedImages : List<KeyValuePair<string, CachedImage>>
    {
        public CachedImage GetIcon(string name)
        {
            foreach (KeyValuePair<string, CachedImage> c in this)
            {
                if (c.Key == name) return c.Value;
            }
            // An unknown name is created and stored, so GetIcon adds each name only once.
            var n = new CachedImage(name);
            this.Add(new KeyValuePair<string, CachedImage>(name, n));
            return n; 
        }
        /// <summary>
        /// Icon image of an object type: the unknown and team icons are bitmaps, the other listed
        /// types draw their catalog icon (id1 picks the team type, id2 the attribute data type);
        /// any other type gives null.
        /// </summary>
        public virtual ImageSource GetIconFromObj(ObjTypes objType, int id1, int id2)
        {
            switch (objType)
            {
                case ObjTypes.Unknown:
                    return this.GetIcon("ic_unknown_blue.png").ImageSource;
                case ObjTypes.Team:
                    return this.GetIcon("ic_team_internal_blue.png").ImageSource;
                case ObjTypes.DataAtt:
                case ObjTypes.User:
                case ObjTypes.ActivityTemplate:
                case ObjTypes.ActivityRuleset:
                case ObjTypes.ActivityInstance:
                case ObjTypes.Client:
                case ObjTypes.Asset:
                case ObjTypes.Project:
                case ObjTypes.Folder:
                case ObjTypes.PivotTree:
                case ObjTypes.PivotTreeSavedReport:
                case ObjTypes.PivotTreeSavedScope:
                    return DrawIcon(GetIconStyleFromObj(objType, id1, id2));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Draws a catalog icon's Material geometry in its resolved brush as a frozen image.
        /// </summary>
        private static ImageSource DrawIcon(Icons.IconStyle style)
        {
            var geometry = Geometry.Parse(Material.Icons.MaterialIconDataProvider.GetData(style.Kind));
            var image = new DrawingImage(new GeometryDrawing(Icons.IconBrushKeys.ResolveBrush(style), null, geometry));
            if (image.CanFreeze) image.Freeze();
            return image;
        }

        /// <summary>
        /// Returns the <see cref="Icons.IconStyle"/> for the given object, as resolved by
        /// <see cref="Icons.IconCatalog.ForObjType"/>.
        /// </summary>
        public virtual Icons.IconStyle GetIconStyleFromObj(ObjTypes objType, int id1, int id2)
        {
            return Icons.IconCatalog.ForObjType(objType, id1, id2);
        }


    }
}
