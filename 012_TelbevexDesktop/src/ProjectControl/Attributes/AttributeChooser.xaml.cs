using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;

using CustomChromeLibrary;

namespace Telbevex.Desktop.ProjectControl.Attributes
{
    /// <summary>
    /// A tickable list of attributes for a caller to add to something.
    /// Ticking a folder or a set ticks everything inside it.
    /// </summary>
    public partial class AttributeChooser : CustomChromeWindow
    {
        /// <summary>
        /// The attributes left ticked.
        /// </summary>
        public List<DataAtt> Chosen { get; private set; } = new();

        /// <summary>
        /// Null when opened through Pick, in which case the list loads nothing beyond its reference
        /// data.
        /// </summary>
        private readonly IReadOnlyList<Tuple5_ObjObjIntIntInt> _candidates;

        /// <summary>
        /// One for each attribute handed over.
        /// </summary>
        public AttributeChooser(IEnumerable<(DataAtt att, int code)> looseAttributes,
            string prompt) : this(prompt, "Add",
            looseAttributes.Select(a => new Tuple5_ObjObjIntIntInt(a.att, null, a.code, 0, 0)).ToList())
        {
            Title = "Add attributes";
        }

        private AttributeChooser(string prompt, string okText,
            IReadOnlyList<Tuple5_ObjObjIntIntInt> candidates)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            lblPrompt.Text = prompt;
            btnOk.Content = okText;
            _candidates = candidates;
            btnCancel.Click += (_, _) => { DialogResult = false; Close(); };
            btnOk.Click += (_, _) => Accept();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Asks, for a caller that wants the attributes back and does what it
        /// pleases with them. Hence whatever prompt names the things.
        /// </summary>
        public static List<DataAtt> Pick(string prompt =
                "Tick the attributes to add. Ticking a folder or a set ticks everything inside it.")
        {
            // OK rather than Add, since the caller decides what the ticked attributes are for.
            AttributeChooser chooser = new AttributeChooser(prompt, "OK", null);
            // Null means cancelled, which callers can tell apart from an empty list.
            if (ModalDialog.Show(chooser) != true) return null;
            return chooser.Chosen;
        }

        async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The list loads as a picker: the candidates when handed over, else the whole library.
            await attribs.InitAsync(isAttributeList: true, isPicker: true, candidates: _candidates);
            // Subscribed only after loading, so the OK button and count are set once by ShowChosen
            // rather than once per row loaded.
            attribs._vm.PropertyChanged += OnTreeChanged;
            ShowChosen();
            attribs.lvw.Focus();
        }

        private void OnTreeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AttributeList_VM.TickedCount)) ShowChosen();
        }

        private void ShowChosen()
        {
            // OK stays disabled until at least one attribute is ticked.
            btnOk.IsEnabled = attribs._vm.TickedCount > 0;
            lblChosen.Text = attribs._vm.ChosenText;
        }

        private void Accept()
        {
            Chosen = attribs._vm?.Ticked() ?? new List<DataAtt>();
            // Kept open with nothing ticked, so a true dialog result always comes with a non-empty
            // list.
            if (Chosen.Count == 0) return;
            DialogResult = true;
            Close();
        }
    }
}
