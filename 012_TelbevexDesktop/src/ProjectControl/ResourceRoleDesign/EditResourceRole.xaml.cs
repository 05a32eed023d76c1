/*
 * Dialog for adding or editing a resource role with a name, an optional numeric rate and a unit of
 * measure. InitAdd or InitEditAsync must be called before it is shown. The mode that call sets
 * decides, on OK, whether a new role is created under a parent node or an existing role is
 * updated. Input is validated before the window is disabled for the save, and a failed save
 * re-enables it so the user can retry.
 */
using System.Globalization;
using System.Windows;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleDesign
{
    public partial class EditResourceRole : CustomChromeLibrary.CustomChromeWindow
    {
        private bool _isAdd;
        private Obj? _project;
        private Obj? _parentNode;
        private ResourceRole? _role;

        public EditResourceRole()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            btnCancel.Click += OnCancel_Click;
            btnOk.Click += OnOk_Click;
        }

        public void InitAdd(Obj project, Obj? parentNode)
        {
            _isAdd = true;
            _project = project;
            // With no parent node the role is created directly under the project.
            _parentNode = parentNode ?? project;
            Title = "Add Resource Role";
            txtName.Focus();
        }

        public async Task InitEditAsync(ResourceRole role)
        {
            _isAdd = false;
            _role = role;
            Title = "Edit Resource Role";
            txtName.Text = role.D;
            // Loads the role's system data records so that Rate and UnitOfMeasure are filled
            // before they are read into the boxes.
            await Tools.AE.GetSystemDataRecsAsync(role);
            // Formatted with the invariant culture to match the parse on OK, so 12.5 shows as
            // "12.5" in any locale.
            txtRate.Text = role.Rate?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            txtUnit.Text = role.UnitOfMeasure;
            txtName.SelectAll();
            txtName.Focus();
        }

        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private async void OnOk_Click(object sender, RoutedEventArgs e)
        {
            string name = (txtName.Text ?? string.Empty).Trim();
            if (name.Length == 0)
            {
                Display.Notify("Name required", "Please enter a name for the resource role.", Display2.Category.Error);
                return;
            }

            double? rate = null;
            string rateText = (txtRate.Text ?? string.Empty).Trim();
            if (rateText.Length > 0)
            {
                // NumberStyles.Any also accepts thousands separators, so "1,250.5" parses to
                // 1250.5.
                if (!double.TryParse(rateText, NumberStyles.Any, CultureInfo.InvariantCulture, out double parsed))
                {
                    Display.Notify("Invalid rate", "Rate must be a number.", Display2.Category.Error);
                    return;
                }
                rate = parsed;
            }

            string unit = (txtUnit.Text ?? string.Empty).Trim();

            IsEnabled = false;
            try
            {
                if (_isAdd)
                {
                    await Tools.AE.CreateResourceRoleAsync(name, rate, unit, _project?.id ?? 0, _parentNode?.id ?? 0);
                    Display.Notify("Created", "Resource role '" + name + "' created.", Display2.Category.Success);
                }
                else
                {
                    // The name is written only when it changed, and the cached role is updated
                    // after the write succeeds.
                    if (_role!.D != name)
                    {
                        await Tools.AE.UpdateObjDAsync(_role.id, _role.D, name);
                        _role.D = name;
                    }

                    // Rate and unit are always written; an empty rate is stored as 0.
                    await Tools.AE.SetSystemAttNumericAsync(_role.id, ResourceRole.RateAttId, rate ?? 0);
                    await Tools.AE.SetSystemAttStringAsync(_role.id, ResourceRole.UnitOfMeasureAttId, unit);
                    Display.Notify("Saved", "Resource role '" + name + "' updated.", Display2.Category.Success);
                }

                // A caller of ShowDialog sees true only after a successful save.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                IsEnabled = true;
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
        }
    }
}
