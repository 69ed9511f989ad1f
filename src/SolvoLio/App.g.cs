#pragma warning disable 1591

namespace SolvoLio {
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media.Animation;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Forms;
    using System.Windows.Media.Media3D;
    using System.Windows.Shell;
    using System.Windows.Threading;
    
    
    /// <summary>
    /// App
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class App : System.Windows.Application {
        
        public App () {
            this.ApplicationInitialize = this._applicationInitialize;
        }

        public new static App Current {
            get {
                return System.Windows.Application.Current as App;
            }
        }
        
        void _applicationInitialize (global::System.Windows.Window splashWindow) {
            Thread.Sleep(2500);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Invoker)delegate {
                MainWindow = new MainWindow();
                MainWindow.Show();
            });
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("About.xaml", System.UriKind.Relative);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.STAThreadAttribute()]
        public static void Main() {
            SolvoLio.App app = new SolvoLio.App();
            app.InitializeComponent();
            app.Run();
        }

        internal delegate void ApplicationInitializeDelegate (global::System.Windows.Window splashWindow);
		
        internal App.ApplicationInitializeDelegate ApplicationInitialize;
    }
}

#pragma warning restore 1591
