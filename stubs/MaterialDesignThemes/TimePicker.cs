// Stand-in for MaterialDesignThemes' TimePicker, which no registry here serves: a text box for a
// time of day. The time typed in sets SelectedTime and keeps its date.
using System.Globalization;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public class TimePicker : TextBox
    {
        private DateTime? _selectedTime;
        private bool _updatingText;

        public bool Is24Hours { get; set; }

        public DateTime? SelectedTime
        {
            get => _selectedTime;
            set
            {
                _selectedTime = value;
                _updatingText = true;
                Text = value?.ToString(Is24Hours ? "HH:mm" : "h:mm tt", CultureInfo.CurrentCulture) ?? string.Empty;
                _updatingText = false;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_updatingText) return;

            if (string.IsNullOrWhiteSpace(Text))
            {
                _selectedTime = null;
            }
            else if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out var typed))
            {
                _selectedTime = (_selectedTime?.Date ?? DateTime.Today).Add(typed.TimeOfDay);
            }
        }
    }
}
