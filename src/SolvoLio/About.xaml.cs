/*
 * Shows the application's version and acts either as a startup splash or as a plain About box. The
 * parameterless constructor hooks Loaded, so the app's initialization delegate starts once the
 * window appears and the window closes itself after that delegate returns. The bool constructor
 * skips that hook, so the window stays open until the user closes it.
 */
using System.Windows;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace SolvoLio
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            System.Version version = Assembly.GetExecutingAssembly().GetName().Version;
            this.lblVersion.Text = string.Format("Version {0}.{1}", version.Major, version.Minor);

            // Open WPF view behind about dialog 
            this.Loaded += new RoutedEventHandler(Splash_Loaded);            
        }

        public About(bool about)  // About Box
        {
            InitializeComponent();
            System.Version version = Assembly.GetExecutingAssembly().GetName().Version;
            lblVersion.Text = string.Format("Version {0}.{1}", version.Major, version.Minor);
        }

        private void OpenBATWeb(object sender, RequestNavigateEventArgs e)
        {
            Process.Start("https://www.vendor.example/294/Technical-Services.htm");
        }

        private void Splash_Loaded(object sender, RoutedEventArgs e)
        {
            // BeginInvoke runs the initializer on a worker thread, and the callback also runs
            // there. Close is queued back through the Dispatcher because only the UI thread may
            // touch the window.
            App.Current.ApplicationInitialize.BeginInvoke(
                this,
                new System.AsyncCallback(ar =>
                    {
                        App.Current.ApplicationInitialize.EndInvoke(ar);                       
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Invoker) this.Close);
                    }),
                null);
        }

        public void SetProgress(double progress)
        {            
        }
    }
}
