using Unity;
using Zensaro.AnalysisApplication.ViewModel;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis
{
    /// <summary>
    /// The start of the module: the host creates it with its container and calls
    /// <see cref="Initialize" /> to make the OncoScan workflows available.
    /// </summary>
    public class OncoScanAnalysisModule
    {
        private readonly IUnityContainer _container;

        /// <summary>
        /// Initializes a new instance of the <see cref="OncoScanAnalysisModule" /> class.
        /// </summary>
        /// <param name="container">
        /// Unity container of the host.
        /// </param>
        public OncoScanAnalysisModule(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Registers the workflow view models under the names the host resolves them by.
        /// </summary>
        public void Initialize()
        {
            _container.RegisterType<WorkflowViewModel, SingleSampleViewModel>("SingleSample");
            _container.RegisterType<WorkflowViewModel, SingleSampleCNVViewModel>("SingleSampleCNV");
            _container.RegisterType<WorkflowViewModel, ReferenceModelGenerationViewModel>("ReferenceModelGeneration");
        }
    }
}
