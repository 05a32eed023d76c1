/*
 * Holds the kind, brush and size a Material icon should be drawn with, and maps a data-source
 * category plus two integers to one of these icons. Only the EDI and Xero categories are checked;
 * within them, a picks the icon shape, and for two values of a, b then picks the colour or shape.
 * Any combination not listed falls through to a DodgerBlue question-mark circle, which also
 * matches the parameterless constructor's defaults.
 */
using Telbevex.Base.Objects;
using Material.Icons;
using Material.Icons.WPF;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Telbevex.WpfInterop
{
    public class MaterialIcon_VM
    {
        public MaterialIcon_VM()
        {

        }
        public MaterialIcon_VM(MaterialIconKind kind, Brush colour)
        {
            Kind = kind;
            Colour = colour;
        }
        /// <summary>
        /// These defaults apply to the parameterless constructor; the two-argument constructor
        /// overwrites Kind and Colour, but Size stays at 24.
        /// </summary>
        public Brush Colour { get; set; } = Brushes.DodgerBlue;
        public MaterialIconKind Kind { get; set; } = MaterialIconKind.QuestionMarkCircle;
        public double Size { get; set; } = 24;
        public static MaterialIcon_VM GetIconForXObj(DbConnInfo.Category dataSourceType, int a, int b)
        {
            if (dataSourceType == DbConnInfo.Category.EDI
                || dataSourceType == DbConnInfo.Category.Xero)
            {
                // EDI Connector icon
                if (a == 27)
                {
                    return new MaterialIcon_VM(MaterialIconKind.FormSelect, Brushes.DodgerBlue);
                }
                else if (a == 9)
                {
                    return new MaterialIcon_VM(MaterialIconKind.Web, Brushes.DodgerBlue);
                }
                else if (a == 10)
                {
                    return new MaterialIcon_VM(MaterialIconKind.Email, Brushes.DodgerBlue);
                }
                else if (a == 69)
                {
                    return new MaterialIcon_VM(MaterialIconKind.Obd, Brushes.DodgerBlue);
                }
                else if (a == 14)
                {
                    // When a is 14 a File icon is used, coloured by b; only b of 1819 switches the
                    // shape, and any unlisted b gets the blue File.
                    if (b == 1053)
                    {
                        return new MaterialIcon_VM(MaterialIconKind.File, Brushes.Gold);
                    }
                    else if (b == 1330 || b == 1434 || b == 1466)
                    {
                        return new MaterialIcon_VM(MaterialIconKind.File, Brushes.Red);
                    }
                    else if (b == 1317 || b == 1444)
                    {
                        return new MaterialIcon_VM(MaterialIconKind.File, Brushes.Green);
                    }
                    else if (b == 1819)
                    {
                        return new MaterialIcon_VM(MaterialIconKind.FileDocumentArrowLeft, Brushes.DodgerBlue);
                    }
                    else
                    {
                        return new MaterialIcon_VM(MaterialIconKind.File, Brushes.DodgerBlue);
                    }

                }
                else if (a == 59)
                {
                    // When a is 59 the ToF icon turns black for the three listed b values and is
                    // blue otherwise.
                    if (b == 1278 || b == 1295 || b == 1342)
                    {
                        return new MaterialIcon_VM(MaterialIconKind.ToF, Brushes.Black);
                    }
                    else
                    {
                        return new MaterialIcon_VM(MaterialIconKind.ToF, Brushes.DodgerBlue);
                    }
                }
            }

            // Reached for any other category and for any a not matched above, for example category
            // EDI with a of 1.
            return new MaterialIcon_VM(MaterialIconKind.QuestionMarkCircle, Brushes.DodgerBlue);
        }
    }

}
