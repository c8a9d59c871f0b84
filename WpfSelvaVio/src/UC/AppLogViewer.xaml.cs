/*
 * A user control that lists application log events from an AppDataLogger. It filters them by
 * domain and by type, and counts them per type. Assigning DataLogger subscribes OnNewLog, which
 * marshals to the UI thread, appends the event and registers its domain. It then updates the
 * counters and selects the newest visible row. Filtering runs through the default collection
 * view's UserFilter and is re-evaluated whenever the domain combo or a type toggle changes. Errors
 * and warnings that arrive while the control is hidden raise not-viewed counters, which a timer
 * clears two seconds after any visibility change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System;
using Norberio.Common.Services;
using Wpf_SelvaVio;

namespace Wpf_SelvaVio.UC
{
    /// <summary>
    /// Interaction logic for AppLogViewer.xaml
    /// </summary>
    public partial class AppLogViewer : UserControl, INotifyPropertyChanged
    { 
        
        /// <summary>
        /// Routed commands bound in InitializeCommands. Both Clear and Save are enabled only while
        /// the list holds at least one event.
        /// </summary>
        public static RoutedCommand ClearLog = new RoutedCommand();
        public static RoutedCommand SaveLog = new RoutedCommand();
        /// <summary>
        /// Not-viewed counters registered as dependency properties under the names
        /// "NotViewedWarnings" and "NotViewedErrors". The CLR wrappers below go through these
        /// fields.
        /// </summary>
        public static readonly DependencyProperty NotViewedWarningsProptery =
            DependencyProperty.Register("NotViewedWarnings",
                typeof(int),
                typeof(AppLogViewer));

        public static readonly DependencyProperty NotViewedErrorsProptery =
             DependencyProperty.Register("NotViewedErrors",
                typeof(int),
                typeof(AppLogViewer));

        /// <summary>
        /// Text of the first domain entry. Selecting it disables domain filtering so that every
        /// domain is shown.
        /// </summary>
        const string NO_DOMAIN_FILTER = "All";

        AppDataLogger _dataLogger;
        ObservableCollection<AppLogEvent> _items;
        /// <summary>
        /// Mirrors the domain combo's contents so that AddDomain never adds the same domain twice.
        /// </summary>
        List<string> _domains;
        private DispatcherTimer _tmrHideNotifications;
        private int _infoEventsNumber;
        private int _wariningEventsNumber;
        private int _errorEventsNumber;


        public int NotViewedWarnings
        {
            get { return (int)GetValue(NotViewedWarningsProptery); }
            set { SetValue(NotViewedWarningsProptery, value); }
        }

        public int NotViewedErrors
        {
            get { return (int)GetValue(NotViewedErrorsProptery); }
            set { SetValue(NotViewedErrorsProptery, value); }
        }

        public AppDataLogger DataLogger
        {
            set
            {
                // OnNewLog is subscribed only when a different, non-null logger is assigned, so
                // assigning the same instance again adds no second handler.
                if (_dataLogger != value)
                {
                    _dataLogger = value;
                    if (_dataLogger != null)
                        _dataLogger.NewLog += OnNewLog;
                }
            }
        }

        public AppLogViewer()
        {
            InitializeComponent();

            // Binding to this control exposes the event counters and the not-viewed properties to
            // the XAML.
            DataContext = this;
            _items = new ObservableCollection<AppLogEvent>();
            _domains = new List<string>();

            logViewer.ItemsSource = _items;

               // Add "all" domain
            AddDomain(NO_DOMAIN_FILTER);
            // Starting on "All" means the initial filter passes every domain.
            cmbDomain.SelectedIndex = 0;

            // Set user filter
            CollectionViewSource.GetDefaultView(logViewer.ItemsSource).Filter = UserFilter;

            // The timer starts on every visibility change, whether the control becomes shown or
            // hidden.
            IsVisibleChanged += LogViewer_IsVisibleChanged;

            InitializeCommands();

            _tmrHideNotifications = new DispatcherTimer();
            _tmrHideNotifications.Interval = TimeSpan.FromMilliseconds(2000);
            _tmrHideNotifications.Tick += _tmrHideNotifications_Tick;
        }

        private void _tmrHideNotifications_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer stops itself, then clears both not-viewed counters.
            _tmrHideNotifications.Stop();
            NotViewedErrors = 0;
            NotViewedWarnings = 0;
        }

        private void LogViewer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _tmrHideNotifications.Start();
        }


        private void InitializeCommands()
        {
            CommandBindings.Add(
                new CommandBinding(ClearLog, ClearLog_Executed, ClearLog_Enabled));
            CommandBindings.Add(
                new CommandBinding(SaveLog, SaveLog_Executed, SaveLog_Enabled));
        }

        private void CmbDomain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateFilter();
        }

        private void BtnLogTypeFilter_Click(object sender, RoutedEventArgs e)
        {
            UpdateFilter();
        }

        private void UpdateFilter()
        {
            // Refresh re-runs UserFilter over every item in the view.
            ICollectionView view = CollectionViewSource.GetDefaultView(logViewer.ItemsSource);
            view.Refresh();
        }

        /// <summary>
        /// With "All" or no domain selected, only the type toggles decide. Otherwise the event must
        /// also match the selected domain. For example, with domain "X" and Error unchecked, an
        /// Error from "X" is hidden.
        /// </summary>
        private bool UserFilter(object item)
        {
            var e = (AppLogEvent)item;
            if (item == null) return true;

            string domain = null;

            // Get user domain filter
            if (cmbDomain.SelectedItem != null)
            {
                domain = (string)((ComboBoxItem)cmbDomain.SelectedItem).Content;
                // The comparison uses the domain's ToString text, the same text that AddDomain
                // stored in the combo.
                if (domain != NO_DOMAIN_FILTER)
                    return (e.Domain.ToString() == domain && IsTypeAllowed(e.Type));
            }

            return IsTypeAllowed(e.Type);
        }

        /// <summary>
        /// Alarm shares the Error toggle and Debug shares the Warning toggle; any other type is
        /// always shown.
        /// </summary>
        private bool IsTypeAllowed(LogType type)
        {
            // Any type not listed below stays visible whatever the toggles are set to.
            var allowed = true;
            switch (type)
            {
                case LogType.Alarm:
                case LogType.Error:
                    allowed = btnError.IsChecked.GetValueOrDefault();
                    break;
                case LogType.Warning:
                case LogType.Debug:
                    allowed = btnWarning.IsChecked.GetValueOrDefault();
                    break;
                case LogType.Info:
                    allowed = btnInfo.IsChecked.GetValueOrDefault();
                    break;
            }
            return allowed;
        }

        private void OnNewLog(object sender, AppLogEventEventArgs e)
        {
           // Logger events may come from other threads, so the handler re-invokes itself
           // synchronously on the UI dispatcher.
           if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => OnNewLog(sender, e));
                return;
            }

            _items.Add(e.LogEvent);
            AddDomain(e.LogEvent.Domain.ToString());

            // Debug is counted as a warning, while Alarm events are added to the list but raise no
            // counter.
            switch (e.LogEvent.Type)
            {
                case LogType.Info:
                    InfoEventsNumber = _infoEventsNumber + 1;
                    break;
                case LogType.Error:
                    ErrorEventsNumber = _errorEventsNumber + 1;
                    // Not-viewed errors accumulate only while the control is not visible.
                    if (!IsVisible)
                        NotViewedErrors++;
                    break;
                case LogType.Warning:
                case LogType.Debug:
                    WarningEventsNumber = _wariningEventsNumber + 1;
                    if (!IsVisible)
                        NotViewedWarnings++;
                    break;
            }

            // Items reflects the filtered view, so this selects and scrolls to the last visible
            // row, which may not be the event just added.
            logViewer.SelectedIndex = logViewer.Items.Count - 1;
            logViewer.ScrollIntoView(logViewer.SelectedItem);
        }

        private void AddDomain(string domain)
        {
            // A domain is added to both the combo and _domains on first sight only.
            if (_domains.Contains(domain.ToString()) == false)
            {
                cmbDomain.Items.Add(new ComboBoxItem { Content = domain });
                _domains.Add(domain);
            }
        }

        /// <summary>
        /// Counters with private setters that raise PropertyChanged so that bound labels update.
        /// They are changed only by OnNewLog and ClearLog_Executed.
        /// </summary>
        public int InfoEventsNumber
        {
            get { return _infoEventsNumber; }
            private set
            {
                _infoEventsNumber = value;
                OnPropertyChanged("InfoEventsNumber");
            }
        }

        public int WarningEventsNumber
        {
            get { return _wariningEventsNumber; }
            private set
            {
                _wariningEventsNumber = value;
                OnPropertyChanged("WarningEventsNumber");
            }
        }

        public int ErrorEventsNumber
        {
            get { return _errorEventsNumber; }
            private set
            {
                _errorEventsNumber = value;
                OnPropertyChanged("ErrorEventsNumber");
            }
        }

        private void ClearLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Clearing empties the list and the three type counters, but leaves the domain list
            // and the not-viewed counters unchanged.
            _items.Clear();
            ErrorEventsNumber = 0;
            WarningEventsNumber = 0;
            InfoEventsNumber = 0;
        }

        private void ClearLog_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_items.Count > 0);
        }


        private void SaveLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The save writes the logger's own contents to the chosen file, not the filtered list.
            // Any exception is shown in a message box.
            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Filter = "Application log (.log)|*.log";
            dlg.AddExtension = true;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // Save contents to the text file.
                    _dataLogger.Save(dlg.FileName);
                }
                catch (Exception ex)
                {
                    MyMessageBox.Show(this, ex.Message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private void SaveLog_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_items.Count > 0);
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name when there are subscribers and does nothing
        /// when there are none.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
