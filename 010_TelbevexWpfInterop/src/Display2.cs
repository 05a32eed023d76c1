/*
 * Gives UI code a shared set of message-box helpers, a lazily built image cache and an opacity
 * fade. The static dialogs wrap MessageBox.Show with fixed buttons and icons and hand back the
 * user's choice. The instance Notify methods build a caption and category and pass them to the
 * virtual Notify, which does nothing here, so a subclass override decides how notices appear.
 */
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Windows.Documents.Serialization;
using System.Printing;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Telbevex.WpfInterop
{
    public class Display2
    {
        CachedImages _cachedImages;
        /// <summary>
        /// Created on first read and reused after that, so every caller of one Display2 shares the
        /// same cache.
        /// </summary>
        public CachedImages CachedImages
        {
            get
            {
                if (_cachedImages == null)
                {
                    _cachedImages = new CachedImages();
                }
                return _cachedImages;
            }
        }
        #region Base methods

        public delegate void delEmpty();
        public enum Category
        {
            Success = 1,
            Info = 2,
            Error = 3,
            FunctionalityMissing = 4
        }
        public static MessageBoxResult ErrorDialog(string caption, string content)
        {
            return MessageBox.Show(content, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        public static MessageBoxResult MessageDialog(string caption, string content)
        {
            return MessageBox.Show(content, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        public static MessageBoxResult QuestionDialog(string caption, string content)
        {
            return MessageBox.Show(content, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// Empty hook: Notify_Error and Notify_FunctionalityMissing both end here, so without an
        /// override their notices go nowhere.
        /// </summary>
        public virtual void Notify(string caption, string content, Category category)
        {
           
        }
        #endregion
        #region High Level Methods
        public void Notify_Error(string content, Exception ex)
        {
            Notify("Error", content, Category.Error);
        }
        public void Notify_FunctionalityMissing(string extraMsg="")
        {
            Notify("Uh-oh", "Functionality has not been enabled. " + extraMsg, Category.FunctionalityMissing);
        }
        public static void AnimateOpacity(UserControl sender, double valFrom, double valTo, double durationInSeconds = 0.5)
        {
            var animation = new System.Windows.Media.Animation.DoubleAnimation { From = valFrom, To = valTo };
            animation.Duration = new Duration(TimeSpan.FromSeconds(durationInSeconds));
            // BeginAnimation replaces any opacity animation already running on the control; for
            // example, 1 to 0 with the default duration fades out over half a second.
            sender.BeginAnimation(UserControl.OpacityProperty, animation);
        }
        #endregion

    }
}
