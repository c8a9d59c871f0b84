/*
 * Backs the remote service window by turning the request manager's login state into three
 * visibility flags, starting authentication, and exposing commands to refresh pending requests and
 * to pass the selected operation to the view. The flags are ObservableAsPropertyHelper outputs of
 * the same RemoteLoginState stream, each starting at false. Executing a request is delegated
 * through an Interaction, so whoever registers its handler decides what happens with the
 * operation.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Controls;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Log.Core;
using Serilog.Events;
using System.Runtime.Serialization.Json;

namespace Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels
{
    public class RemoteServiceWindowViewModel : ViewModelBase
    {
        #region Public properties
        public RemoteServiceRequestManager RemoteServiceRequestManager { get; private set; }
        public bool IsRemoteLoginRunning => _isRemoteLoginRunning.Value;
        public bool IsRemoteLoginPanelVisible => _isRemoteLoginPanelVisible.Value;
        public bool IsRemoteLoginToolBarVisible => _isRemoteLoginToolBarVisible.Value;

        [Reactive]
        public string LoginErrorInfo { get; private set; }

        [Reactive]
        public RemoteServiceOperation SelectedRemoteServiceOperation { get; set; }
        #endregion

        /// <summary>
        /// A handler must be registered before ExecuteRemoteRequestCommand runs, since the command
        /// awaits the answer from Handle.
        /// </summary>
        public Interaction<RemoteServiceOperation, Unit> ExecuteRemoteRequestAction = new Interaction<RemoteServiceOperation, Unit>();
        private readonly ObservableAsPropertyHelper<bool> _isRemoteLoginRunning;
        private readonly ObservableAsPropertyHelper<bool> _isRemoteLoginPanelVisible;
        private readonly ObservableAsPropertyHelper<bool> _isRemoteLoginToolBarVisible;
        public ReactiveCommand<Unit, Unit> ExecuteRemoteRequestCommand;
        public ReactiveCommand<Unit, Unit> RefreshCommand;
        public RemoteServiceWindowViewModel(RemoteServiceRequestManager remoteServiceRequestManager)
        {
            RemoteServiceRequestManager = remoteServiceRequestManager;
            // RequiringLogin marks a login in progress; Failed keeps the panel open and shows the
            // toolbar; any other state hides all three. For example, Failed gives running false,
            // panel true and toolbar true.
            _isRemoteLoginRunning = this.WhenAnyValue(x => x.RemoteServiceRequestManager.RemoteLoginState)
                .Select(x =>
                {
                    return (x == RemoteLoginState.RequiringLogin) ? true : false;
                })
                .ToProperty(this, x => x.IsRemoteLoginRunning, initialValue: false);

            _isRemoteLoginPanelVisible = this.WhenAnyValue(x => x.RemoteServiceRequestManager.RemoteLoginState)
                .Select(x =>
                {
                    return (x == RemoteLoginState.RequiringLogin || x == RemoteLoginState.Failed) ? true : false;
                })
                .ToProperty(this, x => x.IsRemoteLoginPanelVisible, initialValue: false);

            _isRemoteLoginToolBarVisible = this.WhenAnyValue(x => x.RemoteServiceRequestManager.RemoteLoginState)
                .Select(x =>
                {
                    return (x == RemoteLoginState.Failed) ? true : false;
                })
                .ToProperty(this, x => x.IsRemoteLoginToolBarVisible, initialValue: false);


            // The command is enabled only while an operation is selected.
            var hasAnyItemSelectedCondition = this.WhenAnyValue(vm => vm.SelectedRemoteServiceOperation).Select(x => x != null);
            ExecuteRemoteRequestCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await ExecuteRemoteRequestAction.Handle(SelectedRemoteServiceOperation);
            }, hasAnyItemSelectedCondition);

            RefreshCommand = ReactiveCommand.Create(() =>
            {
                // Refresh errors are logged instead of faulting the command.
                try
                {
                    RemoteServiceRequestManager.RefreshRequests();
                }
                catch (Exception e)
                {
                    LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.App, LogEvents.App.GUI, e,
                        "Error refreshing pending remote requests.");
                }
            });


        }

        /// <summary>
        /// Declared async void, so callers cannot await it; every failure is caught and shown
        /// through LoginErrorInfo, which is cleared first so an old message does not persist into a
        /// new attempt.
        /// </summary>
        public async void StartAuthentication(string email, string password)
        {
            try
            {
                LoginErrorInfo = string.Empty;
                await RemoteServiceRequestManager.Login(email, password);
            }
            catch (Exception e)
            {
                LoginErrorInfo = e.Message;
            }
        }
    }
}
