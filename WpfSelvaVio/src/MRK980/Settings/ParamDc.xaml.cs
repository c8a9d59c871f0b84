using System;
using System.ComponentModel;
using System.Windows.Controls;
using Norberio;
using SeldeVo;
using SeldeVo.DataList;
using SeldeVo.MRK980;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.MRK980;

namespace Wpf_SelvaVio.MRK980.Settings
{
    /// <summary>
    /// Логика взаимодействия для ParamDc.xaml
    /// </summary>
    public partial class ParamDc : MRK980DeviceSettings
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ParamDc()
            : base()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates gridMain.
            _gridMain = gridMain;
        }

        /// <summary>
        /// Инициализация контролов (вызывается из базового класса DeviceSettings)
        /// </summary>
        protected override void IntilizeControls()
        {
            // Parameter 2 holds the low-voltage alarm threshold in millivolts. The cast throws if
            // it is not a NumericParameter.
            NumericParameter p = (NumericParameter)_proc.Parameters[2];

            // Макс-мин альмрмов низкого напряжения
            updAlarmTh.Minimum = 12;
            // The editor works in volts, so a maximum of 16000 mV gives 16 V. The minimum is fixed
            // at 12 V.
            updAlarmTh.Maximum = p.Maximum / 1000.0;
            updAlarmTh.Step = 0.1;
            updAlarmTh.NumDec = 2;
            updAlarmTh.Tag = p;
        }

        /// <summary>
        /// Подключение событий
        /// </summary>
        public override void AttachEvents()
        {
            base.AttachEvents();

            // Прослушка параметров
            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged += new PropertyChangedEventHandler(Parameter_ValueChanged);
        }

        /// <summary>
        /// Отключение событий
        /// </summary>
        public override void DetachEvents()
        {
            base.DetachEvents();

            // Прослушка параметров
            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged -= new PropertyChangedEventHandler(Parameter_ValueChanged);
        }

        /// <summary>
        /// Обработка ответов устройства на запросы, ассоциированные с параметрами
        /// </summary>
        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Parameter events can arrive off the UI thread, so they are replayed on the
            // dispatcher before any control is touched.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => Parameter_ValueChanged(sender, e)));
                return;
            }

            Parameter p = sender as Parameter;
            if (p != null)
            {
                int id = p.ID;
                switch (id)
                {
                    // Срабатывание тревоги по низкой батарее
                    case 2:
                        // Only the threshold parameter triggers a refresh of the controls.
                        UpdateParameters();
                        break;
                }
            }
        }

        /// <summary>
        /// Обработка получения данных от устройства (вызывается из базового класса DeviceSettings)
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // Реакция на какие-то данные. Если нужна реакция на параметры, то нужно
            // делать підпись на них в делегате AttachEvents.
        }

        /// <summary>
        /// Анализ изменений в контролах
        /// </summary>
        protected override void EvidenceChanges()
        {
            double alarm_th = GetAlarmTh();
            // A zero threshold means the alarm is off.
            if (alarm_th == 0)
            {
                CheckChanged(chkAlarm, false);
            }
            else
            {
                CheckChanged(chkAlarm, true);
            }
            CheckChanged(updAlarmTh, alarm_th);
        }

        /// <summary>
        /// Обновление параметров устройства из данных
        /// </summary>
        protected override void UpdateParameters()
        {
            // Аларм батареи в миливольтах //
            double alarm_th = GetAlarmTh();
            if (alarm_th > 0)
            {
                chkAlarm.IsChecked = true;
                SetValue(updAlarmTh, alarm_th);
            }
            else
            {
                chkAlarm.IsChecked = false;
                // With the alarm off, the editor shows its 12 V minimum rather than 0.
                SetValue(updAlarmTh, updAlarmTh.Minimum);
            }

            // Батарейка //
            SetVolt(txtDcBat, _proc.Parameters[534]);
        }

        /// <summary>
        /// Взять величину критического напряжения питания
        /// </summary>
        private double GetAlarmTh()
        {
            // Converts millivolts to volts rounded to two decimals, so 12500 gives 12.5.
            return Math.Round(_proc.Parameters[2].GetIntValue() / 1000.0, 2);
        }

        /// <summary>
        /// Применение параметров на устройстве
        /// </summary>
        public override bool Apply()
        {
            bool needSend = false;
            double alarm_th = updAlarmTh.Value;
            if (chkAlarm.IsChecked.Value)
            {
                // A checked alarm is sent only when the value differs from the stored threshold.
                if (alarm_th != GetAlarmTh())
                {
                    needSend = true;
                }
            }
            else
            {
                // Unchecking writes 0 on every Apply, even when the threshold is already 0.
                alarm_th = 0;
                needSend = true;
            }

            // The value is sent back in millivolts, so 12.5 V gives 12500. The return value
            // reports whether a command went out.
            if (needSend)
            {
                ((IDataListSupported)_device.MainProcessor).SendCmd_DataListWriteData(_proc.Parameters[2], (alarm_th * 1000));
            }

            return needSend;
        }
    }
}
