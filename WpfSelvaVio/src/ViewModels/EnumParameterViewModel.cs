/*
 * Shows an enum parameter as a combo box list, with one item per enum member, labelled by its
 * description and keyed by its integer value. The constructor builds the items and picks the one
 * that matches the parameter's current value. It then subscribes on the UI thread so that a new
 * parameter value reselects the item, the selected item writes back into Value, and a change in
 * IsChanged or in either value repaints the highlight. Each subscription goes into _disposables.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI.Fody.Helpers;
using Norberio.Common.Data;
using Norberio.Common.Extensions;
using ReactiveUI;

namespace Wpf_SelvaVio.ViewModels
{
    /// <summary>
    /// Enum параметр
    /// </summary>
    public class EnumParameterViewModel<T> : ParameterViewModel<T> where T : Enum
    {
        /// <summary>
        /// Элементы выбора. Динамическое связывание
        /// </summary>
        public ObservableCollection<ComboBoxItemViewModel> Items { get; private set; } = new ObservableCollection<ComboBoxItemViewModel>();

        /// <summary>
        /// Выбранный элемент выбора
        /// </summary>
        [Reactive] public ComboBoxItemViewModel SelectedItem { get; set; }

        public EnumParameterViewModel(EnumParameter<T> parameter) : base(parameter)
        {
            var list = new List<ComboBoxItemViewModel>();
            // InitializeComboBox fills the list and returns the matching item, or null when the
            // current value matches no member.
            SelectedItem = InitializeComboBox(parameter, list);

            var listReactive = new ObservableCollection<ComboBoxItemViewModel>();
            foreach (var item in list)
            {
                listReactive.Add(item);
            }
            Items = listReactive;


            // When the item found differs from the current one, the SelectedItem subscription
            // below then writes its value into Value.
            _disposables.Add(this.WhenAnyValue(x => x.Parameter.Value).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                SelectedItem = SelectComboBoxItem(Items, x.EnumToInt());
            }));

            _disposables.Add(this.WhenAnyValue(x => x.IsChanged).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                OnChanged(x, Items);
            }));

            _disposables.Add(this.WhenAnyValue(x => x.Parameter.Value, x => x.Value).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                OnChanged(IsChanged, Items);
            }));

            _disposables.Add(this.WhenAnyValue(x => x.SelectedItem).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                // The int is boxed and cast to T; any exception is ignored and leaves Value as it
                // was.
                try
                {
                    if (x != null)
                    {
                        Value = (T)(object)x.Value;
                    }
                }
                catch { }
            }));
        }

        /// <summary>
        /// Value is reset before the item is reselected, so the SelectedItem subscription writes
        /// back the same value.
        /// </summary>
        public override void RevertChanges()
        {
            Value = Parameter.Value;
            SelectedItem = SelectComboBoxItem(Items, Value.EnumToInt());
        }

        protected ComboBoxItemViewModel SelectComboBoxItem(IEnumerable<ComboBoxItemViewModel> list, int value)
        {
            return list.FirstOrDefault(item => item.Value == value);
        }

        /// <summary>
        /// Unlike the base helper, this overload highlights the item matching Value, so the list
        /// can be repainted without a selected item.
        /// </summary>
        protected void OnChanged(bool isChanged, IEnumerable<ComboBoxItemViewModel> list)
        {
            foreach (var item in list)
            {
                item.Foreground = _colorParamNotChanged;
            }

            if (isChanged)
            {
                var item = list.FirstOrDefault(x => x.Value == (int)(object)Value);
                if (item != null)
                {
                    item.Foreground = _colorParamChanged;
                }
            }
        }

        protected ComboBoxItemViewModel InitializeComboBox<TEnum>(EnumParameter<TEnum> parameter, List<ComboBoxItemViewModel> list) where TEnum : Enum
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            // For example, a parameter whose value converts to 3 selects the item built from the
            // member whose integer value is 3.
            int valueInt = Convert.ToInt32(parameter.Value);

            ComboBoxItemViewModel selectedItem = null;

            list.Clear();
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
            {
                var text = value.GetDescription();
                var intValue = Convert.ToInt32(value);
                var item = new ComboBoxItemViewModel(intValue, text);

                if (intValue == valueInt)
                {
                    selectedItem = item;
                }

                list.Add(item);
            }

            return selectedItem;
        }



        /// <summary>
        /// The item is added only to Items, and its enum type may differ from T.
        /// </summary>
        public void AddItem<TEnum>(TEnum item) where TEnum : struct, Enum
        {
            Items.Add(new ComboBoxItemViewModel(Convert.ToInt32(item), item.GetDescription()));
        }
    }
}
