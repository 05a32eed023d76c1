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
        public virtual ImageSource GetIconFromObj(ObjTypes objType, int id1, int id2)
        {
            // Only CompanyTelbevex has an icon here; id1 and id2 are ignored, and every other type
            // gives null.
            if (objType == ObjTypes.CompanyTelbevex) return this.GetIcon("ic_team_internal_blue.png").ImageSource;
            return null;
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
