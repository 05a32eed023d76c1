/*
 * Tracks one export option's progress as five Visibility flags, A0 to A4, that a view can bind to.
 * A new item shows only A0. UpdateStatus moves it through Planned, InProgress and then Success or
 * Fail. Each later step acts only when the flags left by the step before are set, so out-of-order
 * calls change nothing.
 */
using Telbevex.WpfInterop;
using System.Windows;

namespace Telbevex.Desktop.SimUiInterop.ViewModels {
    public class StatusItem_VM : Base_VM {
        public enum OptionStatus {
            Invalid,
            Planned,
            Success,
            Fail,
            InProgress
        }

        private Visibility _A0 = Visibility.Collapsed;
        public Visibility A0 {
            get { return _A0; }
            set {
                _A0 = value;
                RaisePropertyChanged("A0");
            }
        }

        private Visibility _A1 = Visibility.Collapsed;
        public Visibility A1 {
            get { return _A1; }
            set {
                _A1 = value;
                RaisePropertyChanged("A1");
            }
        }

        private Visibility _A2 = Visibility.Collapsed;
        public Visibility A2 {
            get { return _A2; }
            set {
                _A2 = value;
                RaisePropertyChanged("A2");
            }
        }

        private Visibility _A3 = Visibility.Collapsed;
        public Visibility A3 {
            get { return _A3; }
            set {
                _A3 = value;
                RaisePropertyChanged("A3");
            }
        }

        private Visibility _A4 = Visibility.Collapsed;
        public Visibility A4 {
            get { return _A4; }
            set {
                _A4 = value;
                RaisePropertyChanged("A4");
            }
        }
        /// <summary>
        /// Reads A0 on each access, and the setters raise no notification for IsVisible itself.
        /// </summary>
        public bool IsVisible {
            get {
                bool retVal = A0 == Visibility.Visible;
                return retVal;
            }
        }

        public StatusItem_VM() {
            A0 = Visibility.Visible;
            A1 = Visibility.Collapsed;
            A2 = Visibility.Collapsed;
            A3 = Visibility.Collapsed;
            A4 = Visibility.Collapsed;
        }

        /// <summary>
        /// For example, a new item (A0 only) goes to A0 and A1 on Planned, then A0 and A4 on
        /// InProgress, then A0 and A2 on Success. Calling Success straight after Planned changes
        /// nothing, because A4 is not yet visible.
        /// </summary>
        public void UpdateStatus(OptionStatus newStatus) {
            switch (newStatus) {
            // Invalid collapses only A0, which then blocks InProgress, Success and Fail until
            // Planned shows it again. A1 to A4 keep their values.
            case OptionStatus.Invalid:
                A0 = Visibility.Collapsed;
                break;
            // Planned sets A0 and A1 unconditionally and leaves A2 to A4 as they were.
            case OptionStatus.Planned:
                A0 = Visibility.Visible;
                A1 = Visibility.Visible;
                break;
            case OptionStatus.InProgress:
                if (A0 != Visibility.Collapsed) {
                    if (A1 == Visibility.Visible) {
                        A1 = Visibility.Collapsed;
                        A4 = Visibility.Visible;
                    }
                }
                break;
            case OptionStatus.Success:
            case OptionStatus.Fail:
                if (A0 != Visibility.Collapsed) {
                    if (A4 == Visibility.Visible) {
                        A4 = Visibility.Collapsed;
                        switch (newStatus) {
                        case OptionStatus.Success:
                            A2 = Visibility.Visible;
                            break;
                        case OptionStatus.Fail:
                            A3 = Visibility.Visible;
                            break;
                        }
                    }
                }
                break;
            }
        }
    }
}
