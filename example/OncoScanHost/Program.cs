/*
 * Starts a standalone WPF window for setting up OncoScan analyses with the module's workflow
 * views. Main first fills an AnalysisData with one annotation database and two reference model
 * entries from the Library folder beside the executable. It then registers single shared instances
 * of the host services in a Unity container and lets the module register its workflow view models
 * by name. Picking a workflow resolves its view model, gives it an AnalysisType naming the
 * workflow file, shows its View and makes it the Submit button's DataContext, so the button's
 * state and tooltip follow that view model. Clicking Submit passes the picked name to that view
 * model and shows any failure message as a warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Practices.Prism.Events;
using Unity;
using Zensaro.AnalysisApplication.Host;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.AnalysisApplication.OncoScanAnalysis;
using Zensaro.AnalysisApplication.ViewModel;
using Zensaro.Core.Common;

namespace OncoScanHost
{
    /// <summary>
    /// The host's part: registers its services, starts the module and shows the workflow one picks.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Both constants are written into the annotation database, the reference models and each
        /// AnalysisType alike, so the array type and NA version the module is given match the
        /// library entries.
        /// </summary>
        private const string ArrayType = "OncoScan";
        private const string NAVersion = "na36";

        /// <summary>
        /// The module's workflows, each with its workflow file in the library.
        /// </summary>
        private static readonly Dictionary<string, string> Workflows = new Dictionary<string, string>
        {
            { "SingleSample", "OncoScan.SingleSample.xml" },
            { "SingleSampleCNV", "OncoScan.SingleSample.xml" },
            { "ReferenceModelGeneration", "OncoScan.ReferenceModel.xml" }
        };

        /// <summary>
        /// WPF needs a single-threaded apartment on the main thread, or the Window cannot be
        /// created.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            string library = Path.Combine(AppContext.BaseDirectory, "Library");
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // CreateDirectory does nothing when the folder already exists and returns its info
            // either way, so this line both ensures the results folder exists and yields its full
            // path.
            string outputFolder = Directory.CreateDirectory(Path.Combine(documents, "OncoScan Results")).FullName;

            var analysisData = new AnalysisData();
            analysisData.AnnotationDatabases.Add(new AnnotationDatabase
            {
                Name = "OncoScan.na36.annot.db", Value = Path.Combine(library, "OncoScan.na36.annot.db"), Category = ArrayType, NAVersion = NAVersion
            });
            // One entry per extension, so both the copy number and the somatic mutation model are
            // listed; the example's AnalysisData tells them apart only by this extension.
            foreach (string extension in new[] { IxmelorResource.RefModelExt, IxmelorResource.SomaticMutationExt })
            {
                analysisData.RefModelFiles.Add(new RefModelFile
                {
                    Name = "OncoScan.na36" + extension, Value = Path.Combine(library, "OncoScan.na36" + extension),
                    AnnotationFile = "OncoScan.na36.annot.db", ArrayType = ArrayType, NAVersion = NAVersion, AnalysisGuid = "example-build"
                });
            }

            var container = new UnityContainer();
            // Each service is registered as one instance, so every resolution, including those
            // made for the view models, gets the same object.
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<ILogger>(new Logger());
            container.RegisterInstance<ISystemConfigurationInfo>(new SystemConfigurationInfo { InputSamplePaths = new[] { documents }, OutputResultsPath = outputFolder });
            container.RegisterInstance<IIxmelorTransmiss>(new Transmiss { LibraryPath = library, UserSettingsFilePath = Path.Combine(library, "UserSettings.xml") });
            container.RegisterInstance<IAnalysisData>(analysisData);
            container.RegisterInstance<IAnalysisInfoCollections>(new AnalysisInfoCollections());
            container.RegisterInstance<IUserSettingsUtils>(new UserSettingsUtils());
            // One object serves both message box interfaces, and the Submit handler below also
            // uses it directly.
            var messageBox = new MessageBoxService();
            container.RegisterInstance<IMessageBoxService>(messageBox);
            container.RegisterInstance<IValidatorMessageBoxService>(messageBox);
            container.RegisterInstance<IIxmelorAnalysisOpenFileServiceAddSourceDialog>(new OpenFileDialogService());
            container.RegisterInstance<IIxmelorSaveFileDialogService>(new SaveFileDialogService());
            container.RegisterInstance<IIxmelorAnalysisSelectLocationService>(new SelectLocationService());

            // This only registers the view model types; they are resolved when a workflow is first
            // picked, by which time every service above is in the container.
            new OncoScanAnalysisModule(container).Initialize();

            var workflowPicker = new ComboBox { ItemsSource = Workflows.Keys, Margin = new Thickness(5) };
            var workflowView = new ContentControl();
            var submit = new Button { Content = "Submit", Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right };
            // These bindings name no source, so they read from the button's DataContext, which the
            // selection handler sets to the picked view model.
            submit.SetBinding(UIElement.IsEnabledProperty, new Binding("CanSubmit"));
            submit.SetBinding(FrameworkElement.ToolTipProperty, new Binding("WhyNotCanSubmit"));
            // WPF does not show tooltips on disabled elements by default, so without this the
            // reason Submit is disabled would never appear.
            ToolTipService.SetShowOnDisabled(submit, true);

            // Keeps one view model per workflow name, so switching back shows the same view model
            // with what was entered in it; a type registration without a lifetime gives a new
            // instance on each Resolve.
            var workflowViewModels = new Dictionary<string, WorkflowViewModel>();
            workflowPicker.SelectionChanged += (sender, e) =>
            {
                string workflow = (string)workflowPicker.SelectedItem;
                WorkflowViewModel workflowViewModel;
                if (!workflowViewModels.TryGetValue(workflow, out workflowViewModel))
                {
                    // The name must match both a key of Workflows and a name registered in
                    // OncoScanAnalysisModule.Initialize.
                    workflowViewModel = container.Resolve<WorkflowViewModel>(workflow);
                    workflowViewModels.Add(workflow, workflowViewModel);
                }
                // Set on every pick, cached or new; SingleSample and SingleSampleCNV get the same
                // workflow file path but different Value names.
                workflowViewModel.CurrentAnalysisType = new AnalysisType
                {
                    ArrayType = ArrayType, NAVersion = NAVersion, DbName = Path.Combine(library, Workflows[workflow]), Value = workflow
                };
                workflowView.Content = workflowViewModel.View;
                submit.DataContext = workflowViewModel;
            };
            submit.Click += (sender, e) =>
            {
                string message;
                var workflowViewModel = (WorkflowViewModel)submit.DataContext;
                // A failed submit with a null or empty message shows nothing, as does a successful
                // one.
                if (!workflowViewModel.Submit((string)workflowPicker.SelectedItem, new AnalysisInfo(), out message) && !string.IsNullOrEmpty(message))
                {
                    messageBox.ShowWarning(message);
                }
            };

            var layout = new DockPanel();
            DockPanel.SetDock(workflowPicker, Dock.Top);
            DockPanel.SetDock(submit, Dock.Bottom);
            // DockPanel fills the space left with its last child, so workflowView must be added
            // after the picker and the button.
            layout.Children.Add(workflowPicker);
            layout.Children.Add(submit);
            layout.Children.Add(workflowView);

            // Run blocks until the window closes, which ends Main.
            new Application().Run(new Window { Title = "OncoScan analysis setup", Width = 900, Height = 700, Content = layout });
        }
    }
}
