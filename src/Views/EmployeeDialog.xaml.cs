/*
 * Runs a modal dialog that creates a new employee or edits an existing one, collecting name, PIN,
 * active flag and an optional hourly salary. The save path runs through ValidateInputAsync, which
 * checks the fields in order and queries the database for PIN clashes, before the form values are
 * copied onto Employee. The caller reads Employee after the dialog returns true. Keyboard
 * shortcuts and the salary input filter are wired to the same controls.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;

namespace SimplePunchTimeTracker.Views
{
    public partial class EmployeeDialog : Window
    {
        /// <summary>
        /// Null until an existing employee is passed in or a successful save creates one.
        /// </summary>
        public Employee Employee { get; private set; }
        private readonly DatabaseService _databaseService;
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Matches any character that is not a digit or a dot, so a match means the typed text
        /// should be rejected.
        /// </summary>
        private static readonly Regex _numberRegex = new Regex("[^0-9.]");
        /// <summary>
        /// True when editing, so the PIN uniqueness check can exclude this employee's own record.
        /// </summary>
        private bool _isUpdating;

        public EmployeeDialog(Employee? employee = null)
        {
            InitializeComponent();
            
            _databaseService = new DatabaseService();
            _settingsService = new SettingsService();
            _isUpdating = employee != null;
            
            // Konumu ve para birimi simgesini ayarla
            this.Loaded += (s, e) => {
                // Both run on Loaded rather than in the constructor, because Owner and the
                // dialog's size are only dependable once the window is loading. This handler is
                // subscribed before the focus one, so it runs first.
                PositionDialog();
                UpdateCurrencySymbol();
            };

            if (employee != null)
            {
                Employee = employee;
                LoadEmployee();
            }

            // Klavye kısayollarını yakala
            this.PreviewKeyDown += EmployeeDialog_PreviewKeyDown;
            
            // Dialog açıldığında NameTextBox'a focus yap
            this.Loaded += (s, e) => NameTextBox.Focus();
        }

        private void UpdateCurrencySymbol()
        {
            var settings = _settingsService.LoadSettings();
            CurrencySymbol.Text = settings.DefaultCurrency.GetSymbol();
        }

        /// <summary>
        /// Does nothing when there is no Owner.
        /// </summary>
        private void PositionDialog()
        {
            if (Owner != null)
            {
                // Centres the dialog in the owner area to the right of a 250-wide strip. For
                // example, an owner with Left 100 and Width 1200 and a dialog 400 wide gives 100 +
                // 250 + (1200 - 250 - 400) / 2 = 625.
                double mainWindowLeft = Owner.Left;
                double mainWindowTop = Owner.Top;
                double mainWindowWidth = Owner.Width;
                double mainWindowHeight = Owner.Height;

                // Sayfa ortasına yerleştirme
                double dialogLeft = mainWindowLeft + 250 + (mainWindowWidth - 250 - this.Width) / 2;
                double dialogTop = mainWindowTop + (mainWindowHeight - this.Height) / 2;

                // Ekran sınırlarını kontrol et
                double screenWidth = SystemParameters.PrimaryScreenWidth;
                double screenHeight = SystemParameters.PrimaryScreenHeight;

                // Sol, üst, sağ ve alt sınırlar
                if (dialogLeft < 0) dialogLeft = 0;
                // Clamps the position to the primary screen only, so the whole dialog stays
                // visible there.
                if (dialogLeft + this.Width > screenWidth) dialogLeft = screenWidth - this.Width;
                if (dialogTop < 0) dialogTop = 0;
                if (dialogTop + this.Height > screenHeight) dialogTop = screenHeight - this.Height;

                this.Left = dialogLeft;
                this.Top = dialogTop;
            }
        }

        private void EmployeeDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter closes the dialog with a false result and saves nothing.
            if (e.Key == Key.Enter)
            {
                // Enter tuşu ile dialog kaydetmeden kapanır
                DialogResult = false;
                Close();
                e.Handled = true;
            }
            else if (e.Key == Key.M && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                // M tuşuna basıldığında Save butonunu tetikle
                if (!(e.OriginalSource is TextBox || e.OriginalSource is PasswordBox))
                {
                    // M acts as a save shortcut only when focus is outside a text or password box,
                    // so typing the letter into a field still works.
                    SaveButton_Click(sender, new RoutedEventArgs());
                    e.Handled = true;
                }
            }
        }

        private void LoadEmployee()
        {
            NameTextBox.Text = Employee.Name;
            PinBox.Password = Employee.Pin;
            IsActiveCheckBox.IsChecked = Employee.IsActive;
            
            if (Employee.HourlySalary.HasValue)
            {
                // Shown with two decimals in the current culture.
                SalaryTextBox.Text = Employee.HourlySalary.Value.ToString("N2");
            }
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (await ValidateInputAsync())
            {
                if (Employee == null)
                {
                    // A new Employee is created only after validation passes, so a cancelled add
                    // leaves Employee null.
                    Employee = new Employee();
                }

                Employee.Name = NameTextBox.Text;
                Employee.Pin = PinBox.Password;
                // An indeterminate checkbox counts as active.
                Employee.IsActive = IsActiveCheckBox.IsChecked ?? true;
                
                // Parsed again because validation does not return the value. Blank or unparsable
                // text clears the salary.
                if (!string.IsNullOrWhiteSpace(SalaryTextBox.Text) && 
                    decimal.TryParse(SalaryTextBox.Text, out decimal salary))
                {
                    Employee.HourlySalary = salary;
                }
                else
                {
                    Employee.HourlySalary = null;
                }

                DialogResult = true;
                Close();
            }
        }

        private async Task<bool> ValidateInputAsync()
        {
            if (string.IsNullOrWhiteSpace(NameTextBox.Text))
            {
                MessageBox.Show("Please enter employee name.", "Validation Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                NameTextBox.Focus();
                return false;
            }

            // NumberStyles.None rejects signs and spaces, so only four plain digits pass, leading
            // zeros included, as in "0123".
            if (PinBox.Password.Length != 4 || !int.TryParse(PinBox.Password, NumberStyles.None, CultureInfo.InvariantCulture, out _))
            {
                MessageBox.Show("PIN must be exactly 4 digits.", "Validation Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                PinBox.Focus();
                return false;
            }

            // PIN tekrarı kontrolü
            bool isPinUnique = await _databaseService.IsPinUniqueAsync(PinBox.Password, _isUpdating ? Employee?.Id : null);
            // The database check runs only after the format checks pass. When editing, the
            // employee's own Id is excluded, so keeping the same PIN is allowed.
            if (!isPinUnique)
            {
                MessageBox.Show("This PIN is already in use by another employee. Please choose a different PIN.", 
                    "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                PinBox.Focus();
                return false;
            }

            // Salary is optional, but if it is filled in it must parse and be greater than zero.
            if (!string.IsNullOrWhiteSpace(SalaryTextBox.Text) && 
                (!decimal.TryParse(SalaryTextBox.Text, out decimal salary) || salary <= 0))
            {
                MessageBox.Show("Please enter a valid hourly salary or leave it empty.", "Validation Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                SalaryTextBox.Focus();
                return false;
            }

            return true;
        }
        private void SalaryTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled blocks the typed text, so only digits and dots can be typed into the
            // salary box.
            e.Handled = _numberRegex.IsMatch(e.Text);
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without touching Employee, so an edited employee keeps its earlier values.
            DialogResult = false;
            Close();
        }
    }
} 
