/*
 * Turns one AlarmData into a row for an alarm list. Build fills the fixed text and colour fields
 * once, using the device alarm manager for the type and instance names. The constructor subscribes
 * to the alarm's live values, so Status, ItemForeground and ItemFontWeight follow changes on the
 * UI thread. These subscriptions are added to _disposables. ResetCommand passes the wrapped alarm
 * to the callback the caller supplied.
 */
using SeldeVo.Alarms;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows.Media;
using System.Windows;

namespace Wpf_SelvaVio.Plugin.Alarms.ViewModels
{
    public class AlarmItemViewModel : ViewModelBase
    {
        public AlarmData AlarmData { get; private set; }

        [Reactive] public string Status { get; private set; }
        public string Source { get; private set; }

        public string SeverityName { get; private set; }

        public string TypeName { get; private set; }
        public string AlarmDescription { get; private set; }
        public string Instance { get; private set; }
        public string FullCode { get; private set; }
        public string RegistrationTime { get; private set; }

        public string Occurrences { get; private set; }

        public Brush AlarmForeground { get; set; }
        public string DeviceTime { get; private set; }
        [Reactive] public Brush ItemForeground { get; private set; }

        [Reactive] public FontWeight ItemFontWeight { get; private set; }

        [Reactive] public bool IsSelected { get; set; }

        public bool CanBeReset { get; private set; }

        internal ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ResetCommand { get; private set; }

        private AlarmItemViewModel(AlarmData alarmData, Action<AlarmData> resetAlarm)
        {
            ItemFontWeight = FontWeights.Normal;

            AlarmData = alarmData;

            // ObserveOn moves each update onto the UI thread before the bound Status property
            // changes.
            AlarmData.WhenAnyValue(x => x.State.IsActive).
                ObserveOn(RxApp.MainThreadScheduler).
                Subscribe(x => Status = x ? "Active" : "Resolved").DisposeWith(_disposables);

            // Only the last IsSeen/IsActive pair in a quiet 500 ms window is applied, so rapid
            // toggles don't flicker. The initial value is also throttled: for about 500 ms after
            // construction the row keeps the Normal weight set above and has no foreground.
            AlarmData.WhenAnyValue(x => x.IsSeen, x => x.IsActive).Throttle(TimeSpan.FromMilliseconds(500)).ObserveOn(RxApp.MainThreadScheduler).
                Subscribe(x => 
                { 
                    // Only an active alarm not yet seen is highlighted; a seen alarm or a resolved
                    // one gets the default look.
                    if(x.Item1 || !x.Item2)
                    {
                        ItemForeground = _defaultForeground;
                        ItemFontWeight = FontWeights.Normal;
                    }
                    else
                    {
                        ItemForeground = Brushes.Cyan;
                        ItemFontWeight = FontWeights.DemiBold;
                    }
                }).DisposeWith(_disposables);

            // If resetAlarm is null, the command runs but does nothing.
            ResetCommand = ReactiveCommand.Create(() => resetAlarm?.Invoke(AlarmData));
        }

        private AlarmItemViewModel()
        {
            ItemFontWeight = FontWeights.Normal;
        }

        public static AlarmItemViewModel Build(IDeviceNewAlarmManager deviceAlarmManager, AlarmData alarmData, Action<AlarmData> resetAlarm)
        {
            // FullCode pads each part to two hex digits, so Type 0x1A, Code 3 and Index 0x10 give
            // "1A0310". AlarmForeground and CanBeReset are read only here, so they keep the
            // IsActive value from build time. Inactive alarms get the same hue at alpha 0x30,
            // about 19% opacity.
            var result = new AlarmItemViewModel(alarmData, resetAlarm)
            {
                Source = alarmData.Source,
                TypeName = deviceAlarmManager.AlarmManager.GetTypeName(alarmData.Type),
                AlarmDescription = alarmData.Description,
                FullCode = $"{alarmData.Type:X02}{alarmData.Code:X02}{alarmData.Index:X02}",
                Occurrences = alarmData.State.Count.ToString(),
                AlarmForeground = alarmData.Severity switch
                {
                    Severity.Warning => alarmData.IsActive ? Brushes.Yellow : new SolidColorBrush(Color.FromArgb((byte)0x30, (byte)0xFF, (byte)0xFF, (byte)0x00)),
                    Severity.Critical => alarmData.IsActive ? Brushes.Magenta : new SolidColorBrush(Color.FromArgb((byte)0x30, (byte)0xFF, (byte)0x00, (byte)0xFF)),
                    _ => alarmData.IsActive ? Brushes.Red : new SolidColorBrush(Color.FromArgb((byte)0x30, (byte)0xFF, (byte)0x00, (byte)0x00)),
                },
                SeverityName = alarmData.Severity switch
                {
                    Severity.Warning => "Warning",
                    Severity.Critical => "Alarm Critical",
                    _ => "Alarm",
                },
                DeviceTime = alarmData.State.FormattedDeviceTime,
                RegistrationTime = alarmData.State.FormattedRegistrationTime,
            };

            

            // The instance name and reset are offered only when the descriptor knows this alarm
            // type. Even then, critical or inactive alarms can't be reset.
            if (deviceAlarmManager.AlarmManager.Descriptor.AlarmTypes.FirstOrDefault(x => x.Code == alarmData.Type) != null)
            {
                result.Instance = deviceAlarmManager.AlarmManager.GetAlarmInstanceName(alarmData.Type, alarmData.Code, alarmData.Index);
                result.CanBeReset = alarmData.IsActive && alarmData.Severity != Severity.Critical;
            }
            else
            {
                result.Instance = "";
                result.CanBeReset = false;
            }
            return result;
        }


        /// <summary>
        /// Set once, when the class is first used. It needs Application.Current to hold this
        /// resource, and the cast fails unless the resource is a SolidColorBrush.
        /// </summary>
        private static Brush _defaultForeground = (SolidColorBrush)Application.Current.FindResource("ForegroundParamBrush");
    }
}
