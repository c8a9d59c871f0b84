/*
 * Lets the user pick one of the main processor's RF power profiles and write a .WDF file into the
 * device's channel memory. The constructor builds reactive pipelines that compare SelectedProfile
 * with parameter 208's numeric value: they set the foreground brush, decide whether
 * SelectPowerProfileCommand can run, and show a notice when the device reports the chosen index.
 * Selecting a profile asks the view for confirmation, then writes the index, saves all parameters
 * and rereads the config. Writing a WDF hands one job to ActivityMgr, whose events are marshalled
 * to the UI thread to update progress, the error text and the presets. The view must register
 * handlers for both interactions before the commands that use them run.
 */
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Brarolio.Core.DataList;
using SeldeVo;
using SeldeVo.MTP61;
using Wpf_SelvaVio.Devices.MTP60.Service.ViewModel;
using Unit = System.Reactive.Unit;



namespace Wpf_SelvaVio.Devices.MTP61.Service.ViewModel
{
    public class SelectProfileWindowViewModel : ViewModelBase
    {
        #region VARIABLES
        /// <summary>
        /// Every device call goes through this processor; if MainProcessor is not a Proc, the `as`
        /// cast yields null and the constructor throws on the next line.
        /// </summary>
        private Proc                        _proc;
                                            
        private ProfileItem                 _selectedProfile;
        private SolidColorBrush             _profileForeground;

        /// <summary>
        /// Parameter 208. Its NumericValue is compared with ProfileItem.Index to tell whether the
        /// selected profile is the one currently active.
        /// </summary>
        private NumericParameter            _selectedProfileParameter;

        private string                      _wdfFile;

        private ActivityMgr                 _activityMgr;

        private readonly ObservableAsPropertyHelper<Visibility>
                                            _progressBarVisibility;

        /// <summary>
        /// Percentage reported by ActivityMgr. Zero means idle and collapses the progress bar, and
        /// both done handlers reset it to zero.
        /// </summary>
        private int                         _chMemWrProgress;
        /// <summary>
        /// Cleared before each write and filled with the message from a failed DeviceDone.
        /// </summary>
        private string                      _wdfWrError;

        public ReactiveCommand<Unit, Unit>
                                            SelectPowerProfileCommand;

        public ReactiveCommand<Unit, Unit>
                                            SelectWdfFileCommand;

        public ReactiveCommand<Unit, Unit>  WriteWdfFileCommand;

        /// <summary>
        /// Project a tekst okna MyMessageBox.
        /// </summary>
        public readonly Interaction<string, bool>
                                            ConfirmSelectNewProfileInteraction;

        /// <summary>
        /// Sciezka do pliku.
        /// </summary>
        public readonly Interaction<Unit, string>
                                            SelectWdfFileInteraction;
        #endregion

        #region PROPERTIES
        public SeldeVo.MTP61.MTP61  Device { get; set; }
        /// <summary>
        /// Filled once by InitializeProfilesList. Each item keeps its position in PwrProfiles as
        /// Index, so indexes can skip: if profile 1 is invalid, the items have Index 0 and 2.
        /// </summary>
        public List<ProfileItem>            Profiles { get; private set; } = new List<ProfileItem>();
        public ProfileItem                  SelectedProfile
        {
            get => _selectedProfile;
            set => this.RaiseAndSetIfChanged(ref _selectedProfile, value);
        }

        public SolidColorBrush              ProfileForeground
        { 
            get => _profileForeground;
            private set => this.RaiseAndSetIfChanged(ref _profileForeground, value);
        }

        public string                       WdfFile
        {
            get => _wdfFile;
            set => this.RaiseAndSetIfChanged(ref _wdfFile, value);
        }

        public Visibility                   ProgressBarVisibility => _progressBarVisibility.Value;

        public int                          ChMemWrProgress
        {
            get => _chMemWrProgress;
            private set => this.RaiseAndSetIfChanged(ref _chMemWrProgress, value);
        }

        public string                       WdfWrError
        {
            get => _wdfWrError;
            private set => this.RaiseAndSetIfChanged(ref _wdfWrError, value);
        }
        #endregion

        public SelectProfileWindowViewModel(SeldeVo.MTP61.MTP61 device)
        {
            Device = device;
            _proc = Device.MainProcessor as Proc;
            _selectedProfileParameter = _proc.Parameters[208] as NumericParameter;

            _activityMgr = new ActivityMgr();
            _activityMgr.Info += OnActivityManagerInfo;
            _activityMgr.DeviceDone += OnActivityManagerDeviceDone;
            _activityMgr.Done += OnActivityManagerDone;

            // Example: selected Index 2 and parameter value 2.0 give ForegroundParamBrush, and any
            // other value gives the "changed" brush. A failing FindResource is swallowed, so the
            // previous brush stays.
            this.WhenAnyValue(x => x.SelectedProfile, x => x._selectedProfileParameter.NumericValue)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                    {
                        if(x.Item1 != null)
                        {
                            try
                            {
                                ProfileForeground = (x.Item1.Index == (int)x.Item2) ? 
                                    (SolidColorBrush)Application.Current.FindResource("ForegroundParamBrush") :
                                    (SolidColorBrush)Application.Current.FindResource("ForegroundParamValueChanged");
                            }
                            catch { }
                        }
                    }
                ).DisposeWith(_disposables);

            // Skip(1) drops the value WhenAnyValue emits on subscription, so the message appears
            // only when the parameter later changes to the selected profile's index.
            this.WhenAnyValue(x => x._selectedProfileParameter.NumericValue)
                .Skip(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => 
                {
                    if (SelectedProfile != null && x == SelectedProfile.Index)
                    {
                        MyMessageBox.Show("RF profile '" + SelectedProfile.Name + "' enabled." + Environment.NewLine + 
                            "Please remember to load new frequencies plan.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }).DisposeWith(_disposables);

            // The bar is visible only while progress is above zero.
            _progressBarVisibility = this.WhenAnyValue(x => x.ChMemWrProgress)
                .Select(x => { return x > 0 ? Visibility.Visible : Visibility.Collapsed; })
                .ToProperty(this, x => x.ProgressBarVisibility);

            // Runs after the subscriptions above, so setting the initial SelectedProfile already
            // feeds them.
            InitializeProfilesList();

            // set for SelectPowerProfile button
            IObservable<bool> _selectPowerProfileObservable = 
                this.WhenAnyValue(x => x.SelectedProfile, x => x._selectedProfileParameter.NumericValue)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => x.Item1 != null && ((int)x.Item1.Index != (int)x.Item2));

            SelectPowerProfileCommand = 
                ReactiveCommand.CreateFromTask(async () =>
                {

                    if (SelectedProfile != null)
                    {
                        // The interaction is created at the end of the constructor, which works
                        // because this lambda reads the field only when it runs. ReactiveUI throws
                        // if no handler is registered.
                        bool response = await ConfirmSelectNewProfileInteraction.Handle("RF profile '" + SelectedProfile.Name + "' will be enabled.\nContinue?");
                        if (response == true)
                        {
                            _proc.SendCmd_DataListWriteData(_proc.Parameters[208], (int)SelectedProfile.Index);

                            // The 10 ms delays separate the write, save and config-read commands
                            // sent to the processor.
                            await Task.Delay(10);
                            _proc.SaveAllParameters();

                            await Task.Delay(10);
                            _proc.SendCmd_ReadConfig();
                        }
                    }
                }, _selectPowerProfileObservable 
            ).DisposeWith(_disposables);

            // select .WDF file
            SelectWdfFileCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // Any string the handler returns is stored, including null or empty, and
                // File.Exists then keeps WriteWdfFileCommand disabled.
                WdfFile = await SelectWdfFileInteraction.Handle(Unit.Default);
            }, null);


            // DMA write .WDF
            IObservable<bool> _writeWdfObservable = this
                .WhenAnyValue(x => x.WdfFile, x => x._activityMgr.IsRunning)
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x =>
                {
                    return File.Exists(x.Item1) && !x.Item2;
                });

            WriteWdfFileCommand = ReactiveCommand.Create(() =>
            {
                // Guards the 200 ms window in which the throttled can-execute still reports an
                // earlier state.
                if (_activityMgr.IsRunning)
                    return;

                WdfWrError = "";

                // One job for this device. The processor acts as the channel-memory manager with
                // no preloaded ChMem, and the device stays connected afterwards.
                _activityMgr.Start(new List<ActivityMgr.Data>
                {
                    new ActivityMgr.Data
                    {
                        Device = Device,
                        DisconnectOnDone = false,
                        ActivityRequired = ActivityMgr.Activity.ChMemWr,
                        ChMemData = new ActivityMgr.ChMemData
                        {
                            FileName = WdfFile,
                            ChMem = null,
                            ChMemMgr = _proc,
                        }
                    }
                });
            }, _writeWdfObservable);


            ConfirmSelectNewProfileInteraction = new Interaction<string, bool>();
            SelectWdfFileInteraction = new Interaction<Unit, string>();
        }

        private void InitializeProfilesList()
        {
            for (int i = 0; i < _proc.PwrProfiles.Count; i++)
            {
                // Invalid or hidden profiles are left out, but the loop counter still advances,
                // which is what produces gaps in Index.
                if (_proc.PwrProfiles[i].IsValid && _proc.PwrProfiles[i].IsVisible)
                {
                    Profiles.Add(new ProfileItem()
                    {
                        Name = _proc.PwrProfiles[i].Name.Value, 
                        Index = i 
                    });
                }
            }

            // The double is truncated to int. If no listed profile has that index, SelectedProfile
            // stays null and profile selection stays disabled until the user picks one.
            int loadedProfileIndex = (int)_proc.Parameters[208].GetDoubleValue();

            SelectedProfile = Profiles.FirstOrDefault(x => x.Index == loadedProfileIndex);
        }

        private void OnActivityManagerInfo(object sender, ActivityMgr.InfoEventArgs e)
        {
            // Invoke blocks the ActivityMgr thread until the UI thread has set the property, so
            // progress updates arrive in order.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ChMemWrProgress = e.Percentage;
                Console.WriteLine($"Wr = {ChMemWrProgress}");
            }));
        }
        private void OnActivityManagerDone(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Resets progress when the whole run finishes, even if DeviceDone did not already
                // do so.
                ChMemWrProgress = 0;
                
            }));
        }
        private void OnActivityManagerDeviceDone(object sender, ActivityMgr.DoneEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ChMemWrProgress = 0;

                // On success, factory presets are restored before the confirmation is shown. On
                // failure, the accessory message becomes WdfWrError for the view.
                if (e.Success)
                {
                    _proc.Presets.SendCmd_PresetRestoreFactory();
                    MyMessageBox.Show("Frequency plan changed.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    WdfWrError = e.AccesoryMsg;
                }
            }));
        }
    }
}
