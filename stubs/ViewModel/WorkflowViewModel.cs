// Stand-in for the host program's workflow view model base (Zensaro.AnalysisApplication.ViewModel):
// what the host's analysis setup page drives. It resolves the host services the workflows share,
// hands the host's events to the overrides and runs a submit through OnSubmit.
using Microsoft.Practices.Prism.Events;
using Unity;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.Core.Common;

namespace Zensaro.AnalysisApplication.ViewModel
{
    /// <summary>
    /// An analysis type of the host: an array type with one workflow file.
    /// </summary>
    public class AnalysisType
    {
        public string ArrayType { get; set; }

        public string NAVersion { get; set; }

        /// <summary>
        /// Path of the workflow file.
        /// </summary>
        public string DbName { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Base of the view models of the workflows the host offers.
    /// </summary>
    public abstract class WorkflowViewModel : ViewModelBase
    {
        private AnalysisType _currentAnalysisType;
        private bool _canSubmit;
        private string _whyNotCanSubmit;

        protected WorkflowViewModel(IUnityContainer container, IEventAggregator eventAggregator)
        {
            Container = container;
            EventAggregator = eventAggregator;
            Logger = container.Resolve<ILogger>();
            SystemConfiguration = container.Resolve<ISystemConfigurationInfo>();

            eventAggregator.GetEvent<ConfigurationCheckEvent>().Subscribe(OnConfigurationCheck);
            eventAggregator.GetEvent<SystemConfigurationChangedEvent>().Subscribe(OnSystemConfigurationChanged);
            eventAggregator.GetEvent<LibraryPathChangedEvent>().Subscribe(OnLibraryPathChangedEvent);
            eventAggregator.GetEvent<RefModelFileRefreshedEvent>().Subscribe(OnRefModelFileRefreshed);
            eventAggregator.GetEvent<KeepPairListEvent>().Subscribe(OnKeepPairListEvent);
        }

        protected IUnityContainer Container { get; private set; }

        protected IEventAggregator EventAggregator { get; private set; }

        protected ILogger Logger { get; private set; }

        protected ISystemConfigurationInfo SystemConfiguration { get; private set; }

        /// <summary>
        /// The view the host shows for the workflow.
        /// </summary>
        public abstract object View { get; }

        /// <summary>
        /// Gets or sets the analysis type chosen in the host; each change reaches
        /// <see cref="OnAnalysisTypeChanged" />.
        /// </summary>
        public AnalysisType CurrentAnalysisType
        {
            get
            {
                return _currentAnalysisType;
            }
            set
            {
                _currentAnalysisType = value;
                OnAnalysisTypeChanged();
                OnPropertyChanged("CurrentAnalysisType");
            }
        }

        public bool CanSubmit
        {
            get { return _canSubmit; }
        }

        /// <summary>
        /// Why the workflow cannot be submitted; empty when it can.
        /// </summary>
        public string WhyNotCanSubmit
        {
            get { return _whyNotCanSubmit; }
        }

        protected void SetCanSubmit(bool canSubmit, string whyNotCanSubmit)
        {
            _canSubmit = canSubmit;
            _whyNotCanSubmit = whyNotCanSubmit;
            OnPropertyChanged("CanSubmit", "WhyNotCanSubmit");
        }

        /// <summary>
        /// Submits the workflow; false, with the message to show, when it was not queued.
        /// </summary>
        public bool Submit(string workflowName, IAnalysisInfo analysisInfo, out string message)
        {
            return OnSubmit(workflowName, analysisInfo, out message);
        }

        protected abstract bool OnSubmit(string workflowName, IAnalysisInfo analysisInfo, out string message);

        protected virtual void OnAnalysisTypeChanged()
        {
        }

        protected virtual void OnLibraryPathChanged()
        {
        }

        protected virtual void OnRefModelFileRefreshed(string refModelFilePath)
        {
        }

        protected virtual void OnSystemConfigurationChanged(TransferEventArgs transArgs)
        {
        }

        protected virtual void OnConfigurationCheck(TransferEventArgs transArgs)
        {
        }

        protected virtual void OnKeepPairListEvent(TransferEventArgs transArgs)
        {
        }

        private void OnLibraryPathChangedEvent(TransferEventArgs transArgs)
        {
            OnLibraryPathChanged();
        }

        protected override void OnDispose()
        {
            EventAggregator.GetEvent<ConfigurationCheckEvent>().Unsubscribe(OnConfigurationCheck);
            EventAggregator.GetEvent<SystemConfigurationChangedEvent>().Unsubscribe(OnSystemConfigurationChanged);
            EventAggregator.GetEvent<LibraryPathChangedEvent>().Unsubscribe(OnLibraryPathChangedEvent);
            EventAggregator.GetEvent<RefModelFileRefreshedEvent>().Unsubscribe(OnRefModelFileRefreshed);
            EventAggregator.GetEvent<KeepPairListEvent>().Unsubscribe(OnKeepPairListEvent);
        }
    }
}
