/*
 * Main window of a desktop tool that loads competitions from a folder into a Model, lets the user
 * mark some, and sends their results or sets their state through a WDSFResultTransmit, then opens
 * the logger's file in Notepad. The model lives in a static field exposed by the Model property;
 * it is built at startup from the last opened folder and rebuilt whenever another folder is
 * chosen. Each send or close click creates a fresh transmitter from the saved user, password and
 * the current option controls, and hooks its change events to the status label. The send, close,
 * select-all and show handlers return at once while no model is loaded.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using TPSModel;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace WDSFResultTransmitter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>    
    public partial class MainWindow
    {
        /// <summary>
        /// Static, so Model hands the same instance to any code in the process; stays null until a
        /// folder loads.
        /// </summary>
        private static Model _model;
        /// <summary>
        /// Replaced on every send or close click; the status handler always reads Status from the
        /// current one.
        /// </summary>
        WDSFResultTransmit rt;

        /// <summary>
        /// Used only to open the log file in Notepad; the show mode 5 passed below is SW_SHOW.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern long ShellExecute(
             int hwnd,
             string cmd,
             string file,
             string param1,
             string param2,
             int swmode);

        public static Model Model { get { return _model; } }

        public MainWindow()
        {
            // Registered before anything else so exceptions not caught on any thread are reported
            // in message boxes.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            InitializeComponent();
            
            try
            {
                // A failed load leaves _model null and the grid unbound; the menu and button
                // handlers that use Model then do nothing until a folder is selected.
                _model = new Model(ApplicationSettings.Default.LastOpend,
                                   ApplicationSettings.Default.TempFolder,
                                   ApplicationSettings.Default.TPSInfFilesFolder);

                // Both point at the same collection, so bindings in the list and its items resolve
                // against the competitions.
                competitionList.DataContext = _model.Competitions;
                competitionList.ItemsSource = _model.Competitions;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (!(e.ExceptionObject is Exception))
                MessageBox.Show("Unknown Exception");
            Exception ex = ((Exception)e.ExceptionObject);
            MessageBox.Show(ex.Message);
            // Only one level of inner exception is shown.
            if (ex.InnerException != null)
                MessageBox.Show(ex.InnerException.Message);
        }


        private void btnCloseCompetition_Click(object sender, RoutedEventArgs e)
        {
            if (_model == null)
                return;
            // Deferred query, evaluated when the loop runs, so it uses the TransmitToWDSF flags as
            // they are at that moment.
            var comps = Model.Competitions.Where(c => c.TransmitToWDSF);
            // An undetermined check box (null) counts as unchecked.
            rt = new WDSFResultTransmit(ApplicationSettings.Default.User,
                                        ApplicationSettings.Default.Password,
                                        askAlternatives.IsChecked ?? false,
                                        chkNoFinal.IsChecked ?? false,
                                        delimiter.Text);

            rt.PropertyChanged += rt_PropertyChanged;
            foreach (Competition comp in comps)
            {
                rt.SetStateClosed(comp);
            }
            // Runs after every marked competition is processed; ShellExecute returns without
            // waiting for Notepad.
            ShellExecute(0, "open", "notepad", Logger.Instance.File, "", 5);
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (_model == null)
                return;
            var comps = Model.Competitions.Where(c => c.TransmitToWDSF);
            rt = new WDSFResultTransmit(ApplicationSettings.Default.User,
                                        ApplicationSettings.Default.Password,
                                        askAlternatives.IsChecked ?? false,
                                        chkNoFinal.IsChecked ?? false,
                                        delimiter.Text);

            rt.PropertyChanged += rt_PropertyChanged;
            foreach (Competition comp in comps)
            {
                // Results go first, then each checked state radio button is applied; if none is
                // checked the state is left as it is.
                rt.SendResult(comp, ClearData.IsChecked ?? false);
                if (rdProcessing.IsChecked == true)
                    rt.SetStateProcessing(comp);
                if (rdClosed.IsChecked == true)
                    rt.SetStateClosed(comp);
                if (rdInProgress.IsChecked == true)
                    rt.SetStateInProgress(comp);
            }
            ShellExecute(0, "open", "notepad", Logger.Instance.File, "", 5);
        }

        void rt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Invoke runs the label update on the UI thread whatever thread raised the event.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => StatusLabel.Content = rt.Status));
            // Waiting on an empty ContextIdle operation lets pending render work run, so the label
            // repaints while the transmission loop holds the UI thread.
            Dispatcher.Invoke(new Action(delegate { }), DispatcherPriority.ContextIdle, null);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SelectComp_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the configured competition folder.
            var fb = new FolderBrowserDialog()
                         {
                             Description = @"Select folder of competition",
                             SelectedPath = ApplicationSettings.Default.TPSCompetitionFolder
                         };
            DialogResult ret = fb.ShowDialog();
            if (ret == System.Windows.Forms.DialogResult.OK)
            {
                // Replacing the model drops any selections made in the previous folder. A folder
                // that can't be loaded is reported and the previous model stays.
                try
                {
                    _model = new Model(fb.SelectedPath,
                                       ApplicationSettings.Default.TempFolder,
                                       ApplicationSettings.Default.TPSInfFilesFolder);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                competitionList.DataContext = _model.Competitions;
                competitionList.ItemsSource = _model.Competitions;
                // Saved only after a successful load, so the next start opens this folder.
                ApplicationSettings.Default.LastOpend = fb.SelectedPath;
                ApplicationSettings.Default.Save();
            }
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (_model == null)
                return;
            foreach (Competition comp in _model.Competitions)
                comp.TransmitToWDSF = true;
        }

        private void ShowCompetitions_OnClick(object sender, RoutedEventArgs e)
        {
            if (_model == null)
                return;
            // A new, non-modal window on each click.
            var eventDataWindow = new ShowEventData();
            eventDataWindow.Show();
        }
    }
}
