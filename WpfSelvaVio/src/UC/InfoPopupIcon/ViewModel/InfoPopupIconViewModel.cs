/*
 * Empty ViewModelBase subclass used as the info popup icon's view model type.
 */
namespace Wpf_SelvaVio.UC.InfoPopupIcon.ViewModel {
    public class InfoPopupIconViewModel : ViewModelBase {
    }
}
