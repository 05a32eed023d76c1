/*
 * A WPF user control edits a formula as an ordered strip of token pills backed by an observable
 * collection. When the Tokens property changes, its callback moves the collection and per-token
 * subscriptions from the old collection to the new one, so any add, remove or token edit funnels
 * into RefreshState and then TokensChanged. Buttons append variables, numbers and operators, a
 * right-click removes a pill, and two drag sources (pill reordering and palette variables) both
 * send a FormulaTokenVM payload to one drop target on the surface. The editing handlers check
 * IsReadOnly, which also hides the toolbar and empty hint and disables dropping.
 */
using Telbevex.UI.Core.Evms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign.FormulaEditor
{
    public partial class FormulaPillEditor : UserControl
    {
        /// <summary>
        /// Raised after a collection change or a token content change, once RefreshState has run;
        /// replacing the Tokens property itself only refreshes and does not raise it.
        /// </summary>
        public event Action TokensChanged;

        /// <summary>
        /// Its change callback re-subscribes to the new collection, so listeners follow whichever
        /// collection is currently assigned.
        /// </summary>
        public static readonly DependencyProperty TokensProperty =
            DependencyProperty.Register(nameof(Tokens),
                typeof(ObservableCollection<FormulaTokenVM>),
                typeof(FormulaPillEditor),
                new PropertyMetadata(null, OnTokensChangedStatic));

        public static readonly DependencyProperty PaletteVariablesProperty =
            DependencyProperty.Register(nameof(PaletteVariables),
                typeof(IEnumerable),
                typeof(FormulaPillEditor),
                new PropertyMetadata(null));

        /// <summary>
        /// The callback re-runs RefreshState so the toolbar, empty hint and drop permission follow
        /// the flag at once.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly),
                typeof(bool),
                typeof(FormulaPillEditor),
                new PropertyMetadata(false,
                    (d, _) => ((FormulaPillEditor)d).RefreshState()));

        public ObservableCollection<FormulaTokenVM> Tokens
        {
            get => (ObservableCollection<FormulaTokenVM>)GetValue(TokensProperty);
            set => SetValue(TokensProperty, value);
        }

        public IEnumerable PaletteVariables
        {
            get => (IEnumerable)GetValue(PaletteVariablesProperty);
            set => SetValue(PaletteVariablesProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public FormulaPillEditor()
        {
            InitializeComponent();
            // Sets the initial UI once the named elements exist; with Tokens still null the
            // readout is empty and the hint shows unless read-only.
            RefreshState();
        }

        private static void OnTokensChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (FormulaPillEditor)d;
            // Detaching from the old collection and each of its items stops a replaced collection
            // from driving refreshes and from keeping this control referenced through its
            // handlers.
            if (e.OldValue is ObservableCollection<FormulaTokenVM> old)
            {
                old.CollectionChanged -= self.OnTokensCollectionChanged;
                foreach (var t in old) t.Changed -= self.OnTokenContentChanged;
            }
            if (e.NewValue is ObservableCollection<FormulaTokenVM> neo)
            {
                neo.CollectionChanged += self.OnTokensCollectionChanged;
                foreach (var t in neo) t.Changed += self.OnTokenContentChanged;
            }
            self.RefreshState();
        }

        /// <summary>
        /// Keeps the per-item Changed subscriptions in step with items added to and removed from
        /// the current collection.
        /// </summary>
        private void OnTokensCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (FormulaTokenVM t in e.NewItems) t.Changed += OnTokenContentChanged;
            if (e.OldItems != null)
                foreach (FormulaTokenVM t in e.OldItems) t.Changed -= OnTokenContentChanged;
            // A structural change is treated like a content change, so validation, the readout and
            // TokensChanged all update.
            OnTokenContentChanged();
        }

        private void OnTokenContentChanged()
        {
            RefreshState();
            TokensChanged?.Invoke();
        }

        /// <summary>
        /// Validation runs first so pill states match the current sequence, then visibility and the
        /// readout are derived; for example [Price, *, 1.16] gives "= " plus the tokenizer's
        /// display text, and an empty collection gives an empty readout and a visible hint unless
        /// read-only.
        /// </summary>
        private void RefreshState()
        {
            if (Tokens != null) FormulaValidation.MarkInvalidTokens(Tokens);

            bool empty = Tokens == null || Tokens.Count == 0;
            if (EmptyHint != null) EmptyHint.Visibility = (empty && !IsReadOnly) ? Visibility.Visible : Visibility.Collapsed;
            if (Toolbar != null) Toolbar.Visibility = IsReadOnly ? Visibility.Collapsed : Visibility.Visible;
            if (DropSurface != null) DropSurface.AllowDrop = !IsReadOnly;
            if (FormulaReadout != null) FormulaReadout.Text = (Tokens != null && Tokens.Count > 0)
                ? "= " + FormulaTokenizer.ToDisplay(Tokens)
                : string.Empty;
        }

        #region Pill lane (write surface)

        /// <summary>
        /// The variable comes from the clicked element's DataContext; entries with an AttId of zero
        /// or less are ignored and never become pills.
        /// </summary>
        private void OnInsertVariable(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly || Tokens == null) return;
            if (!(sender is FrameworkElement fe) || !(fe.DataContext is IFormulaVariable v)) return;
            if (v.AttId <= 0) return;
            AppendOperand(FormulaTokenVM.Variable(v.AttId, v.Name));
        }

        private void OnInsertOperator(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly || Tokens == null) return;
            if (!(sender is FrameworkElement fe) || !(fe.Tag is string op) || string.IsNullOrEmpty(op)) return;
            // An opening parenthesis after an operand gets an implicit "*": [Price] plus "("
            // becomes [Price, *, (]. Other operators are appended as they are; bad sequences are
            // left for validation to mark.
            if (op == "(" && EndsWithOperand()) Tokens.Add(FormulaTokenVM.Operator("*"));
            Tokens.Add(FormulaTokenVM.Operator(op));
        }

        private void OnInsertNumber(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly || Tokens == null) return;
            // New numbers start as "1" and are remembered so that the text box created for this
            // token takes focus.
            var num = FormulaTokenVM.Number("1");
            _focusToken = num;
            AppendOperand(num);
        }

        /// <summary>
        /// The number token whose text box should be focused when it loads; it is cleared on the
        /// first match, so later loads of that box do not grab focus again.
        /// </summary>
        private FormulaTokenVM _focusToken;

        private void OnNumberBoxLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox tb) || !ReferenceEquals(tb.DataContext, _focusToken)) return;
            _focusToken = null;
            // Deferred to Input priority so focus and select-all happen after loading completes,
            // letting typing replace the default "1".
            tb.Dispatcher.BeginInvoke((Action)(() => { tb.Focus(); tb.SelectAll(); }),
                System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Callers have already checked IsReadOnly; this method only adds the implicit
        /// multiplication and the operand.
        /// </summary>
        private void AppendOperand(FormulaTokenVM operand)
        {
            if (Tokens == null) return;
            // Multiplication is the implicit operator: `Price 1.16` reads as Price × 1.16.
            if (EndsWithOperand()) Tokens.Add(FormulaTokenVM.Operator("*"));
            Tokens.Add(operand);
        }

        /// <summary>
        /// A variable, a number or a closing parenthesis counts as an operand; [(, Price, )] ends
        /// with one, so appending 2 gives [(, Price, ), *, 2].
        /// </summary>
        private bool EndsWithOperand()
        {
            var last = (Tokens != null && Tokens.Count > 0) ? Tokens[Tokens.Count - 1] : null;
            return last != null && (last.IsVariable || last.IsNumber || (last.IsOperator && last.Text == ")"));
        }

        private void OnPillRightClick(object sender, MouseButtonEventArgs e)
        {
            if (IsReadOnly || Tokens == null) return;
            if (!(sender is FrameworkElement fe) || !(fe.DataContext is FormulaTokenVM token)) return;
            // The event is marked handled so the click does not route further once the pill is
            // gone.
            Tokens.Remove(token);
            e.Handled = true;
        }

        #endregion

        #region Reorder within the strip

        /// <summary>
        /// Press position and pressed pill for a reorder; the token is cleared when a drag starts,
        /// so one press starts at most one drag.
        /// </summary>
        private Point _dragStart;
        private FormulaTokenVM _dragToken;

        private void OnPillMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsReadOnly) return;
            _dragStart = e.GetPosition(this);
            _dragToken = (sender as FrameworkElement)?.DataContext as FormulaTokenVM;
        }

        private void OnPillMouseMove(object sender, MouseEventArgs e)
        {
            if (IsReadOnly || _dragToken == null || e.LeftButton != MouseButtonState.Pressed) return;
            if (!PastThreshold(e.GetPosition(this), _dragStart)) return;
            if (e.OriginalSource is TextBox) return;    // don't drag while editing a number

            var token = _dragToken;
            _dragToken = null;
            // WPF's DoDragDrop runs until the drop ends; the move itself happens in
            // OnDropOnSurface, which finds this token already in Tokens.
            DragDrop.DoDragDrop((DependencyObject)sender, token, DragDropEffects.Move);
        }

        /// <summary>
        /// Movement past the system minimum on either axis is enough to start a drag.
        /// </summary>
        private static bool PastThreshold(Point p, Point start) =>
            Math.Abs(p.X - start.X) >= SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs(p.Y - start.Y) >= SystemParameters.MinimumVerticalDragDistance;

        #endregion

        #region Palette → strip (explicit drag payload = plain Variable token)

        private Point _paletteStart;
        private IFormulaVariable _paletteVar;

        private void OnPaletteMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsReadOnly) return;
            _paletteStart = e.GetPosition(this);
            _paletteVar = (sender as FrameworkElement)?.DataContext as IFormulaVariable;
        }

        private void OnPaletteMouseMove(object sender, MouseEventArgs e)
        {
            if (IsReadOnly || _paletteVar == null || e.LeftButton != MouseButtonState.Pressed) return;
            if (!PastThreshold(e.GetPosition(this), _paletteStart)) return;

            var v = _paletteVar;
            _paletteVar = null;
            // The payload is a new Variable token, not the palette item, so the drop handler does
            // not find it in Tokens and inserts it as a new pill.
            DragDrop.DoDragDrop((DependencyObject)sender,
                FormulaTokenVM.Variable(v.AttId, v.Name), DragDropEffects.Copy);
        }

        #endregion

        #region Drop target (lives on the surface so an empty formula is still a target)

        private void OnDragOverSurface(object sender, DragEventArgs e)
        {
            // Only FormulaTokenVM payloads are accepted. The surface and palette drags both send
            // that type, and each is reported with an effect that it allows.
            if (IsReadOnly || !e.Data.GetDataPresent(typeof(FormulaTokenVM)))
            {
                e.Effects = DragDropEffects.None;
                HideIndicator();
                e.Handled = true;
                return;
            }

            // Only the indicator line is used here; the index is recomputed on drop.
            var (_, ind) = ComputeDrop(e);
            ShowIndicator(ind);
            // The effect is Move when the drag allows it, else Copy, as for palette drags.
            e.Effects = (e.AllowedEffects & DragDropEffects.Move) != 0 ? DragDropEffects.Move : DragDropEffects.Copy;
            e.Handled = true;
        }

        private void OnDragLeaveSurface(object sender, DragEventArgs e) => HideIndicator();

        private void OnDropOnSurface(object sender, DragEventArgs e)
        {
            HideIndicator();
            if (IsReadOnly || Tokens == null) return;
            if (!(e.Data.GetData(typeof(FormulaTokenVM)) is FormulaTokenVM token)) return;

            int at = ComputeDrop(e).Index;
            // A non-negative index means a pill from this strip is being moved; -1 means a new
            // token from the palette.
            int from = Tokens.IndexOf(token);

            if (from >= 0)
            {
                Tokens.RemoveAt(from);
                // Dragging A in [A, B, C, D] to just before D gives at = 3; after removal [B, C,
                // D] it becomes 2, and the insert yields [B, C, A, D].
                if (at > from) at -= 1;     // removal shifted everything after it left
                // Clamping keeps the insert inside the shortened list whatever index ComputeDrop
                // reported.
                at = Math.Clamp(at, 0, Tokens.Count);
                Tokens.Insert(at, token);
            }
            else
            {
                at = Math.Clamp(at, 0, Tokens.Count);
                Tokens.Insert(at, token);
            }

            e.Handled = true;
        }

        /// <summary>Resolves the drop position: which pill is under the cursor, and earlier/later half.</summary>
        private (int Index, Rect? Line) ComputeDrop(DragEventArgs e)
        {
            // With no pills the index is 0 and there is no line, so the indicator hides but the
            // drop still inserts at the start.
            if (Tokens == null || Tokens.Count == 0) return (0, null);

            var hit = VisualTreeHelper.HitTest(PillStrip, e.GetPosition(PillStrip))?.VisualHit;
            // Walks up from the hit visual to the first element whose DataContext is a token in
            // this collection; the cursor's side of its midpoint picks before or after. A pill at
            // index 2 spanning X 100–140 with the cursor at 125 gives index 3 and a line starting
            // at X 139.
            for (DependencyObject d = hit; d != null; d = VisualTreeHelper.GetParent(d))
            {
                if (!(d is FrameworkElement fe)) continue;
                if (!(fe.DataContext is FormulaTokenVM pill) || !Tokens.Contains(pill)) continue;

                var bounds = fe.TransformToAncestor(StripHost).TransformBounds(new Rect(fe.RenderSize));
                bool after = e.GetPosition(StripHost).X > bounds.Left + bounds.Width / 2;
                int idx = Tokens.IndexOf(pill) + (after ? 1 : 0);
                double lineX = after ? bounds.Right : bounds.Left;
                return (idx, new Rect(lineX - 1, bounds.Top, 2.5, bounds.Height));
            }

            // Past the last pill — end of the line.
            Rect? tail = null;
            // If the last pill's container is not available, no line is drawn, but the drop still
            // appends at the end.
            if (PillStrip.ItemContainerGenerator.ContainerFromIndex(Tokens.Count - 1) is FrameworkElement lastEl)
            {
                var b = lastEl.TransformToAncestor(StripHost).TransformBounds(new Rect(lastEl.RenderSize));
                tail = new Rect(b.Right, b.Top, 2.5, b.Height);
            }
            return (Tokens.Count, tail);
        }

        private void ShowIndicator(Rect? r)
        {
            if (r == null) { HideIndicator(); return; }
            var rect = r.Value;
            // The bounds were transformed into StripHost coordinates, so these margin offsets
            // assume the indicator is laid out from the same origin as StripHost; only the height
            // is taken from the rectangle.
            DropIndicator.Margin = new Thickness(rect.X, rect.Y, 0, 0);
            DropIndicator.Height = rect.Height;
            DropIndicator.Visibility = Visibility.Visible;
        }

        private void HideIndicator()
        {
            // Called when a drag leaves the surface, when the payload is rejected and on every
            // drop, so the line is cleared in each of those cases.
            if (DropIndicator != null) DropIndicator.Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}
