/*
 * Previews how pasted text would become steps, leaving every decision to PasteStepsRules. Init
 * stores the sets, existing steps and set names, fills the answer choices and loads the text.
 * After that, each text edit or answer change rebuilds Plan, the grid, the summary and the OK
 * button. Callers read Plan and CommentsOn once OK sets DialogResult to true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Telbevex.Base.Business;
using CustomChromeLibrary;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates
{
  /// <summary>
  /// Paste steps from a wall of text into a section.
  /// This window doesn't decide sets and steps; it shows what PasteStepsRules
  /// would do, before anything is created. No guessing.
  /// </summary>
  public partial class PasteStepsWindow : CustomChromeWindow
  {
    /// <summary>
    /// Context passed to PasteStepsRules.Map on every remap; it stays empty until Init replaces it.
    /// </summary>
    List<PasteStepsRules.StepSet> _sets = new List<PasteStepsRules.StepSet>();
    List<string> _existingSteps = new List<string>();
    List<string> _setNames = new List<string>();

    /// <summary>What will go into the frame.</summary>
    public PasteStepsRules.Plan Plan { get; private set; } = new PasteStepsRules.Plan(new PasteStepsRules.Step[0], new PasteStepsRules.NewSet[0]);

    public PasteStepsWindow()
    {
      InitializeComponent();
      btnCancel.Click += (_, __) => Close();
      btnOk.Click += (_, __) =>
      {
        DialogResult = true;
        Close();
      };
      txtSteps.TextChanged += (_, __) => Remap();
      cboAnswer.SelectionChanged += (_, __) => Remap();

      Loaded += (_, __) => txtSteps.Focus();
    }

    /// <summary>Should non-yes/no steps get the comments allowed box?</summary>
    public bool CommentsOn
    {
      get { return chkComments.IsChecked == true; }
    }

    public void Init(string section, IEnumerable<PasteStepsRules.StepSet> sets, IEnumerable<string> existingSteps, IEnumerable<string> setNames, string text)
    {
      Title = "Paste steps into '" + section + "'";

      this._sets = sets.ToList();
      this._existingSteps = existingSteps.ToList();
      this._setNames = setNames.ToList();

      var answers = PasteStepsRules.AnswerChoices(_sets);
      cboAnswer.ItemsSource = answers;
      // With no answers, index -1 leaves nothing selected, so Remap returns early and Plan keeps
      // its empty starting value.
      cboAnswer.SelectedIndex = answers.Count > 0 ? 0 : -1;

      txtSteps.Text = text ?? "";
      // Places the caret after the loaded text so typing continues at its end.
      txtSteps.CaretIndex = txtSteps.Text.Length;
      Remap();
    }

    void Remap()
    {
      var answer = cboAnswer.SelectedItem as PasteStepsRules.Answer;
      // No plan is built until an answer is selected.
      if (answer == null) return;

      Plan = PasteStepsRules.Map(txtSteps.Text, answer, _sets, _existingSteps, _setNames);

      dgRows.ItemsSource = Plan.Rows;
      txtSummary.Text = PasteStepsRules.Summary(Plan);

      btnOk.Content = PasteStepsRules.OkText(Plan.Good);
      // Screen readers get the same label as the visible button text.
      System.Windows.Automation.AutomationProperties.SetName(btnOk, PasteStepsRules.OkText(Plan.Good));
      btnOk.IsEnabled = Plan.Good > 0;
    }
  }
}
