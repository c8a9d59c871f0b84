using System.Collections.ObjectModel;
using ReactiveUI;

namespace Wpf_SelvaVio.ViewModels
{
    /// <summary>
    /// View model of the main window: the scenes (tabs) of the current show.
    /// </summary>
    public class MainWindowViewModel : ReactiveObject
    {
        public ObservableCollection<Scene> Scenes { get; } = new ObservableCollection<Scene>();

        public void AddScene(Scene scene)
        {
            Scenes.Add(scene);
        }

        public void RemoveScene(Scene scene)
        {
            Scenes.Remove(scene);
        }
    }
}
