/*
 * Keeps one serial link to an attached unit, reads it line by line, and shows each accepted line
 * in a WPF list box. SetCommLink must run first: it stores the controls, starts the lost-signal
 * timer, sets up the port with ReceiveCommand attached, and opens it. A line that contains an
 * input keyword opens a 15-second input window. InputTimer ends that window, and DurationTimer
 * counts it down once a second, enabling and then disabling the read and update buttons and menu
 * items. Timer and serial callbacks run off the UI thread, so every control change is queued
 * through Dispatcher.BeginInvoke.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Parity = System.IO.Ports.Parity;
using StopBits = System.IO.Ports.StopBits;
using System.Collections.Generic;

namespace SolvoLio
{
    /// <summary>
    /// Singleton serial port: the private constructor leaves Instance as the only way to get an
    /// object.
    /// </summary>
    public class Communication : SerialPort, IDisposable
    {
        public Timer InputTimer;
        public Timer DurationTimer;
        /// <summary>
        /// Lost-signal timer; every logged line restarts it, so it fires only after a quiet period.
        /// </summary>
        public Timer EventTimer = new Timer();
        /// <summary>
        /// True until the first lost-signal alert; after that the alert interval switches to 30
        /// minutes.
        /// </summary>
        private bool _initialDelayTimer = true;
        private string _delay;
        private ListBox _lb;
        private Button _read;
        private Button _update;
        private Label _status;
        private MenuItem _mread;
        private MenuItem _mupdate;
        private Window _main;
        /// <summary>
        /// Countdown value shown in the status label; it is reset to 15 on each input prompt and
        /// when the input window ends.
        /// </summary>
        private int _remainingSeconds = 15;

        /// <summary>
        /// Last cleaned line; each non-empty received line overwrites it.
        /// </summary>
        public string response = string.Empty;
        public bool IsInputMode = false;

        public List<string>UnitKeyWords = new List<string>(new[] { "up", "env60", "ver", "eeprom", "succes", "code", "options", 
                                                                     "wait", "soft", "reset", "ant", "sats", "wait", "allow",
                                                                     "delay","standy","standby" });

        /// <summary>
        /// Case-insensitive substring match, so a line such as "Enter delay" or "10 secs" starts
        /// input mode.
        /// </summary>
        public List<string> InputKeyWords = new List<string>(new[] { "secs", "delay" });
        /// <summary>
        /// A line containing any of these characters is kept out of the log and does not restart
        /// the lost-signal timer.
        /// </summary>
        public List<string> ErroneousKeyWords = new List<string>(new[] { "<", ">","(", ")" });

        private Communication() { }

        public static Communication instance = null;

        /// <summary>
        /// Creates the object on first access and returns that same object afterward.
        /// </summary>
        public static Communication Instance
        {
            get
            {
                if (instance == null)
                    instance = new Communication();
                return instance;
            }
        }

        public void SetCommLink(string portName, int baud, ListBox listBox, Button read, Button update, Label status, MenuItem mread, MenuItem mupdate, Window main)
        {

            // The delay timer is armed before Open, so the no-data alert still appears if opening
            // fails.
            SetUpDelayTimer();

            _lb         = listBox;
            _update     = update;
            _read       = read;
            _status     = status;
            _mread      = mread;
            _mupdate    = mupdate;
            _main       = main;
            // Also attaches ReceiveCommand to DataReceived.
            SetSerialPort(portName, baud);

            try
            {
                Open();
            }
            catch (UnauthorizedAccessException)
            {
                // Only UnauthorizedAccessException is caught here; any other exception from Open
                // reaches the caller. main must be a MainWindow, or the cast throws.
                var sb = new StringBuilder();
                sb.Append("Communication port is being used by another process.\r\n\r\n");
                sb.Append("Verify what port your unit is attached and\r\ngo to Options and choose that port.\r\n\r\n");
                var w = (MainWindow)main;
                w.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => w.MessageBoxFromCommPort(sb.ToString(), "Comm Port in Use")));
            }
        }

        private void SetUpDelayTimer()
        {
            var d = GetLostSignalDelay();
            // The config value is in seconds and Interval is in milliseconds; the default of 300
            // gives 300000 ms (5 minutes).
            EventTimer.Interval = d * 1000;
            _delay = d.ToString();
            // One-shot: EventTimerElapsed restarts it after each alert.
            EventTimer.AutoReset = false;
            EventTimer.Elapsed += EventTimerElapsed;
            EventTimer.Enabled = true;
            GC.KeepAlive(EventTimer);
        }

        private void SetUpInputTimer()
        {
            InputTimer = new Timer();
            // 15000 ms matches the 15 seconds shown in the status text.
            InputTimer.Interval = 15000;
            InputTimer.AutoReset = false;
            InputTimer.Elapsed += InputTimerElapsed;
            InputTimer.Enabled = true;
            GC.KeepAlive(InputTimer);
        }

        private void SetUpDurationTimer()
        {
            DurationTimer = new Timer();
            DurationTimer.Interval = 1000;
            // Ticks every second until it is stopped in InputTimerElapsed or KillTimers.
            DurationTimer.AutoReset = true;
            DurationTimer.Elapsed += DurationTimerElapsed;
            DurationTimer.Enabled = true;
            GC.KeepAlive(DurationTimer);
        }

        private static double GetLostSignalDelay()
        {
            double delay;
            var delayFromConfig = ConfigurationManager.AppSettings["LostSignalDelay"];
            // NumberStyles.Integer accepts whole numbers only, so "2.5", a missing key (null) or
            // text all fall back to 300.
            if (!double.TryParse(delayFromConfig, NumberStyles.Integer, null, out delay))
                delay = 300;
            return delay;
        }

        private static string ReplaceNonPrintableCharacters(string s, char replaceWith)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];
                var b = (byte)c;
                if (b < 32)
                {
                    sb.Append(replaceWith);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private void ReceiveCommand(object sender, SerialDataReceivedEventArgs s)
        {
            try
            {
                // Blocks until the newline arrives or ReadTimeout (25 s) passes; a
                // TimeoutException lands in the empty catch below, and the line is dropped.
                var raw_rsp = ReadLine();

                //FOR SOME REASON, MANY RESPONSE MESSAGES HAVE UNPRINTABLE CHARACTERS AT THE START AND IN THE MIDDLE OF THE MESSAGE TO
                //SCREW UP KEYWORD FILTERING. THIS FUNCTION WILL REPLACE THESE UNPRINTABLE CHARACTERS WITH A SPACE.
                raw_rsp = ReplaceNonPrintableCharacters(raw_rsp, ' ');

                // A blank line changes nothing: no log entry, no timer reset, and IsInputMode
                // keeps its value.
                if (raw_rsp != string.Empty)
                {
                    //Remove CR and Line Feeds
                    response = raw_rsp.Replace("\r", string.Empty).Replace("\n", string.Empty);

                    // Matches any line containing "ver" or "ower", such as "Version" or "Power
                    // up". The Clear is queued ahead of the Add below on the same dispatcher, so
                    // the matching line becomes the first entry.
                    if (response.ToLower().Contains("ower") || response.ToLower().Contains("ver"))
                        _lb.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _lb.Items.Clear()));

                    //Exclude any response that is not wanted in the log. 
                    var createListBoxMessage = !ErroneousKeyWords.Exists(kw => response.ToLower().Contains(kw));

                    if (createListBoxMessage)
                    {
                        // Stop followed by Start restarts the full interval, so the alert fires
                        // only after that long with no logged line.
                        EventTimer.Stop();
                        // The queued actions keep this line, since the next line received
                        // overwrites the field before they run.
                        var message = response;
                        _lb.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _lb.Items.Add(message)));
                        _lb.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _lb.ScrollIntoView(message)));
                        EventTimer.Start();
                    }

                    // Recomputed on every non-empty line, so a later line without a keyword sets
                    // it back to false.
                    IsInputMode = InputKeyWords.Exists(kw => response.ToLower().Contains(kw));

                    if (IsInputMode)
                    {
                        _status.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _status.Content = "Input Mode: Active for 15 seconds..."));
                        _remainingSeconds = 15;
                        // Each matching line stops the earlier pair of timers and builds a new one,
                        // so a second input prompt within 15 seconds starts the countdown again.
                        if (InputTimer != null)
                            InputTimer.Stop();
                        if (DurationTimer != null)
                            DurationTimer.Stop();
                        // A fresh pair is built each time, because InputTimerElapsed and
                        // KillTimers null the references.
                        SetUpInputTimer();
                        SetUpDurationTimer();
                        InputTimer.Start();
                        DurationTimer.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fires once, 15 s after the last input prompt, ending the window that DurationTimer was
        /// counting down.
        /// </summary>
        private void InputTimerElapsed(object sender, ElapsedEventArgs e)
        {
            InputTimer.Stop();
            DurationTimer.Stop();
            DurationTimer.Enabled = false;
            InputTimer.Enabled = false;
            // The timer objects are nulled here; KillTimers skips a timer that is null.
            DurationTimer = null;

            // Greys out the read and update actions until a new input prompt arrives.
            _read.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _read.IsEnabled = false));
            _update.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _update.IsEnabled = false));
            _mread.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _mread.IsEnabled = false));
            _mupdate.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _mupdate.IsEnabled = false));
            _status.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _status.Foreground = Brushes.Black));
            _status.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _status.Content = "Input Mode: Disabled - Power cycle unit to start input mode"));

            _remainingSeconds = 15;
            InputTimer = null;
        }

        /// <summary>
        /// Trace from a prompt at t=0 with _remainingSeconds=15: at t=1 it shows 15 and enables
        /// nothing; at t=2 (14) and t=3 (13) it enables the controls; at t=11 (5) the text turns
        /// red; from t=13 (3) it disables them again; at t=15 InputTimerElapsed takes over.
        /// </summary>
        private void DurationTimerElapsed(object sender, ElapsedEventArgs e)
        {

            if (_remainingSeconds < 15 && _remainingSeconds >= 13)
            {
                _read.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _read.IsEnabled = true));
                _update.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _update.IsEnabled = true));
                _mread.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _mread.IsEnabled = true));
                _mupdate.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _mupdate.IsEnabled = true));
            }

            if (_remainingSeconds <= 5)
                _status.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _status.Foreground = Brushes.Red));

            if (_remainingSeconds <= 3)
            {
                _read.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _read.IsEnabled = false));
                _update.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _update.IsEnabled = false));
                _mread.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _mread.IsEnabled = false));
                _mupdate.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _mupdate.IsEnabled = false));
            }
            // Reads the field when the queued action runs, which is before the decrement below
            // only if the dispatcher is quick; the text can show one less.
            _status.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _status.Content = "Input Mode: Active for " + _remainingSeconds + " seconds..."));

            _remainingSeconds--;
        }
        
        private void EventTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The sender is EventTimer, the only timer wired to this handler.
            var system_timer = (Timer)sender;
            system_timer.Stop();

            var w = (MainWindow)_main;
            var sb = new StringBuilder();
            // _delay holds the configured seconds string set in SetUpDelayTimer.
            sb.Append("No data transmission has occurred for over " + _delay + " seconds.\r\n\r\n");
            sb.Append("Make sure unit is connected and powered up and click 'Ok'.\r\n\r\n");
            w.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => w.MessageBoxFromCommPort(sb.ToString(), "No data detected")));

            try
            {
                // Tries to reopen a closed port. The finally block restarts the timer even when
                // Open throws.
                if (!IsOpen)
                    Open();
            }
            catch (System.IO.IOException)
            {
            }
            finally
            {
                // The first alert comes after the configured delay; later alerts repeat every
                // 1800000 ms (30 minutes) while no line is logged.
                if (_initialDelayTimer)
                    system_timer.Interval = 1800000;
                _initialDelayTimer = false;
                system_timer.Start();
            }

        }

        /// <summary>
        /// Ends input mode at once and greys out the actions; EventTimer keeps running.
        /// </summary>
        public void KillTimers()
        {
            if (InputTimer != null)
            {
                InputTimer.Stop();
                InputTimer.Enabled = false;
            }
            if (DurationTimer != null)
            {
                DurationTimer.Stop();
                DurationTimer.Enabled = false;
            }
            DurationTimer = null;
            
            _read.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _read.IsEnabled = false));
            _update.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _update.IsEnabled = false));
            _mread.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _mread.IsEnabled = false));
            _mupdate.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _mupdate.IsEnabled = false));
            _status.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _status.Foreground = Brushes.Black));
            _status.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => _status.Content = "Input Mode: Disabled - Power cycle unit to start input mode"));
        }

        /// <summary>
        /// Reopens the port with ReceiveCommand detached and the lost-signal timer off, so incoming
        /// lines are no longer consumed or logged here.
        /// </summary>
        public void DisableEvents()
        {
            Close();
            DataReceived -= ReceiveCommand;
            EventTimer.Enabled = false;
            Open();
        }

        /// <summary>
        /// Reverses DisableEvents: it reattaches ReceiveCommand and re-arms the lost-signal timer
        /// before reopening.
        /// </summary>
        public void EnableEvents()
        {
            Close();
            DataReceived += ReceiveCommand;
            EventTimer.Enabled = true;
            Open();
        }

        /// <summary>
        /// Sets 8 data bits, no parity, one stop bit and no handshake, with DTR on and RTS off; the
        /// port must be closed when PortName is set.
        /// </summary>
        private void SetSerialPort(string portName, int baudRate)
        {
            PortName = portName;
            BaudRate = baudRate;
            // ASCII decoding turns bytes above 127 into '?'.
            Encoding = System.Text.Encoding.ASCII;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            DtrEnable = true;
            // DataReceived fires on the first byte; ReceiveCommand then waits in ReadLine for the
            // rest of the line.
            ReceivedBytesThreshold = 1;
            ReadBufferSize = 512;
            WriteBufferSize = 512;
            RtsEnable = false;
            WriteTimeout = 1000;
            ReadTimeout = 25000;    ////    Extended from the default (500 ms). The basic receiving method does not take
                                    ////    throughput time or the time between the transmit and receive into consideration,
                                    ////    so this delay is needed to get good data.
            DataReceived += ReceiveCommand;
        }

        /// <summary>
        /// Stops and releases the lost-signal timer, then closes the port; InputTimer and
        /// DurationTimer are stopped only by KillTimers or when they expire.
        /// </summary>
        public void Dispose()
        {
            EventTimer.Stop();
            EventTimer.Enabled = false;
            EventTimer.Close();
            Close();
        }
    }
}
