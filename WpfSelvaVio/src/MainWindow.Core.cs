using System.Windows;
using ReactiveUI;
using Wpf_SelvaVio.Classes;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// The main window's start and state: it opens at the size and place the settings hold and
    /// stores them again when it closes.
    /// </summary>
    public partial class MainWindow : ReactiveWindow<MainWindowViewModel>
    {
        private readonly Settings _settings;

        public MainWindow(Settings settings)
        {
            InitializeComponent();

            _settings = settings;
            ViewModel = new MainWindowViewModel();

            Width = _settings.MainFormSize.Width;
            Height = _settings.MainFormSize.Height;
            Left = _settings.MainFormLocation.X;
            Top = _settings.MainFormLocation.Y;
            WindowState = _settings.MainFormMaximized ? WindowState.Maximized : WindowState.Normal;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            _settings.MainFormMaximized = WindowState == WindowState.Maximized;
            _settings.MainFormSize = new System.Drawing.Size((int)RestoreBounds.Width, (int)RestoreBounds.Height);
            _settings.MainFormLocation = new System.Drawing.Point((int)RestoreBounds.Left, (int)RestoreBounds.Top);
            _settings.Save();
            base.OnClosed(e);
        }
    }
}
