// Stand-in for the service interfaces of the host framework (Zensaro.AnalysisApplication.Infrastructure):
// dialogs, message boxes, the library's data, the analysis queue and the host's settings. The host
// registers an implementation of each in its container.
using System;
using System.Collections.Generic;
using Unity;
using Zensaro.Common.Data.Configurations;
using Zensaro.WorkflowFramework;

namespace Zensaro.AnalysisApplication.Infrastructure
{
    /// <summary>
    /// Message boxes; <see cref="New" /> gives a fresh box for each message.
    /// </summary>
    public interface IMessageBoxService
    {
        IMessageBoxService New();

        /// <summary>
        /// The answer to the last question.
        /// </summary>
        DialogState DialogState { get; }

        void ShowError(string message);

        void ShowWarning(string message);

        void ShowInformation(string message);

        void ShowSuccess(string message);

        void ShowOkCancel(string message, CustomDialogIcons icon);

        void ShowYesNo(string message, CustomDialogIcons icon);
    }

    /// <summary>
    /// A question that lists pairs of values in two columns.
    /// </summary>
    public interface IValidatorMessageBoxService
    {
        IValidatorMessageBoxService ValidatorNew();

        Tuple<string, string> ColumnNames { get; set; }

        List<Tuple<string, string>> ColumnValues { get; set; }

        DialogState DialogState { get; }

        void ShowValidatorOkCancel(string message, CustomDialogIcons icon);
    }

    /// <summary>
    /// The dialog for choosing files to open.
    /// </summary>
    public interface IIxmelorAnalysisOpenFileServiceAddSourceDialog
    {
        IIxmelorAnalysisOpenFileServiceAddSourceDialog New();

        /// <summary>
        /// Adds a filter of the given name for files ending in one of the extensions.
        /// </summary>
        void AddExtension(string filterName, string[] extensions);

        string DefaultFilter { get; set; }

        string CurrentSelectedFilter { get; set; }

        string ArrayTypeFilter { get; set; }

        List<ArrayTypeFilter> CustomFilters { get; }

        List<object> PropertyHandlers { get; }

        bool Multiselect { get; set; }

        bool ShowEnableOtherLocations { get; set; }

        bool IsLockedVerification { get; set; }

        string InitialDirectory { get; set; }

        List<string> SpecialFolders { get; set; }

        bool? ShowModalDialog(List<string> folders);

        string FileName { get; }

        string[] FileNames { get; }

        /// <summary>
        /// Names the chosen files that were refused, such as locked files.
        /// </summary>
        string ErrorMessage { get; }
    }

    /// <summary>
    /// The dialog for choosing a file to save.
    /// </summary>
    public interface IIxmelorSaveFileDialogService
    {
        IIxmelorSaveFileDialogService New();

        void AddExtension(string filterName, string[] extensions);

        string DefaultFilter { get; set; }

        string DefaultFileName { get; set; }

        List<string> SpecialFolders { get; set; }

        bool ShowTypeColumn { get; set; }

        bool Multiselect { get; set; }

        string OKButtonText { get; set; }

        string InitialDirectory { get; set; }

        bool CheckPathExists { get; set; }

        bool? ShowModalDialog(List<string> folders);

        string FileName { get; }
    }

    /// <summary>
    /// The dialog for choosing a folder.
    /// </summary>
    public interface IIxmelorAnalysisSelectLocationService
    {
        IIxmelorAnalysisSelectLocationService New();

        bool ShowEnableOtherLocations { get; set; }

        bool EnableInputBox { get; set; }

        string InitialDirectory { get; set; }

        List<string> SpecialFolders { get; set; }

        bool? ShowModalDialog(List<string> folders);

        /// <summary>
        /// The chosen folder; empty when the dialog was cancelled.
        /// </summary>
        string FileName { get; }
    }

    /// <summary>
    /// Paths the host shares with its modules.
    /// </summary>
    public interface IIxmelorTransmiss
    {
        string LibraryPath { get; }

        string AWConfigurationFullName { get; }

        string SystemConfigurationFullName { get; }

        string AWUserSettingFullName { get; }

        string UserSettingsFilePath { get; }
    }

    /// <summary>
    /// The library's reference models and annotation databases, and the host's defaults.
    /// </summary>
    public interface IAnalysisData
    {
        /// <summary>
        /// The reference models of the array type and NA version of one kind ("CN" or "SOM").
        /// </summary>
        IEnumerable<RefModelFile> RefModelFileCollection(string arrayType, string naVersion, string kind);

        IEnumerable<AnnotationDatabase> AnnotationDatabaseCollection();

        string DefaultArrayType { get; set; }

        string DefaultAnalysisType { get; set; }

        string DefaultNAVersion { get; set; }

        string DefaultWorkflowScript { get; set; }
    }

    /// <summary>
    /// What the host knows of the module running an analysis.
    /// </summary>
    public class ModuleInfo
    {
        /// <summary>
        /// The inputs the workflow runner reads.
        /// </summary>
        public IWorkflowInputParameters WorkflowInputParameters { get; set; }
    }

    /// <summary>
    /// An analysis to be queued.
    /// </summary>
    public interface IAnalysisInfo
    {
        ModuleInfo ModuleInfo { get; }
    }

    /// <summary>
    /// The host's queue of analyses.
    /// </summary>
    public interface IAnalysisInfoCollections
    {
        /// <summary>
        /// Queues the analysis; false when it was refused.
        /// </summary>
        bool AppendAnalysisInfo(IAnalysisInfo analysisInfo);
    }

    /// <summary>
    /// Reads the user settings the host records after each run.
    /// </summary>
    public interface IUserSettingsUtils
    {
        /// <summary>
        /// Returns the workflow script of the latest run for the array type, and its settings.
        /// </summary>
        string GetLatestWorkflowForArray(IUnityContainer container, string arrayType, out UserSetting userSetting);
    }

    /// <summary>
    /// The host's system configuration.
    /// </summary>
    public interface ISystemConfigurationInfo
    {
        IEnumerable<string> InputSamplePaths { get; }

        string OutputResultsPath { get; }
    }
}
