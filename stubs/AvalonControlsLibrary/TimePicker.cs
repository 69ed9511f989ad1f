// Stand-in for AvalonControlsLibrary's TimePicker, which no registry here serves: a plain text
// box that shows the selected time of day and takes the one the user types.
using System;
using System.Windows.Controls;

namespace AC.AvalonControlsLibrary.Controls
{
    public class TimePicker : TextBox
    {
        private TimeSpan _selectedTime;

        public TimePicker()
        {
            SelectedTime = DateTime.Now.TimeOfDay;
        }

        public TimeSpan SelectedTime
        {
            get { return _selectedTime; }
            set
            {
                Text = value.ToString(@"hh\:mm\:ss");
                _selectedTime = value;
            }
        }

        public int SelectedHour { get { return _selectedTime.Hours; } }

        public int SelectedMinute { get { return _selectedTime.Minutes; } }

        public int SelectedSecond { get { return _selectedTime.Seconds; } }

        // Text that does not read as a time of day keeps the last value.
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            TimeSpan value;
            if (TimeSpan.TryParse(Text, out value) && value >= TimeSpan.Zero && value.Days == 0)
                _selectedTime = value;
        }
    }
}
