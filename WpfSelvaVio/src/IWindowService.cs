/*
 * Opens a window for a view model, which must be a ReactiveObject, using the given WindowOpenData.
 */
using System.Windows;
using ReactiveUI;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio
{
  public interface IWindowService
  {
    void OpenWindow<TViewModel>(TViewModel viewModel, WindowOpenData openData)
      where TViewModel : ReactiveObject;
  }
}
