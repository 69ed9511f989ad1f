// Stand-in for AvalonControlsLibrary's DateTimePicker, which no registry here serves: a plain
// text box that shows the selected date and time and takes the one the user types.
using System;
using System.Windows.Controls;

namespace AC.AvalonControlsLibrary.Controls
{
    public class DateTimePicker : TextBox
    {
        private DateTime _dateTimeSelected;

        public DateTimePicker()
        {
            DateTimeSelected = DateTime.Now;
        }

        public DateTime DateTimeSelected
        {
            get { return _dateTimeSelected; }
            set
            {
                Text = value.ToString();
                _dateTimeSelected = value;
            }
        }

        // Text that does not read as a date and time keeps the last value.
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            DateTime value;
            if (DateTime.TryParse(Text, out value))
                _dateTimeSelected = value;
        }
    }
}
