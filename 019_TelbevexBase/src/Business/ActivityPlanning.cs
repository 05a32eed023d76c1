/*
 * Maps a single planning state to a header and an RGB colour for display, choosing by equality
 * tests in the constructor; the properties are fixed once it returns.
 */
using System;
namespace Telbevex.Base.Business
{
    public class ActivityPlanning
    {
        /// <summary>
        /// Plain values, not flags: Flagged is 0x03 but does not mean Completed combined with
        /// Overdue, since each case below is matched by equality.
        /// </summary>
        public enum Context
        {
            Completed = 0x01,
            Overdue = 0x02,
            Flagged = 0x03,
            Planned = 0x04
        }

        public byte colorR { get; private set; }
        public byte colorG { get; private set; }
        public byte colorB { get; private set; }
        public string Header { get; private set; }

        public ActivityPlanning(Context context)
        {


            // Anything that matches none of the three tests falls to the final branch. So Planned
            // and an out-of-range value such as (Context)9 both give the header "Planned" in
            // colour 0, 0, 180.
            if (context == Context.Flagged)
            {
                var colors = new System.Tuple<int, int, int>(255, 110, 0);
                this.Header = "Flagged";
                this.colorR = (byte)colors.Item1;
                this.colorG = (byte)colors.Item2;
                this.colorB = (byte)colors.Item3;
                return;
            }
            if (context == Context.Overdue)
            {
                var colors = new System.Tuple<int, int, int>(255, 0, 00);
                this.Header = "Overdue";
                this.colorR = (byte)colors.Item1;
                this.colorG = (byte)colors.Item2;
                this.colorB = (byte)colors.Item3;
                return;
            }
            if (context == Context.Completed)
            {
                var colors = new System.Tuple<int, int, int>(0, 64, 0);
                this.Header = "Completed";
                this.colorR = (byte)colors.Item1;
                this.colorG = (byte)colors.Item2;
                this.colorB = (byte)colors.Item3;
                return;
            }
            else
            {
                // default
                var colors = new System.Tuple<int, int, int>(0, 0, 180);
                this.Header = "Planned";
                this.colorR = (byte)colors.Item1;
                this.colorG = (byte)colors.Item2;
                this.colorB = (byte)colors.Item3;
                return;
            }
        }
    }
}
