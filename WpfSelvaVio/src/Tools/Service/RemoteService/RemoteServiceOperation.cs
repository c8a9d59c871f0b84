using System.Collections.ObjectModel;

namespace Wpf_SelvaVio.Tools.Service.RemoteService
{
    /// <summary>
    /// Class which define and describe a single RemoteService operation
    /// </summary>
    public class RemoteServiceOperation
    {
        /// <summary>
        /// RemoteServiceOperation name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// RemoteServiceOperation description
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public int PendingCount 
        { 
            get; private set; 
        }

        /// <summary>
        /// Observable collection of target devices
        /// </summary>
        public ObservableCollection<TargetDevice> Devices { get; private set; } = new ObservableCollection<TargetDevice>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">RemoteServiceOperation name</param>
        /// <param name="description">RemoteServiceOperation description</param>
        /// <param name="pendingCount">Pending count</param>
        public RemoteServiceOperation(string name, string description, int pendingCount)
        {
            // Devices starts empty. The property cannot be replaced, but its contents can change.
            Name = name;
            Description = description;
            PendingCount = pendingCount;
        }
    }
}
