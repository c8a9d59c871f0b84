/*
 * Lists alarm messages with their time values in a list box, grows the window with the entry
 * count, and lets the user copy selected lines. The constructor sets the title, the date mode and
 * a starting height of 100, then calls Refresh. Refresh clears the list and fills it again from
 * the given dictionary, and it can be called again with a new collection. The right-click copy
 * command and the Ctrl+C handler produce the same CRLF-separated text. The OK and Cancel buttons
 * set DialogResult to close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Wpf_SelvaVio.MFL
{
    /// <summary>
    /// Логика взаимодействия для AlarmListWnd.xaml
    /// </summary>
    public partial class AlarmListWnd : System.Windows.Window
    {
        /// <summary>
        /// Read by Refresh to choose between "time: message" lines and bare message lines.
        /// </summary>
        private bool _viewDate = true;
        private Dictionary<string, DateTime> _AlarmDictionary = null;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="Title">Название списка</param>
        /// <param name="AlarmDictionary">Колекция тревог</param>
        public AlarmListWnd(string Title, Dictionary<string, DateTime> AlarmDictionary, bool ViewDate = true)
        {
            InitializeComponent();
            
            this.Title = Title;
            _viewDate = ViewDate;
            // Starting height; Refresh enlarges from here but never shrinks the window.
            this.Height = 100;

            Refresh(AlarmDictionary);
        }

        /// <summary>
        /// Обновление списка сообщений
        /// </summary>
        /// <param name="AlarmDictionary">Колекция тревог</param>
        public void Refresh(Dictionary<string, DateTime> AlarmDictionary)
        {
            // Exceptions go to the log and are swallowed, which can leave the list partly filled.
            try
            {
                // Clearing before the null check means a null argument empties the list.
                lstAlarm.Items.Clear();
                _AlarmDictionary = AlarmDictionary;
                if (_AlarmDictionary != null)
                {
                    // Рассчитать максимальную высоту нового окна длы авто растяжения контрола
                    double dlg_height = 100 + ((_AlarmDictionary.Count) * 25);
                    // The height is 100 plus 25 per entry: 4 entries give 200, and 8 or more are
                    // capped at 300.
                    if (dlg_height > 300) dlg_height = 300;
                    // If the window is already taller, for example after a larger earlier refresh,
                    // its height is kept.
                    if (ActualHeight < dlg_height) Height = dlg_height;

                    // Вывести тест
                    foreach (var item in _AlarmDictionary)
                    {
                        // Задание режима датирования
                        if (_viewDate) lstAlarm.Items.Add(string.Format("{0}: {1}", item.Value.ToString(), item.Key));
                        else lstAlarm.Items.Add(item.Key);
                    }
                }
            }
            catch (Exception ex) { Log.WriteStringToLog(ex); }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void RightClickCopyCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            string _buffCopy = "";

            if (lstAlarm.SelectedItems != null)
            {
                // The cast to string relies on Refresh adding only string items.
                foreach (string item in lstAlarm.SelectedItems)
                {
                    _buffCopy += item + "\r\n";
                }
                // Every selected line gets a trailing CRLF, so two lines "a" and "b" copy as
                // "a\r\nb\r\n".
                Clipboard.SetText(_buffCopy);
            }
        }

        private void RightClickCopyCmdCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Enabled whenever the collection is not null, even with nothing selected.
            e.CanExecute = (lstAlarm.SelectedItems != null);
        }

        private void lstAlarm_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Matches C whenever Control is among the modifiers, so Ctrl+Shift+C also copies, and
            // the event is left unhandled.
            if (e.Key == System.Windows.Input.Key.C && ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control))
            {
                string _buffCopy = "";

                if (lstAlarm.SelectedItems != null)
                {
                    foreach (string item in lstAlarm.SelectedItems)
                    {
                        _buffCopy += item + "\r\n";
                    }
                    Clipboard.SetText(_buffCopy);
                }
            }
        }
    }
}
