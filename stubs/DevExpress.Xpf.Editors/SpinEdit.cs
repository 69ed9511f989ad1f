// Stand-in for DevExpress's WPF SpinEdit, which no registry here serves: a plain text box that
// shows its decimal value and takes the one the user types.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Editors
{
    public class SpinEdit : TextBox
    {
        private decimal _value;

        public SpinEdit()
        {
            Value = 0m;
        }

        public decimal Value
        {
            get { return _value; }
            set
            {
                Text = value.ToString();
                _value = value;
            }
        }

        // Text that does not read as a number keeps the last value.
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            decimal value;
            if (decimal.TryParse(Text, out value))
                _value = value;
        }
    }
}
