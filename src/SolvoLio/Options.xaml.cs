/*
 * A dialog that lets the user pick a serial port and baud rate and turn message logging on or off.
 * The port and baud choices come from the MMConfig configuration section. The constructor fills
 * both combo boxes from config and preselects the caller's current values. OK copies the
 * selections into public fields and sets DialogResult true, while Cancel nulls Port and Baud. The
 * caller reads the fields once the dialog has closed.
 */
using SolvoLio.Components;
using System;
using System.Windows;
using System.Configuration;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using SolvoLio;
using System.Xml;

namespace SolvoLio
{
    /// <summary>
    /// Interaction logic for Options.xaml
    /// </summary>
    public partial class Options : Window
    {
        public string Port;
        public int? Baud;
        /// <summary>
        /// Follows chkLog through the Checked and Unchecked handlers below, which also enable or
        /// disable the log file box.
        /// </summary>
        public bool LogMessages = true;
        public string LogFilename;
        private List<string> Ports = new List<string>();
        private List<int> BaudRates = new List<int>();
        private XmlDocument Config;

        public Options(string port, int baud, bool log, SolidColorBrush color, Window main)
        {
            InitializeComponent();
            this.SetPage(color);
            LoadBoxes(port, baud);
            this.chkLog.IsChecked = log;
            this.Owner = main;
        }

        private void SetPage(SolidColorBrush color) 
        {
            this.Background = color;
        }

        /// <summary>
        /// A combo box with no selection leaves Port or Baud null, so the caller keeps its setting.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Port = this.comboPort.SelectedValue as string;
            // SelectedValue is a boxed int or null, so the nullable cast yields null when nothing
            // is selected.
            this.Baud = (int?)this.comboBaud.SelectedValue;
            // This is filled even when logging is off, so the caller must check LogMessages as
            // well.
            this.LogFilename = this.textLogFile.Text.Trim();
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Port = null;
            this.Baud = null;
            this.DialogResult = false;
            this.Close();
        }

        private void LoadBoxes(string port, int baud)
        {
            LoadConfigList();
            this.comboPort.ItemsSource = this.Ports;
            this.comboBaud.ItemsSource = this.BaudRates;
            // Find returns null when the caller's port isn't configured, which leaves the port box
            // unselected.
            String p = this.Ports.Find(Item => Item == port);
            this.comboPort.SelectedValue = p;
            // List<int>.Find returns 0 rather than null for a missing rate. With a configured 9600
            // and a current 4800, SelectedValue becomes 0, which matches no item, so nothing is
            // selected.
            int b = this.BaudRates.Find(Item => Item == baud);
            this.comboBaud.SelectedValue = b;
        }

        private void chkLog_Unchecked(object sender, RoutedEventArgs e)
        {
            this.LogMessages = false;
            this.textLogFile.IsEnabled = false;
        }

        private void chkLog_Checked(object sender, RoutedEventArgs e)
        {
            this.LogMessages = true;
            this.textLogFile.IsEnabled = true;
        }

        private void LoadConfigList()
        {
            MMPortConfiguration section = ConfigurationManager.GetSection("MMConfig") as MMPortConfiguration;
            // A missing section leaves both lists empty, so the dialog opens with empty boxes.
            if (section != null)
            {
                int PortCt = section.CommPorts.Count;
                for (int i = 0; i < PortCt; i++)
                    this.Ports.Add(section.CommPorts[i].Port);

                int BaudCt = section.BaudRates.Count;
                for (int i = 0; i < BaudCt; i++)
                    this.BaudRates.Add(int.Parse(section.BaudRates[i].Baud));
            }
        }

        private void textLogFile_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any key press clears the light-blue highlight set when the box gains focus.
            this.textLogFile.Background = Brushes.White;
        }

        private void textLogFile_GotFocus(object sender, RoutedEventArgs e)
        {
            this.textLogFile.Background = Brushes.LightBlue;
        }
    }
}
