/*
 * Turns a combination of alert flags into one display label: a header, a one-line explanation and
 * an RGB colour. The constructor keeps the full flag value in Flags. It picks the text and colour
 * from the most severe bit that is set, checking Orphaned, then OutOfScope, then Modified, then
 * NameChanged. Every property is set once in the constructor and is read-only afterwards.
 */
using System;

namespace Telbevex.Base.Business
{
    public class ActivityAlert
    {
        /// <summary>
        /// Bit values that may be OR-ed together; None means no bit is set.
        /// </summary>
        [Flags]
        public enum InfoFlag
        {
            None = 0x00, 
            NameChanged = 0x01, 
            Modified = 0x02, 
            OutOfScope = 0x04,
            Orphaned = 0x10
        }

        public byte colorR { get; private set; }
        public byte colorG { get; private set; }
        public byte colorB { get; private set; }
        public string Header { get; private set; }
        public string SubHeader { get; private set; }
        public InfoFlag Flags { get; private set; }
        
        public ActivityAlert(InfoFlag alertFlags)
        {
            this.Flags = alertFlags;

            // The order of these checks sets precedence. With Flags = Modified | NameChanged
            // (0x03), the Modified test matches first, so the header is "Modified" with colour
            // 255, 215, 0, and the NameChanged text is not used.
            if ((alertFlags & InfoFlag.Orphaned) == InfoFlag.Orphaned)
            {
                // Each tuple value lies within 0 to 255, so the byte casts below keep it
                // unchanged.
                var colors = new System.Tuple<int, int, int>(255, 0, 00);
                this.Header = "Orphaned";
                this.SubHeader = "The linked object no longer exists.";
                this.colorR = (byte)colors.Item1;
                this.colorG = (byte)colors.Item2;
                this.colorB = (byte)colors.Item3;
                return;
            }
            if ((alertFlags & InfoFlag.OutOfScope) == InfoFlag.OutOfScope)
            {
                var colors = new System.Tuple<int, int, int>(255, 110, 0);
                this.Header = "Out Of Scope";
                this.SubHeader = "The linked object is no longer in its Activity Type’s scope.";
                this.colorR = (byte)colors.Item1;
                this.colorG = (byte)colors.Item2;
                this.colorB = (byte)colors.Item3;
                return;
            }
            if ((alertFlags & InfoFlag.Modified) == InfoFlag.Modified)
            {
                var colors = new System.Tuple<int, int, int>(255, 215, 0);
                this.Header = "Modified";
                this.SubHeader = "The linked object has changed since this activity was created or the alert was last reset.";
                this.colorR = (byte)colors.Item1;
                this.colorG = (byte)colors.Item2;
                this.colorB = (byte)colors.Item3;
                return;
            }
            if ((alertFlags & InfoFlag.NameChanged) == InfoFlag.NameChanged)
            {
                var colors = new System.Tuple<int, int, int>(128, 128, 128);
                this.Header = "Name Changed";
                this.SubHeader = "The linked object was renamed, so the activity has been renamed to match.";
                this.colorR = (byte)colors.Item1;
                this.colorG = (byte)colors.Item2;
                this.colorB = (byte)colors.Item3;
                return;
            }
            else
            {
                // default
                var colors = new System.Tuple<int, int, int>(0, 0, 0);
                // Reached for None and for any value that has none of the four tested bits, such
                // as 0x08. It gives "Unknown" in black.
                this.Header = "Unknown";
                this.SubHeader = "Unknown alerts";
                this.colorR = (byte)colors.Item1;
                this.colorG = (byte)colors.Item2;
                this.colorB = (byte)colors.Item3;
                return;
            }
        }

    }
}
