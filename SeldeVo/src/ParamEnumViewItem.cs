using System.Collections.ObjectModel;

namespace SeldeVo
{
    public class ParamEnumViewItem
    {
        public string Text { get; set; }
        public int Value { get; set; }
    }

    //Enables display of configuration parameters in the UI combo/list boxes
    //Use only for enumerated list, either continues or sparse with a NOT_CONFIGURED enum value
    public class ParamEnumViewItems : ObservableCollection<ParamEnumViewItem>
    {
    }
}
