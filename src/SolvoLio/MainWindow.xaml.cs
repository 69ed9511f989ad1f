/*
 * Edits four device programs plus a set of shared unit settings, and moves them between the
 * screen, .mmx or .xml files and a unit on a serial link. The working data lives in _programs.
 * UpdateProgramView copies one program and the shared fields into the controls, and
 * UpdateProgramDataFromView copies them back, so switching programs, saving or sending first pulls
 * the view into _programs. Unit reads and writes run on the one BackgroundWorker bw: its DoWork
 * and RunWorkerCompleted handlers are attached just before a run and detached by the completion
 * handler, and progress reaches the UI through UIDelegate instances built in Window_Loaded. Port,
 * baud and logging choices are kept in a text file in the user's documents folder, loaded at
 * startup and written on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using Programmer;
using SolvoLio.Components;

namespace SolvoLio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Globals

        /// <summary>
        /// Static, so it is shared by every MainWindow. SetHotKeys adds F2 to its input gestures,
        /// and ExecutedCustomCommand and CanExecuteCustomCommand are its handlers here.
        /// </summary>
        public static RoutedCommand CustomRoutedCommand = new RoutedCommand();
        /// <summary>
        /// Used here only in the text of the directory-not-found message in SaveMessages.
        /// </summary>
        private readonly string AppPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Null until CheckPort takes Communication.Instance. The read, update and option paths
        /// call it without a null check, so they rely on CheckPort having run.
        /// </summary>
        private Communication CommPort;

        /// <summary>
        /// _programs is the working set that every view, file and unit operation reads or replaces.
        /// _previousPrograms is the snapshot GetPrograms takes so that ReadRunWorkerCompleted can
        /// roll back a read that fails validation.
        /// </summary>
        private Programs _programs,_previousPrograms;
        /// <summary>
        /// While this is empty, Save goes through Save As. It is set only after SerializePrograms
        /// reports success.
        /// </summary>
        public string CurrentFileName = string.Empty;
        /// <summary>
        /// File name, relative to the documents folder, that SaveMessages appends to. It comes from
        /// the saved settings, from the TEP50.log default, or from the Options dialog.
        /// </summary>
        public string CurrentLogFileName = string.Empty;

        public Program CurrentProgram;

        /// <summary>
        /// Filled by GetSavedSettings, replaced by OptionClick, and handed to SetCommLink by
        /// CheckPort.
        /// </summary>
        public String SavedPort;
        public int SavedBaud;

        /// <summary>
        /// When true, Window_Closing appends the message list to the log file.
        /// </summary>
        public bool LogMessages;

        public bool IsUnitInput = false;
        /// <summary>
        /// Holds the combo labels. comboProgram_SelectionChanged parses the program number from
        /// character 8 onward, so each label must keep its eight-character "Program " prefix.
        /// </summary>
        public List<string> ProgramSelector = new List<string>();

        /// <summary>
        /// One worker is reused for both reading and updating. Only the handlers attached by
        /// SetReadingBackgroundWorker or SetUpdateBackgroundWorker decide what a run does.
        /// </summary>
        public BackgroundWorker bw = new BackgroundWorker();
        /// <summary>
        /// Both are bound in Window_Loaded to SetValue on the progress bar and the status text.
        /// UpdateProgress invokes them through the Dispatcher, which lets the worker thread change
        /// those controls.
        /// </summary>
        private UIDelegate _updatePbDelegate;
        private UIDelegate _updateTxDelegate;

        /// <summary>
        /// Bound in Window_Loaded to SetValue on the Read and Update buttons and menu items, in the
        /// same way as the progress delegates.
        /// </summary>
        private UIDelegate _btnReadDelegate;
        private UIDelegate _btnUpdateDelegate;
        private UIDelegate _menuReadDelegate;
        private UIDelegate _menuUpdateDelegate;

        #endregion

        /// <summary>
        /// The order of these calls matters. LoadTimeZones fills cbZone before anything selects an
        /// index in it. InitializePrograms must come before UpdateProgramView(0), which indexes
        /// _programs.Program. WireHandlers comes last among the view setup, so the radio changes
        /// made by InitializePage and UpdateProgramView do not run the _Checked handlers that reset
        /// the pickers.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            LoadTimeZones();
            InitializePrograms();
            InitializePage();
            UpdateProgramView(0);
            WireHandlers();
            SetHotKeys();
            // Under the index-minus-12 mapping used in UpdateProgramDataFromView, index 12 means a
            // GMT offset of 0.
            cbZone.SelectedIndex = 12;
        }

        /// <summary>
        /// Adds F2 as an input gesture of the static command. Because the command is static, each
        /// call adds the gesture again to the same shared collection.
        /// </summary>
        private static void SetHotKeys()
        {

            KeyGesture readGesture = new KeyGesture(Key.F2);
            CustomRoutedCommand.InputGestures.Add(readGesture);
        }

        /// <summary>
        /// Writes four "Label: value" lines separated by CRLF, for example "Port: COM7" and "Baud
        /// Rate: 9600". GetSavedSettings reads them back by position, so their order must stay as
        /// written. Nothing is written while CommPort is null, and an existing file is replaced
        /// only when the user answers Yes.
        /// </summary>
        private void SaveSettings()
        {
            string fileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MM80SavedCommSettings.txt";
            if( CommPort != null )
            {
                string settings = "Port: " + CommPort.PortName + "\r\n" +
                                  "Baud Rate: " + CommPort.BaudRate + "\r\n" +
                                  "Log Messages: " + (LogMessages ? "Yes" : "No") + "\r\n" +
                                  "Log file name: " + CurrentLogFileName;

                if( File.Exists(fileName) )
                {
                    MessageBoxResult mbResult = MessageBox.Show("Do you want to overwrite the current saved port settings?", "Overwrite settings", MessageBoxButton.YesNo);

                    if( mbResult == MessageBoxResult.Yes )
                        File.WriteAllText(fileName, settings);
                }
                else
                    File.WriteAllText(fileName, settings);
            }
        }

        private void GetSavedSettings()
        {
            string fileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MM80SavedCommSettings.txt";
            if( File.Exists(fileName) )
            {

                string settings = File.ReadAllText(fileName);
                var separators = new[] { "\r\n" };
                var result = settings.Split(separators, StringSplitOptions.None);

                // If a line has no colon, IndexOf returns -1 and Substring(0) keeps the whole line
                // as the value.
                int index = result[0].IndexOf(":");
                SavedPort = result[0].Substring(index + 1).Trim();

                index = result[1].IndexOf(":");
                int baudRate;
                if( Int32.TryParse(result[1].Substring(index + 1).Trim(), out baudRate) )
                    SavedBaud = baudRate;
                else
                    SavedBaud = 9600;

                if( result.Length > 2 )
                {
                    index = result[2].IndexOf(":");
                    LogMessages = result[2].Substring(index + 1).Trim().ToLower() == "yes";
                }
                else LogMessages = true;

                if( result.Length > 3 )
                {
                    index = result[3].IndexOf(":");
                    CurrentLogFileName = result[3].Substring(index + 1).Trim().ToLower();
                }
                else CurrentLogFileName = "TEP50.log";
            }
            else
            {
                SavedPort = "COM7";
                SavedBaud = 9600;
                LogMessages = true;
                CurrentLogFileName = "TEP50.log";
            }
        }


        /// <summary>
        /// Shows the About box modally, so the main window waits until it is closed.
        /// </summary>
        private void ShowAboutForm(object sender, RoutedEventArgs e)
        {
            var about = new About(true);
            about.ShowDialog();
        }

        /// <summary>
        /// Returns true once the link is configured, or when the user chooses Cancel after an
        /// IOException. It returns false when the user chooses OK, which makes the loop in
        /// Window_Loaded try again. Exceptions other than IOException are not caught here. A null
        /// Instance skips SetCommLink but still returns true.
        /// </summary>
        private bool CheckPort()
        {
            bool proceed = false;
            try
            {
                CommPort = Communication.Instance;
                if (CommPort != null)
                CommPort.SetCommLink(SavedPort, SavedBaud, listBoxMessages, btnRead, btnUpdate, lblStatus, menuRead, menuUpdate, this);
                proceed = true;
            }
            catch( IOException )
            {
                MessageBoxResult result = MessageBox.Show("No unit was detected on the designated port.\r\n\r\nMake sure you have the unit connected to the correct port\r\non the computer then click 'OK'. Click 'Cancel' to skip connecting unit\r\nto check your preferred port and baud rate settings.", "No valid port", MessageBoxButton.OKCancel);
                if( result == MessageBoxResult.Cancel ) 
                {
                    proceed = true;
                }
            }
            return proceed;
        }

        /// <summary>
        /// Called once, from Window_Loaded. The four labels match the four entries that
        /// InitializePrograms creates, and selecting index 0 shows Program 1.
        /// </summary>
        private void LoadProgramSelector()
        {
            ProgramSelector.Add("Program 1");
            ProgramSelector.Add("Program 2");
            ProgramSelector.Add("Program 3");
            ProgramSelector.Add("Program 4");
            comboProgram.ItemsSource = ProgramSelector;
            comboProgram.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies the controls into program slot `program` and into the shared fields. A null
        /// IsChecked counts as unchecked through Convert.ToBoolean, so with none of Continuous,
        /// Daily or AlwaysOff checked the type becomes StartStop. Mode, InterruptionType,
        /// NumberOfUnits, UnitNumber and DelayTime are always reset to fixed values, whatever was
        /// loaded.
        /// </summary>
        private void UpdateProgramDataFromView(int program)
        {
            var prog = _programs.Program[program];

            // The combo index becomes the offset. For example, index 7 gives -5 and index 12 gives
            // 0.
            _programs.GmtOffSet = cbZone.SelectedIndex - 12;
            _programs.OutputMode = Convert.ToBoolean(radioLowOff.IsChecked) ? ProgramsEnum.OutputMode.LowOff : ProgramsEnum.OutputMode.LowOn;
            _programs.Synchronize = Convert.ToBoolean(radioSyncOffOn.IsChecked) ? ProgramsEnum.Synchronize.OffOn : ProgramsEnum.Synchronize.OnOff;
            prog.Mode = ProgramEnums.Modes.Interruption;
            prog.ProgramType = Convert.ToBoolean(radioContinuous.IsChecked) ? ProgramEnums.ProgramTypes.Continuous :
                              (Convert.ToBoolean(radioDaily.IsChecked) ? ProgramEnums.ProgramTypes.Daily :
                              (Convert.ToBoolean(radioAlwaysOff.IsChecked) ? ProgramEnums.ProgramTypes.AlwaysOff : ProgramEnums.ProgramTypes.StartStop));
         
            
            if( prog.ProgramType == ProgramEnums.ProgramTypes.Daily )
            {
                // For Daily programs only the time of day matters, so today's date is combined
                // with the picker times.
                DateTime now = DateTime.Now;
                prog.StartDate = new DateTime(now.Year, now.Month, now.Day, timeStart.SelectedHour, timeStart.SelectedMinute, timeStart.SelectedSecond);
                prog.StopDate = new DateTime(now.Year, now.Month, now.Day, timeStop.SelectedHour, timeStop.SelectedMinute, timeStop.SelectedSecond);
            }
            else
            {
                prog.StartDate = dateTimeStart.DateTimeSelected;
                prog.StopDate = dateTimeStop.DateTimeSelected;            
            }
            

            // The up-down value is stored in tenths and the int cast drops the remainder. For
            // example, 9.0 gives 90 and 1.25 gives 12. UpdateProgramView divides by 10 to go the
            // other way.
            prog.OnTime = (int)(onUpDown.Value * 10);
            prog.OffTime = (int)(offUpDown.Value * 10);


            _programs.Program[program].InterruptionType = "Interruption";
            prog.NumberOfUnits = 1;
            prog.UnitNumber = 1;
            prog.DelayTime = 0;
            // Writes the edited instance back into its list slot.
            _programs.Program[program] = prog;
        }

        /// <summary>
        /// Shows program index `program` and the shared settings. Only index 3, the fourth program,
        /// may pick AlwaysOff, which matches InitializePrograms giving only program 4 that type.
        /// Each radio pair is set on both sides explicitly. When the radio handlers are wired,
        /// checking a program-type radio also runs its _Checked handler, which sets up the pickers.
        /// </summary>
        private void UpdateProgramView(int program)
        {
            if( program < 3)
                radioAlwaysOff.IsEnabled = false;
            else radioAlwaysOff.IsEnabled = true;

            Program prog = _programs.Program[program];

            // This is the reverse of UpdateProgramDataFromView. For example, an offset of -5
            // selects index 7.
            cbZone.SelectedIndex = _programs.GmtOffSet + 12;
            radioLowOff.IsChecked = _programs.OutputMode == ProgramsEnum.OutputMode.LowOff;
            radioSyncOffOn.IsChecked = _programs.Synchronize == ProgramsEnum.Synchronize.OffOn;
            radioLowOn.IsChecked = _programs.OutputMode != ProgramsEnum.OutputMode.LowOff;
            radioSyncOnOff.IsChecked = _programs.Synchronize != ProgramsEnum.Synchronize.OffOn;

            
            if( prog.ProgramType == ProgramEnums.ProgramTypes.Daily )
            {
                // load into time pickers
                timeStop.SelectedTime = prog.StartDate.AddYears(1).TimeOfDay;
                timeStart.SelectedTime = prog.StartDate.TimeOfDay;
                // A stored stop time earlier than the start is shown as the start plus one minute
                // with seconds dropped. For example, start 08:30:15 with stop 07:00 shows
                // 08:31:00. TimeSpan carries minute 60 into the hour, so 08:59 gives 09:00.
                if( prog.StopDate.TimeOfDay < timeStart.SelectedTime )
                    timeStop.SelectedTime = new TimeSpan(timeStart.SelectedHour, timeStart.SelectedMinute + 1, 0);
                else timeStop.SelectedTime = prog.StopDate.TimeOfDay;
            }
            else
            {
                dateTimeStart.DateTimeSelected = prog.StartDate;
                dateTimeStop.DateTimeSelected = prog.StopDate;
            }

            // Converts tenths back for display. For example, 90 shows as 9.0.
            onUpDown.Value = prog.OnTime / 10.0m;
            offUpDown.Value = prog.OffTime / 10.0m;

            switch( prog.ProgramType )
            {
                case ProgramEnums.ProgramTypes.Continuous:
                    radioContinuous.IsChecked = true;
                    radioStartStop.IsChecked = false;
                    radioDaily.IsChecked = false;
                    radioAlwaysOff.IsChecked = false;
                    break;
                case ProgramEnums.ProgramTypes.Daily:
                    radioContinuous.IsChecked = false;
                    radioStartStop.IsChecked = false;
                    radioDaily.IsChecked = true;
                    radioAlwaysOff.IsChecked = false;
                    break;
                case ProgramEnums.ProgramTypes.StartStop:
                    radioContinuous.IsChecked = false;
                    radioStartStop.IsChecked = true;
                    radioDaily.IsChecked = false;
                    radioAlwaysOff.IsChecked = false;
                    break;
                case ProgramEnums.ProgramTypes.AlwaysOff:
                    radioContinuous.IsChecked = false;
                    radioStartStop.IsChecked = false;
                    radioDaily.IsChecked = false;
                    radioAlwaysOff.IsChecked = true;
                    break;
            }

        }

        /// <summary>
        /// Fills cbZone from the Zone of each entry in the "MMConfig" section, in configured order.
        /// The position in the list is what becomes the offset (position minus 12), so the
        /// configured order defines the offsets. If the section is missing, the combo stays empty.
        /// </summary>
        private void LoadTimeZones()
        {
            var section = (MMPortConfiguration)ConfigurationManager.GetSection("MMConfig");
            if( section != null )
            {
                int count = section.TimeZones.Count;
                for( int i = 0; i < count; i++ ) 
                    cbZone.Items.Add(section.TimeZones[i].Zone);
            }
            
        }

        /// <summary>
        /// SerializePrograms returning 0 is treated as success, and only then does the file become
        /// CurrentFileName. Any other value leaves the old name and shows an error. A null
        /// _programs makes this a no-op.
        /// </summary>
        private void SaveProgramSettings(string fileName)
        {
            if( _programs != null )
            {
                if( _programs.SerializePrograms(fileName, _programs) == 0 )
                    CurrentFileName = fileName;
                else MessageBox.Show("Error saving file'" + fileName + "'.\r\n\r\nTry again.", "Cannot Save Settings", MessageBoxButton.OK);
            }
        }
        
        /// <summary>
        /// Appends each message's ToString to CurrentLogFileName in the documents folder. Because
        /// the writer opens in append mode, the log grows across sessions. An empty list writes
        /// nothing. Only DirectoryNotFoundException is handled, so other I/O errors reach the
        /// caller, Window_Closing.
        /// </summary>
        private void SaveMessages()
        {
            if( listBoxMessages.Items.Count > 0 )
            {
                try
                {
                    var currentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                    using( var sw = new StreamWriter(Path.Combine(currentDirectory, CurrentLogFileName), true) )
                    {
                        foreach( object item in listBoxMessages.Items )
                            sw.WriteLine(item.ToString());
                    }
                }
                catch( DirectoryNotFoundException)
                {
                    MessageBox.Show("Directory '" + AppPath + "' not found.", "Directory Not Found", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Replaces _programs with a new default set. It holds four programs numbered 1 to 4, each
        /// starting now and stopping 30 years later. Programs 1 to 3 are Continuous and program 4
        /// is AlwaysOff. On and Off times are in tenths, so 90 and 30 show as 9.0 and 3.0. NewClick
        /// relies on this building a new object rather than editing the old one.
        /// </summary>
        private void InitializePrograms()
        {
            _programs = new Programs { UnitType = "ENV50", GmtOffSet = 0, OutputMode = ProgramsEnum.OutputMode.LowOn, 
                                Synchronize = ProgramsEnum.Synchronize.OffOn };
            _programs.Program = new List<Program>();

            for( int i = 1; i <= 4; i++ )
            {
                var program = new Program { ProgramNumber = i, StartDate = DateTime.Now };
                program.StopDate = program.StartDate.AddYears(30);
                switch( i )
                {
                    case 1:
                        program.OnTime = 90;
                        program.OffTime = 30;
                        break;
                    case 2:
                        program.OnTime = 120;
                        program.OffTime = 30;
                        break;
                    case 3:
                        program.OnTime = 40;
                        program.OffTime = 10;
                        break;
                    case 4:
                        program.OnTime = 90;
                        program.OffTime = 30;
                        break;
                }
  
                program.DelayTime = 0;
                program.Mode = ProgramEnums.Modes.Interruption;
                program.ProgramType = i == 4 ? ProgramEnums.ProgramTypes.AlwaysOff : ProgramEnums.ProgramTypes.Continuous;
                program.InterruptionType = "Interruption";
                program.NumberOfUnits = 1;
                program.UnitNumber = 1;

                _programs.Program.Add(program);
            }
        }
        
        /// <summary>
        /// Resets the controls to the start-up state: Read and Update are disabled, the date-time
        /// pickers are shown but disabled, the time pickers are hidden, and Continuous is selected.
        /// It is called while the radio handlers are unwired, so these IsChecked writes do not run
        /// them.
        /// </summary>
        private void InitializePage()
        {
            lblStatus.Content = ("Input Mode: Disabled - Power cycle unit to start input mode");
            lblSource2.Content = "Default";
            pbStatus.Visibility = Visibility.Hidden;
            radioContinuous.IsChecked = true;
            radioDaily.IsChecked = false;
            radioStartStop.IsChecked = false;
            radioAlwaysOff.IsChecked = false;
            btnRead.IsEnabled = false;
            btnUpdate.IsEnabled = false;
            menuRead.IsEnabled = false;
            menuUpdate.IsEnabled = false;
            dateTimeStart.IsEnabled = false;
            dateTimeStop.IsEnabled = false;
            dateTimeStop.Visibility = Visibility.Visible;
            dateTimeStart.Visibility = Visibility.Visible;
            timeStart.Visibility = Visibility.Hidden;
            timeStop.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Must be called exactly once before each update run. UpdateRunWorkerCompleted detaches
        /// both handlers, so a later read does not also send.
        /// </summary>
        private void SetUpdateBackgroundWorker()
        {
            bw.DoWork += SendPrograms;
            bw.RunWorkerCompleted += UpdateRunWorkerCompleted;
        }

        /// <summary>
        /// Must be called exactly once before each read run. ReadRunWorkerCompleted detaches both
        /// handlers again.
        /// </summary>
        private void SetReadingBackgroundWorker()
        {
            bw.DoWork += GetPrograms;
            bw.RunWorkerCompleted += ReadRunWorkerCompleted;
        }

        /// <summary>
        /// Each WireHandlers call must be balanced by an UnWireHandlers call, otherwise the
        /// handlers attach twice and run twice. ReadUnitClick and NewClick unwire so that their
        /// programmatic radio changes skip these handlers.
        /// </summary>
        private void WireHandlers()
        {
            radioLowOff.Checked += radioLowOff_Checked;
            radioLowOn.Checked += radioLowOn_Checked;
            radioSyncOnOff.Checked += radioSyncOnOff_Checked;
            radioSyncOffOn.Checked += radioSyncOffOn_Checked;
            radioContinuous.Checked += radioContinuous_Checked;
            radioAlwaysOff.Checked += radioAlwaysOff_Checked;
            radioDaily.Checked += radioDaily_Checked;
            radioStartStop.Checked += radioStartStop_Checked;
        }

        private void UnWireHandlers()
        {
            radioLowOff.Checked -= radioLowOff_Checked;
            radioLowOn.Checked -= radioLowOn_Checked;
            radioSyncOnOff.Checked -= radioSyncOnOff_Checked;
            radioSyncOffOn.Checked -= radioSyncOffOn_Checked;
            radioContinuous.Checked -= radioContinuous_Checked;
            radioAlwaysOff.Checked -= radioAlwaysOff_Checked;
            radioDaily.Checked -= radioDaily_Checked;
            radioStartStop.Checked -= radioStartStop_Checked;
        }

        /// <summary>
        /// The colour shows where the data came from: CornflowerBlue for defaults, PaleTurquoise
        /// for an .mmx file, and LightSteelBlue after a unit read or update or an .xml import.
        /// </summary>
        private void SetBackgroundColor(SolidColorBrush color)
        {
            this.Background = color;
            menuMain.Background = color;

        }

        /// <summary>
        /// Called from the worker thread during transfers and from click handlers on the UI thread.
        /// Dispatcher.Invoke waits until the text and value are set through the SetValue delegates,
        /// so the delegates must exist, which means Window_Loaded must have run. The 100 ms sleep
        /// paces each step on the calling thread.
        /// </summary>
        private void UpdateProgress(double value, string message)
        {
            txtStatus.Dispatcher.Invoke(_updateTxDelegate, System.Windows.Threading.DispatcherPriority.Background,
                new object[] { TextBlock.TextProperty, message });

            pbStatus.Dispatcher.Invoke(_updatePbDelegate, System.Windows.Threading.DispatcherPriority.Background,
                new object[] { ProgressBar.ValueProperty, value });
            Thread.Sleep(100);
        }

        /// <summary>
        /// Executes read/write command for each program
        /// </summary>
        private byte[] WritePort(byte[] buffer, int progNumber)
        {
            // Sends the buffer, waits 300 ms, then reads one byte more than was sent. For a
            // program number above 0 it returns the first buffer.Length bytes. For 0 it skips the
            // first byte. For example, a 27-byte buffer reads 28 bytes and returns bytes 0–26, or
            // bytes 1–27 for the shared settings.
            CommPort.Write(buffer, 0, buffer.Length);
            Thread.Sleep(300);

            var bfr = new byte[buffer.Length + 1];
            CommPort.Read(bfr, 0, buffer.Length + 1);
            Thread.Sleep(100);

            var progArray = new byte[buffer.Length];

            if( progNumber > 0 )
            {
                for( int i = 0; i < buffer.Length; i++ ) 
                    progArray[i] = bfr[i];
            }
            else
            {
                for( int i = 0; i < buffer.Length; i++ ) 
                    progArray[i] = bfr[i + 1];
            }

            return progArray;

        }


        /// <summary>
        /// Sends read request and receives program buffers from unit
        /// One for each program
        /// </summary>
        private byte[] ReadPort(int prog)
        {
            // A four-byte request with the program index in the second byte. Index 0 asks for the
            // shared settings.
            var cmd = new byte[4];
            cmd[0] = 0x3C;
            cmd[1] = (byte)prog;
            cmd[2] = 0x3F;
            cmd[3] = 0x3E;
            CommPort.Write(cmd, 0, cmd.Length);
            Thread.Sleep(300);

            // The shared-settings reply is read as 9 bytes and the first is dropped, which returns
            // 8. A program reply is 27 bytes. GetPrograms tells the two apart by this length.
            if (prog == 0)
            {
                var temp = new byte[9];
                CommPort.Read(temp, 0, 9);
                var data = new byte[8];
                for (var i = 1; i < 9; i++) data[i - 1] = temp[i];
                return data;
            }
            
            var data2 = new byte[27];
            CommPort.Read(data2, 0, 27);
            return data2;
        }

        /// <summary>
        /// Enumerates through each program updating the progress meter and sending each program
        /// to the WritePort unit.  The last program to update is #4 that has the common settings
        /// for the unit.
        /// </summary>
        private void SendPrograms(object sender, DoWorkEventArgs e)
        {
            // Pass i = 0..3 sends program slot i as program number i + 1, and pass i = 4 sends the
            // shared settings with 0 as WritePort's program number. Progress shows 25, 50, 75 and
            // 100 for passes 1 to 4, while pass 0 runs under the 10 set by UpdateUnitClick. Each
            // reply is parsed back with the matching conversion into newPrograms or progs.
            var newPrograms = new Programs();
            var progs = new List<Program>();
            for( int i = 0; i <= 4; i++ )
            {
                if( i > 0 )
                    UpdateProgress(i * 25, "Updating program " + i + "...");

                var buffer = i == 4 ? Programs.ConvertToBuffer(_programs) : Program.ConvertProgramToBuffer(_programs.Program[i], i + 1);

                var bufferReceived = WritePort(buffer, i == 4 ? 0 : i + 1);
                if( i == 4 )
                    newPrograms = Programs.ConvertToPrograms(bufferReceived);
                else progs.Add(Program.ConvertBuffertoProgram(bufferReceived));
            }
        }

        /// <summary>
        /// Enumerates through each program updating the progress bar and retrieving each program
        /// from the ReadPort unit.  The last program to update is #4.
        /// </summary>
        private void GetPrograms(object sender, DoWorkEventArgs e)
        {
            // Keeps a reference to the current object. Pass 0 assigns a new object to _programs
            // before anything is appended, so this snapshot is not modified by the read.
            _previousPrograms = _programs;

            // Pass 0 returns the 8-byte shared block, which creates a new Programs object. Passes
            // 1 to 4 return 27-byte blocks that are appended to that object's program list, so the
            // shared block must be read first.
            CommPort.DisableEvents();
            // Read programs and global from unit and show what was stored.
            for( int i = 0; i <= 4; i++ )
            {
                if( i > 0 )
                    UpdateProgress(i * 25, "Reading program " + i + "...");

                var buffer = ReadPort(i);
                if (buffer.Length < 27)
                    _programs = Programs.ConvertToPrograms(buffer);
                else _programs.Program.Add(Program.ConvertBuffertoProgram(buffer));
            }
        }

        #region Events

        /// <summary>
        /// Shows an OK box owned by this window, so it stays above the window and blocks it until
        /// dismissed.
        /// </summary>
        public void MessageBoxFromCommPort(string content, string caption)
        {
            MessageBox.Show(this, content, caption, MessageBoxButton.OK);
        }
        
        /// <summary>
        /// If the view passes validation, the edits are saved into the program that was selected
        /// before, and then the new selection is shown. If it fails, the selection is put back to
        /// the previous program, so the invalid view stays editable.
        /// </summary>
        private void comboProgram_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if( VerifyDateTimeChanged() && VerifyTimeChanged() )
            {
                var combo = sender as ComboBox;
                int program = 0;

                try
                {
                    // The label of the item that was deselected gives the slot. For example,
                    // "Program 3".Substring(8) is "3", which gives index 2. If the parse throws
                    // IndexOutOfRangeException, program stays 0.
                    program = Int32.Parse(e.RemovedItems[0].ToString().Substring(8)) - 1;
                }
                catch (IndexOutOfRangeException) { }

                UpdateProgramDataFromView(program);

                // Select the currently selected index or the first one the user selects.
                UpdateProgramView(combo.SelectedIndex);
            }
            else
            {
                var combo = sender as ComboBox;
                // The same parse as above, used to find the program to return to.
                var prog = Int32.Parse(e.RemovedItems[0].ToString().Substring(8)) - 1; 

                // Temporarily remove the event handler so it doesn't toggle again when
                // resetting the selected item index to the one previously selected.

                combo.SelectionChanged -= comboProgram_SelectionChanged;
                // Detaching the handler around this line keeps the index reset from running this
                // handler again.
                combo.SelectedIndex = prog;
                combo.SelectionChanged += comboProgram_SelectionChanged;
            }
        }

        /// <summary>
        /// Creates the UI delegates before any UpdateProgress call. GetSavedSettings must run
        /// before CheckPort, which uses SavedPort and SavedBaud. The loop repeats until CheckPort
        /// returns true, and each false result has already shown the OK/Cancel prompt, so every
        /// retry waits for the user.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            _updatePbDelegate = new UIDelegate(pbStatus.SetValue);
            _updateTxDelegate = new UIDelegate(txtStatus.SetValue);

            _btnReadDelegate = new UIDelegate(btnRead.SetValue);
            _btnUpdateDelegate = new UIDelegate(btnUpdate.SetValue);
            _menuReadDelegate = new UIDelegate(menuRead.SetValue);
            _menuUpdateDelegate = new UIDelegate(menuUpdate.SetValue);

            LoadProgramSelector();
            
            GetSavedSettings();
            while( !CheckPort() ) { }
        }

        /// <summary>
        /// Registered in Window_Loaded for exceptions that are not handled anywhere in the app
        /// domain.
        /// </summary>
        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs ue)
        {
            var exception = (Exception)ue.ExceptionObject;
        }

        /// <summary>
        /// Saves the port settings first, which may ask before overwriting, and then appends the
        /// message log if logging is on. Nothing here cancels the close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            SaveSettings();
            if( LogMessages ) SaveMessages();
        }

        /// <summary>
        /// Each radio pair is kept exclusive in code: checking one clears its partner.
        /// </summary>
        private void radioLowOff_Checked(object sender, RoutedEventArgs e)
        {
            radioLowOn.IsChecked = false;
        }

        private void radioLowOn_Checked(object sender, RoutedEventArgs e)
        {
            radioLowOff.IsChecked = false;
        }

        private void radioSyncOffOn_Checked(object sender, RoutedEventArgs e)
        {
            radioSyncOnOff.IsChecked = false;
        }

        private void radioSyncOnOff_Checked(object sender, RoutedEventArgs e)
        {
            radioSyncOffOn.IsChecked = false;
        }

        /// <summary>
        /// AlwaysOff disables the On/Off times and every picker. The date pickers are reset to now
        /// and now plus one minute, so saving then stores that span. For example, checking it at
        /// 10:00 stores 10:00 and 10:01.
        /// </summary>
        private void radioAlwaysOff_Checked(object sender, RoutedEventArgs e)
        {
            radioDaily.IsChecked = false;
            radioContinuous.IsChecked = false;
            radioStartStop.IsChecked = false;
            onUpDown.IsEnabled = false;
            offUpDown.IsEnabled = false;
            dateTimeStop.IsEnabled = false;
            dateTimeStart.IsEnabled = false;
            dateTimeStop.Visibility = Visibility.Visible;
            dateTimeStop.DateTimeSelected = DateTime.Now.AddMinutes(1);
            dateTimeStart.Visibility = Visibility.Visible;
            dateTimeStart.DateTimeSelected = DateTime.Now;

            timeStart.IsEnabled = false;
            timeStart.Visibility = Visibility.Hidden;
            timeStart.SelectedTime = DateTime.Now.TimeOfDay;
            timeStop.IsEnabled = false;
            timeStop.Visibility = Visibility.Hidden;
            timeStop.SelectedTime = DateTime.Now.TimeOfDay;
        }

        /// <summary>
        /// Continuous enables the On/Off times but leaves the date pickers visible and disabled.
        /// Like AlwaysOff, it resets them to now and now plus one minute.
        /// </summary>
        private void radioContinuous_Checked(object sender, RoutedEventArgs e)
        {
            radioDaily.IsChecked = false;
            radioAlwaysOff.IsChecked = false;
            radioStartStop.IsChecked = false;
            onUpDown.IsEnabled = true;
            offUpDown.IsEnabled = true;
            dateTimeStop.IsEnabled = false;
            dateTimeStart.IsEnabled = false;
            dateTimeStop.Visibility = Visibility.Visible;
            dateTimeStop.DateTimeSelected = DateTime.Now.AddMinutes(1);
            dateTimeStart.Visibility = Visibility.Visible;
            dateTimeStart.DateTimeSelected = DateTime.Now;

            timeStart.IsEnabled = false;
            timeStart.Visibility = Visibility.Hidden;
            timeStart.SelectedTime = DateTime.Now.TimeOfDay;
            timeStop.IsEnabled = false;
            timeStop.Visibility = Visibility.Hidden;
            timeStop.SelectedTime = DateTime.Now.TimeOfDay;
        }

        /// <summary>
        /// Start/stop is the only type that enables the date pickers, and it keeps their current
        /// values so the user can edit them. The hidden time pickers are reset to now.
        /// </summary>
        private void radioStartStop_Checked(object sender, RoutedEventArgs e)
        {
            radioDaily.IsChecked = false;
            radioContinuous.IsChecked = false;
            radioAlwaysOff.IsChecked = false;
            onUpDown.IsEnabled = true;
            offUpDown.IsEnabled = true;
            dateTimeStop.IsEnabled = true;
            dateTimeStop.Visibility = Visibility.Visible;
            dateTimeStart.IsEnabled = true;
            dateTimeStart.Visibility = Visibility.Visible;

            timeStart.IsEnabled = false;
            timeStart.Visibility = Visibility.Hidden;
            timeStart.SelectedTime = DateTime.Now.TimeOfDay;
            timeStop.IsEnabled = false;
            timeStop.Visibility = Visibility.Hidden;
            timeStop.SelectedTime = DateTime.Now.TimeOfDay;
        }

        /// <summary>
        /// Daily swaps the date pickers for the time pickers and enables them. The time pickers
        /// keep their values, while the hidden date pickers are reset.
        /// </summary>
        private void radioDaily_Checked(object sender, RoutedEventArgs e)
        {
            radioAlwaysOff.IsChecked = false;
            radioContinuous.IsChecked = false;
            radioStartStop.IsChecked = false;
            onUpDown.IsEnabled = true;
            offUpDown.IsEnabled = true;
            dateTimeStop.IsEnabled = false;
            dateTimeStop.Visibility = Visibility.Hidden;
            dateTimeStop.DateTimeSelected = DateTime.Now.AddMinutes(1);
            dateTimeStart.IsEnabled = false;
            dateTimeStart.Visibility = Visibility.Hidden;
            dateTimeStart.DateTimeSelected = DateTime.Now;

            timeStart.IsEnabled = true;
            timeStart.Visibility = Visibility.Visible;
            timeStop.IsEnabled = true;
            timeStop.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Checks only when Start/stop is selected. A start later than the stop fails, shows a
        /// message and focuses the start picker. Equal values pass.
        /// </summary>
        private bool VerifyDateTimeChanged()
        {
            bool valid = true;
            if( !Convert.ToBoolean(radioStartStop.IsChecked) )
                return valid;

            if( DateTime.Compare(dateTimeStart.DateTimeSelected, dateTimeStop.DateTimeSelected) > 0 )
            {
                valid = false;
                MessageBox.Show("The start date cannot be later than the stop date.", "Invalid Date", MessageBoxButton.OK);
                dateTimeStart.Focus();
            }

            return valid;
        }

        /// <summary>
        /// Checks only when Daily is selected. A null IsChecked becomes null after !, and
        /// Convert.ToBoolean turns that into false, so the check still runs. A start time greater
        /// than the stop time fails and focuses the start picker.
        /// </summary>
        private bool VerifyTimeChanged()
        {
            bool valid = true;
            if( Convert.ToBoolean(!radioDaily.IsChecked) )
                return valid;

            if( timeStart.SelectedTime > timeStop.SelectedTime )
            {
                valid = false;
                MessageBox.Show("Start time cannot be greater than stop time.", "Invalid time selection", MessageBoxButton.OK);
                timeStart.Focus();
            }

            return valid;
        }

        /// <summary>
        /// Runs on the UI thread after SendPrograms. Detaching both handlers first stops the next
        /// read run from also sending. Events on the link are re-enabled 300 ms after the progress
        /// bar is reset.
        /// </summary>
        private void UpdateRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bw.DoWork -= SendPrograms;
            bw.RunWorkerCompleted -= UpdateRunWorkerCompleted;

            SetBackgroundColor(Brushes.LightSteelBlue);
            UpdateProgress(0, "");
            Thread.Sleep(300);
            CommPort.EnableEvents();
            lblSource2.Content = "Unit";
            pbStatus.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// The radio handlers are wired again before UpdateProgramView, so checking the type radio
        /// of the program just read also sets up its pickers. A read that fails NoReadErrors goes
        /// back to the snapshot from GetPrograms and disables Read and Update. In both cases the
        /// worker handlers are detached and link events are re-enabled.
        /// </summary>
        private void ReadRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WireHandlers();
            if (NoReadErrors())
            {
                UpdateProgramView(0);
                // The handler is detached so that it does not save the view into the read data.
                comboProgram.SelectionChanged -= comboProgram_SelectionChanged;
                comboProgram.SelectedIndex = 0;
                comboProgram.SelectionChanged += comboProgram_SelectionChanged;
                SetBackgroundColor(Brushes.LightSteelBlue);
            }
            else
            {
                _programs = _previousPrograms;
                UpdateProgramView(0);
                comboProgram.SelectionChanged -= comboProgram_SelectionChanged;
                comboProgram.SelectedIndex = 0;
                comboProgram.SelectionChanged += comboProgram_SelectionChanged;
                MessageBox.Show("An error was detected in the data read from the unit.\r\nThe previous program values will be displayed.\r\n\r\nPlease cycle the unit again to retrieve accurate data.", "Error in data read", MessageBoxButton.OK);
                btnRead.IsEnabled = false;
                btnUpdate.IsEnabled = false;
                menuRead.IsEnabled = false;
                menuUpdate.IsEnabled = false;
            }

           
           
            bw.DoWork -= GetPrograms;
            bw.RunWorkerCompleted -= ReadRunWorkerCompleted;

            UpdateProgress(0, "");
            Thread.Sleep(300);
            CommPort.EnableEvents();
            lblSource2.Content = "Unit";
            pbStatus.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Every program's On and Off times must lie between 1 and 9999 tenths, which is 0.1 to
        /// 999.9 in the view. A single out-of-range value fails the whole read. An empty program
        /// list passes.
        /// </summary>
        private bool NoReadErrors()
        {
            bool valid = true;
            foreach (Program prog in _programs.Program)
            {
                if (prog.OffTime < 1 || prog.OffTime > 9999 ||
                    prog.OnTime < 1 || prog.OnTime > 9999)
                    valid = false;
            }
            return valid;
        }

        /// <summary>
        /// The radio handlers are unwired while the defaults and page state are rebuilt, then wired
        /// again before UpdateProgramView so the pickers follow the program type shown.
        /// </summary>
        private void NewClick(object sender, RoutedEventArgs e)
        {
            UnWireHandlers();
            InitializePrograms();
            InitializePage();
            WireHandlers();
            UpdateProgramView(0);
            // The handler is detached so that it does not save the view into the defaults.
            comboProgram.SelectionChanged -= comboProgram_SelectionChanged;
            comboProgram.SelectedIndex = 0;
            comboProgram.SelectionChanged += comboProgram_SelectionChanged;
            lblSource2.Content = "Default";
            SetBackgroundColor(Brushes.CornflowerBlue);
        }
        
        private void CloseClick(object sender, RoutedEventArgs e)
        {
            // Close does the same as New: it loads the defaults.
            NewClick(sender, e);
        }

        private void ClearClick(object sender, RoutedEventArgs e)
        {
            // Clearing the list also removes these messages from what SaveMessages logs on close.
            listBoxMessages.Focus();
            listBoxMessages.Items.Clear();
        }

        private void OpenClick(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.Filter = "SolvoLio/TEP50 Settings (.mmx, .xml)|*.mmx;*xml";

            bool? result = dlg.ShowDialog(); // Show open file dialog box
            if( result == true )
            {
                // With the handler attached, moving to Program 1 first saves the on-screen edits
                // into the current _programs, which a successfully loaded file then replaces.
                comboProgram.SelectedIndex = 0;
                string filename = dlg.FileName;
                if( filename.EndsWith(".mmx") )
                {
                        // A null result means the file could not be loaded, and _programs is left
                        // unchanged.
                        var programs = _programs.DeserializePrograms(filename);
                        if (programs != null)
                        {
                            _programs = programs;
                            UpdateProgramView(0);
                            comboProgram.SelectedIndex = 0;
                            lblSource2.Content = "File";
                            SetBackgroundColor(Brushes.PaleTurquoise);
                        }
                        else
                        {
                            MessageBox.Show("An error has occurred trying to load file '" + filename + "'." +
                                                "\r\n\r\nPlease check file for correct format and try again.", "Invalid File", MessageBoxButton.OK);
                        }
                }
                else if (filename.EndsWith(".xml"))
                {
                    // An .xml file is read with the old format, and the result is saved at once
                    // next to it with the extension swapped. For example, C:\Data\a.xml is saved
                    // as C:\Data\a.mmx.
                    var programs = OldPrograms.DeserializeOldPrograms(filename);
                    if( programs != null )
                    {
                        _programs = programs;
                        var newFile = filename.Substring(0, filename.Length - 4) + ".mmx";
                        string message = "File saved under file'" + newFile + "'.";
                        ShowToolTip(this, message);
                        SaveProgramSettings(newFile);

                        UpdateProgramView(0);
                        comboProgram.SelectedIndex = 0;
                        lblSource2.Content = "File";
                        SetBackgroundColor(Brushes.LightSteelBlue);
                    }
                    else
                    {
                        MessageBox.Show("An error has occurred trying to load file '" + filename + "'. " +
                                            "\r\n\r\nPlease check file for correct format and try again.", "Invalid File", MessageBoxButton.OK);
                    }
                }
                else
                {
                    MessageBox.Show("The file chosen is not a SolvoLio Settings file.", "Invalid File", MessageBoxButton.OK);
                }
            }
            // This blocks the UI thread for one second and then clears the window's ToolTip
            // property, which ShowToolTip had set.
            Thread.Sleep(1000);
            ToolTip = null;
        }

        /// <summary>
        /// Opens a tooltip centred on the window and starts a five-second DispatcherTimer.
        /// IsEnabled = true starts it at once, and the tick handler closes the tooltip and stops
        /// the timer, so it fires only once.
        /// </summary>
        private static void ShowToolTip(Window window, string message)
        {
            var toolTip = new ToolTip();
            toolTip.Content = message;
            toolTip.PlacementTarget = window;
            toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            window.ToolTip = toolTip;
            toolTip.IsOpen = true;

            var timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 5), IsEnabled = true };
            timer.Tick += (timerSender, timerArgs) =>
            {
                if( toolTip != null )
                {
                    toolTip.IsOpen = false;
                }
                toolTip = null;
                timer.Stop();
                timer = null;
            };
        }

        /// <summary>
        /// For a WPF sender the cast to a WinForms Control gives null, and the help file opens
        /// without a parent control. Any failure to open it only shows a message.
        /// </summary>
        private void ShowHelp(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = AppDomain.CurrentDomain.BaseDirectory;
                var startControl = sender as System.Windows.Forms.Control;
                System.Windows.Forms.Help.ShowHelp(startControl, path + "\\SolvoLio_GPS80_Programmer_Help.chm");
            }
            catch( Exception)
            {
                MessageBox.Show("Error opening help file", "Cannot open help file", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// The view is pulled into _programs before validation, so the edits are stored even when
        /// the save is refused. With no current file name, the user is sent to Save As.
        /// </summary>
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            UpdateProgramDataFromView(comboProgram.SelectedIndex);

            if( string.IsNullOrEmpty(CurrentFileName) )
                SaveAsClick(sender, e);
            else if( VerifyDateTimeChanged() && VerifyTimeChanged() )
                SaveProgramSettings(CurrentFileName);
        }

        /// <summary>
        /// Validates before pulling the view. An ArgumentException from the save dialog is
        /// swallowed, so the save is simply skipped.
        /// </summary>
        private void SaveAsClick(object sender, RoutedEventArgs e)
        {
            if( VerifyDateTimeChanged() && VerifyTimeChanged() )
            {
                UpdateProgramDataFromView(comboProgram.SelectedIndex);
                var dlg = new SaveFileDialog();
                dlg.DefaultExt = ".mmx";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var year = DateTime.Now.Year.ToString();
                var month = DateTime.Now.Month.ToString();
                var day = DateTime.Now.Day.ToString();
                // This gives a suggested name such as SolvoLioSettings_2024_3_7.mmx, because month
                // and day are not zero-padded.
                var postfix = year + "_" + month + "_" + day;
                var fileName = "SolvoLioSettings_" + postfix + ".mmx";
                dlg.FileName = fileName;
                dlg.Filter = "SolvoLio Programs (*.mmx) | *.mmx";

                try
                {
                    bool? result = dlg.ShowDialog(); // Show save file dialog box
                    if( result == true ) SaveProgramSettings(dlg.FileName);
                }
                catch(ArgumentException) {}
            }
        }
        
        /// <summary>
        /// Shuts the application down only when the user answers Yes.
        /// </summary>
        private void AppQuit(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to quit the SolvoLio Programmer?", "Exit", MessageBoxButton.YesNo);

            if( result == MessageBoxResult.Yes ) Application.Current.Shutdown();
        }

        /// <summary>
        /// The dialog starts from the current port, baud, logging and background values. On OK the
        /// current port is closed and disposed, the new values are copied in (a null port or baud
        /// keeps the old value), and CheckPort is tried once. Unlike Window_Loaded, nothing loops
        /// on its result here.
        /// </summary>
        private void OptionClick(object sender, RoutedEventArgs e)
        {
            var options = new Options(SavedPort, SavedBaud, LogMessages,(SolidColorBrush)Background, this);
            // OK takes the log file name back from this box, so it starts with the current one.
            options.textLogFile.Text = CurrentLogFileName;
            bool? change = options.ShowDialog();
            if( change == true )
            {
                if( CommPort != null )
                {
                    CommPort.Close();
                    CommPort.Dispose();
                }
                if (options.Port != null) SavedPort = options.Port;
                if (options.Baud != null) SavedBaud = options.Baud.Value;
                LogMessages = options.LogMessages;
                CurrentLogFileName = options.LogFilename;
                Thread.Sleep(200);
                GC.Collect();
                CheckPort();
            }
        }

        private void UpdateUnitClick(object sender, RoutedEventArgs e)
        {
            // Validation runs first, so an invalid view never reaches the unit. The controls are
            // disabled before the worker starts, which keeps a second RunWorkerAsync from being
            // called while bw is busy.
            if( VerifyDateTimeChanged() && VerifyTimeChanged() )
            {
                menuUpdate.IsEnabled = false;
                menuRead.IsEnabled = false;
                btnRead.IsEnabled = false;
                btnUpdate.IsEnabled = false;
                pbStatus.Visibility = Visibility.Visible;

                // Pulls the latest edits of the shown program so SendPrograms sends them.
                UpdateProgramDataFromView(comboProgram.SelectedIndex);
                // Turns off the link's own event handling and clears its response text while the
                // worker reads replies directly. The completion handler turns it back on.
                CommPort.DisableEvents();
                CommPort.response = string.Empty;
                Thread.Sleep(1000);
                // The handlers must be attached before RunWorkerAsync, or the run does nothing.
                SetUpdateBackgroundWorker();
                UpdateProgress(10, "Programming unit...");
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// No validation or view pull happens here, because the read replaces _programs. The radio
        /// handlers are unwired for the whole read and wired again in ReadRunWorkerCompleted.
        /// </summary>
        private void ReadUnitClick(object sender, RoutedEventArgs e)
        {
            
            menuUpdate.IsEnabled = false;
            menuRead.IsEnabled = false;
            btnRead.IsEnabled = false;
            btnUpdate.IsEnabled = false;
            pbStatus.Visibility = Visibility.Visible;

            CommPort.DisableEvents();
            CommPort.response = string.Empty;
            UpdateProgress(10, "Reading unit...");
            Thread.Sleep(500);
            SetReadingBackgroundWorker();
            IsUnitInput = true;
            UnWireHandlers();
            bw.RunWorkerAsync();
        }
        
        #endregion

        public void ExecutedCustomCommand( object sender, ExecutedRoutedEventArgs e )
        {
            // F2 comes here even while Read Unit is disabled, so it reads only when the menu
            // item is enabled and no transfer is running.
            if( menuRead.IsEnabled && !bw.IsBusy )
                ReadUnitClick(sender, e);
        }

        /// <summary>
        /// Allows the command whenever its source is a Control. Whether a read actually happens is
        /// decided in ExecutedCustomCommand.
        /// </summary>
        public void CanExecuteCustomCommand( object sender, CanExecuteRoutedEventArgs e )
        {
            var control = e.Source as Control;
            e.CanExecute = control != null;
        }

        public delegate void ValueDelegate(decimal value);

        /// <summary>
        /// Matches the signature of DependencyObject.SetValue, so SetValue method groups bind to it
        /// and Dispatcher.Invoke can pass the property and value as arguments.
        /// </summary>
        private delegate void UIDelegate(DependencyProperty dp, object value);
    }
}
