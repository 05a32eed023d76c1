/*
 * Plain data holder pairing a text description and an image with an arbitrary tag object.
 */
using System.Windows.Media;

namespace Telbevex.WpfInterop.ResequenceItems;

public class ResequenceItem
{
    public string desc
    {
        get;
        set;
    }

    public ImageSource image
    {
        get;
        set;
    }

    public object tag
    {
        get;
        set;
    }
}
