/*
 * Backs a window that lets the user enable a power profile on an MTP60 device and write a WDF file
 * to its channel memory. The constructor takes the device's main processor and builds the list of
 * valid, visible profiles. It then wires reactive pipelines that recolour the profile text and
 * enable commands, depending on whether the chosen profile differs from the value held in
 * parameter 208. Enabling a profile writes that parameter, saves all parameters and rereads the
 * config; writing a WDF file hands one activity to an ActivityMgr whose events, run on the UI
 * dispatcher, drive the progress bar and error text. The view must register handlers for both
 * interactions before running the commands that call them.
 */
using BrarolioLib.AppSettings;
using Norberio.Common;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using SeldeVo;
using SeldeVo.MTP60;

namespace Wpf_SelvaVio.Devices.MTP60.Service.ViewModel
{
    public class SelectProfileWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Result of casting device.MainProcessor with as; if the processor is of another type this
        /// is null and the constructor throws at the Parameters lookup.
        /// </summary>
        private Proc _proc;
        public SeldeVo.MTP60.MTP60 Device { get; set; }

        private ProfileItem _selectedProfile;
        public ProfileItem SelectedProfile
        {
            get => _selectedProfile;
            set => this.RaiseAndSetIfChanged(ref _selectedProfile, value);
        }

        private SolidColorBrush _profileForeground;
        public SolidColorBrush ProfileForeground
        {
            get => _profileForeground;
            private set => this.RaiseAndSetIfChanged(ref _profileForeground, value);
        }

        public List<ProfileItem> Profiles { get; private set; } = new List<ProfileItem>();

        /// <summary>
        /// Parameter at index 208; its NumericValue is compared with ProfileItem.Index throughout,
        /// and SelectPowerProfileCommand writes the selected Index into it.
        /// </summary>
        private Brarolio.Core.DataList.NumericParameter _selectedProfileParameter;

        private string _wdfFile;
        public string WdfFile
        {
            get => _wdfFile;
            set => this.RaiseAndSetIfChanged(ref _wdfFile, value);
        }

        /// <summary>
        /// Runs the WDF write; its IsRunning flag gates WriteWdfFileCommand and its events update
        /// ChMemWrProgress and WdfWrError.
        /// </summary>
        private ActivityMgr _activityMgr;

        public SelectProfileWindowViewModel(SeldeVo.MTP60.MTP60 device)
        {
            Device = device;
            _proc = device.MainProcessor as Proc;

            _selectedProfileParameter = _proc.Parameters[208] as Brarolio.Core.DataList.NumericParameter;

            _activityMgr = new ActivityMgr();
            _activityMgr.Info += OnActivityManagerInfo;
            _activityMgr.DeviceDone += OnActivityManagerDeviceDone;
            _activityMgr.Done += OnActivityManagerDone;

            // A selection equal to the parameter gets ForegroundParamBrush, any other gets
            // ForegroundParamValueChanged: Index 2 with NumericValue 2.0 gives the first, with 1.0
            // the second. A null selection leaves the brush as it was, and a missing resource or
            // failed cast is caught and ignored.
            this.WhenAnyValue(x => x.SelectedProfile, x => x._selectedProfileParameter.NumericValue)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    if (x.Item1 != null)
                    {
                        try
                        {
                            ProfileForeground = x.Item1.Index == (int)x.Item2
                                ? (SolidColorBrush)Application.Current.FindResource("ForegroundParamBrush")
                                : (SolidColorBrush)Application.Current.FindResource("ForegroundParamValueChanged");
                        }
                        catch { }
                    }
                }).DisposeWith(_disposables);

            // Skip(1) drops the value WhenAnyValue emits on subscription, so the message appears
            // only on a later change, and only when the new value equals the selected profile's
            // Index.
            this.WhenAnyValue(x => x._selectedProfileParameter.NumericValue)
                .Skip(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    if (SelectedProfile != null && x == SelectedProfile.Index)
                    {
                        MyMessageBox.Show($"RF profile '{SelectedProfile.Name}' enabled.{Environment.NewLine}"
                                      + $"Please remember to load new frequencies plan.", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }).DisposeWith(_disposables);

            // The progress bar is visible only while ChMemWrProgress is above zero; both Done
            // handlers reset it to 0, which hides it.
            _progressBarVisibility = this.WhenAnyValue(x => x.ChMemWrProgress)
                .Select(x => {
                    return x > 0 ? Visibility.Visible : Visibility.Collapsed;
                })
                .ToProperty(this, x => x.ProgressBarVisibility);

            // Sets SelectedProfile, which the subscriptions above already observe, so the brush is
            // computed for the loaded profile.
            InitializeProfilesList();

            // Writing is enabled only for a non-null selection that differs from the device value;
            // Index 3 with NumericValue 3.0 disables the command.
            var canWriteProfile = this.WhenAnyValue(x => x.SelectedProfile, x => x._selectedProfileParameter.NumericValue)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => x.Item1 != null && x.Item1.Index != (int)x.Item2);

            SelectPowerProfileCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                if (SelectedProfile != null)
                {
                    // Nothing is sent unless the view's handler answers true.
                    var confirmation = await ConfirmSelectNewProfileInteraction.Handle($"RF profile '{SelectedProfile.Name}' will be enabled.\nContinue?");

                    if (confirmation)
                    {
                        // Writes the index, saves all parameters, then rereads the config, with 10
                        // ms pauses between the three commands.
                        _proc.SendCmd_DataListWriteData(_proc.Parameters[208], SelectedProfile.Index);
                        await Task.Delay(10);
                        _proc.SaveAllParameters();
                        await Task.Delay(10);
                        _proc.SendCmd_ReadConfig();
                    }
                }
            }, canWriteProfile).DisposeWith(_disposables);

            SelectWdfFileCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // The path returned by the handler is stored as given; the change to WdfFile then
                // re-evaluates isWdfFileValid.
                string selectedFile = await SelectWdfFileInteraction.Handle(Unit.Default);

                WdfFile = selectedFile;
            });

            // Enables the write only when the path names an existing file and no activity is
            // running; Throttle waits for 200 ms without changes before the check, so the command
            // starts disabled until the first value passes through.
            var isWdfFileValid = this.WhenAnyValue(x => x.WdfFile, x => x._activityMgr.IsRunning)
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => System.IO.File.Exists(x.Item1) && !x.Item2);

            WriteWdfFileCommand = ReactiveCommand.Create(() =>
            {
                // Because CanExecute lags by the throttle, this check stops a second start while a
                // write is in progress.
                if (_activityMgr.IsRunning)
                    return;

                // Clears the previous failure text before a new attempt.
                WdfWrError = "";

                // One channel-memory write of WdfFile through _proc, leaving the device connected
                // when it finishes.
                List<ActivityMgr.Data> activities = new List<ActivityMgr.Data>()
                {
                    new ActivityMgr.Data()
                    {
                        Device = Device,
                        DisconnectOnDone = false,
                        ActivityRequired = ActivityMgr.Activity.ChMemWr,
                        ChMemData = new ActivityMgr.ChMemData()
                        {
                            FileName = WdfFile,
                            ChMem = null,
                            ChMemMgr = _proc
                        },
                    }
                };

                _activityMgr.Start(activities);

            }, isWdfFileValid);

            // Assigned after the commands; the commands only call Handle when executed, which is
            // after construction.
            ConfirmSelectNewProfileInteraction = new Interaction<string, bool>();
            SelectWdfFileInteraction = new Interaction<Unit, string>();
        }

        /// <summary>
        /// Index is the position i in PwrProfiles, so skipped profiles leave gaps: with profile 1
        /// hidden the list holds Index 0 and 2. The selection is the entry whose Index equals the
        /// parameter value cast to int, or null if that profile was filtered out.
        /// </summary>
        private void InitializeProfilesList()
        {
            for (int i = 0; i < _proc.PwrProfiles.Count; i++)
            {
                if (_proc.PwrProfiles[i].IsValid && _proc.PwrProfiles[i].IsVisible)
                {
                    Profiles.Add(new ProfileItem()
                    {
                        Name = _proc.PwrProfiles[i].Name.Value,
                        Index = i,
                    });
                }
            }

            int loadedProfileIndex = (int)Brarolio.Core.DataList.ParameterExtension.GetDoubleValue(_proc.Parameters[208]);

            SelectedProfile = Profiles.FirstOrDefault(x => x.Index == loadedProfileIndex);
        }

        private readonly ObservableAsPropertyHelper<Visibility> _progressBarVisibility;
        public Visibility ProgressBarVisibility => _progressBarVisibility.Value;

        /// <summary>
        /// Percentage from ActivityMgr Info events; 0 means no write in progress.
        /// </summary>
        private int _chMemWrProgress;
        public int ChMemWrProgress
        {
            get => _chMemWrProgress;
            private set => this.RaiseAndSetIfChanged(ref _chMemWrProgress, value);
        }

        /// <summary>
        /// Message from a failed write, cleared at each new start.
        /// </summary>
        private string _wdfWrError;
        public string WdfWrError
        {
            get => _wdfWrError;
            private set => this.RaiseAndSetIfChanged(ref _wdfWrError, value);
        }

        /// <summary>
        /// Invoke runs the update synchronously on the UI dispatcher, so the handler returns only
        /// after the property is set and the value logged to the console.
        /// </summary>
        private void OnActivityManagerInfo(object sender, ActivityMgr.InfoEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ChMemWrProgress = e.Percentage;
                System.Console.WriteLine($"Wr = {ChMemWrProgress}");
            });
        }
        private void OnActivityManagerDone(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ChMemWrProgress = 0;
            });
        }
        /// <summary>
        /// Progress is reset in both cases; success restores the factory presets and informs the
        /// user, failure exposes e.AccesoryMsg through WdfWrError.
        /// </summary>
        private void OnActivityManagerDeviceDone(object sender, ActivityMgr.DoneEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ChMemWrProgress = 0;

                if (e.Success)
                {
                    _proc.Presets.SendCmd_PresetRestoreFactory();
                    MyMessageBox.Show("Frequency plan changed.", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    WdfWrError = e.AccesoryMsg;
                }
            });
        }

        /// <summary>
        /// Public fields rather than properties, each assigned once in the constructor.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SelectPowerProfileCommand;
        public ReactiveCommand<Unit, Unit> SelectWdfFileCommand;
        public ReactiveCommand<Unit, Unit> WriteWdfFileCommand;

        public readonly Interaction<string, bool> ConfirmSelectNewProfileInteraction;
        public readonly Interaction<Unit, string> SelectWdfFileInteraction;
    }
}
