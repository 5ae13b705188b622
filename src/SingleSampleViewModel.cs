/*
 * Sets up single-sample analysis runs from a form: the user picks reference model files, a
 * threshold file, an output folder, a name suffix and optional recentering, and on submit the view
 * model validates them and builds the workflow parameters. Each analysis type change runs
 * OnAnalysisTypeChanged. It resets the form, rebuilds the sample file table view model, reloads
 * both reference model collections, restores the last used files from user settings and
 * auto-selects what it can. Choosing a reference model looks up its annotation database.
 * VerifySubmitEnabled runs again after each such change. The shared OncoRecentering instance backs
 * the recentering properties and feeds the submitted parameters.
 */
#region namespaces

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using Zensaro.AnalysisApplication.Infrastructure;

using Zensaro.Common.Data.Configurations;
using Zensaro.Core.Common;

using Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection;
using Zensaro.WorkflowFramework;

using Microsoft.Practices.Prism.Events;
using Unity;
using Utilities;

#endregion

namespace Zensaro.AnalysisApplication.OncoScanAnalysis
{
    /// <summary>
    /// Relies on the base workflow view model for CurrentAnalysisType, Table, Container, Logger,
    /// EventAggregator and SetCanSubmit, and overrides its hooks for analysis type, library path,
    /// configuration and pair list events.
    /// </summary>
    internal class SingleSampleViewModel : OncoWorkflowViewModel
    {
        #region variables

        /// <summary>
        /// Created once in the constructor with this object as its DataContext;
        /// OnAnalysisTypeChanged sizes its gridSetup row 4 directly and VerifyNewOutputFolder
        /// switches its cursor.
        /// </summary>
        private readonly SingleSampleView _view;
        private readonly IAnalysisData _analysisData;
        private readonly IIxmelorTransmiss _transmiss;
        /// <summary>
        /// Acts as a factory here: every dialog is opened through New(), so each message gets its
        /// own box instance.
        /// </summary>
        private IMessageBoxService _messageBox;
        /// <summary>
        /// Holds the Tuscan and custom recentering values and the recenter analysis name; its
        /// values are reset through InitValues whenever UseRecentering is assigned.
        /// </summary>
        private OncoRecentering recenter = new OncoRecentering();

        private readonly string[] _outputFiles = new[]
        {
            IxmelorResource.ARRSearchPattern,
            IxmelorResource.AuditSearchPattern,
            IxmelorResource.LogSearchPattern,
            IxmelorResource.MD5SearchPattern
        };

        /// <summary>
        /// Starts as the total-records text for a count of 0 and is rewritten by OnRowsChanged
        /// whenever the sample table reports a row change.
        /// </summary>
        private string _selectFilesRecords = String.Format(IxmelorResource.TotalRecords, 0);

        private IEnumerable<RefModelFile> _refModelCollection;
        private IEnumerable<RefModelFile> _somaticMutationRefModelCollection;
        private RefModelFile _currentRefModelFile;
        private RefModelFile _currentSomaticMutationRefModelFile;
        private string _currentSomaticMutationThresholdFile;
        private AnnotationDatabase _currentAnnotationDatabase;
        /// <summary>
        /// Wrapped values rather than plain strings; the suffix wrapper is handed to the sample
        /// table view model, so both objects read and write the same suffix value.
        /// </summary>
        private readonly ViewProperty<string> _outputFolderProperty = new ViewProperty<string>(string.Empty);
        private readonly ViewProperty<string> _suffixProperty = new ViewProperty<string>(string.Empty);
        /// <summary>
        /// Forced back to false through UseRecentering each time a non-null analysis type is
        /// loaded.
        /// </summary>
        private bool _useRecentering;
        private readonly ViewProperty<Visibility> _showRecentering = new ViewProperty<Visibility>();
        private bool _isEnableExport = true;
        /// <summary>
        /// Null until an analysis type is chosen; OnAnalysisTypeChanged disposes and replaces it,
        /// and OnDispose disposes the last one.
        /// </summary>
        private CelFileSelectionTableViewModel _celFileSelectionVM;

        #endregion

        /// <summary>
        /// Builds the view first and binds it so later property notifications reach it. Wires both
        /// commands, seeds the output folder from the system configuration and resolves the three
        /// services before the first submit check.
        /// </summary>
        public SingleSampleViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            _view = new SingleSampleView();
            _view.DataContext = this;

            OutputFolderCommand = new GenericCommand(OutputFolderCommandFunction);
            SomaticMutationCommand = new GenericCommand(SomaticMutationCommandFunction);
            // The OutputFolder setter skips unchanged values, so an empty configured path leaves
            // the initial empty string and raises no notification.
            OutputFolder = SystemConfiguration.OutputResultsPath;

            _transmiss = container.Resolve<IIxmelorTransmiss>();
            _analysisData = container.Resolve<IAnalysisData>();
            _messageBox = container.Resolve<IMessageBoxService>();

            // Submit starts disabled for want of an analysis type. It is rechecked by
            // VerifySubmitEnabled once an analysis type, folder or row change arrives.
            VerifySubmitEnabled();
        }

        #region ICommand properties

        public override object View
        {
            get { return _view; }
        }

        public ICommand OutputFolderCommand { get; private set; }
        public ICommand SomaticMutationCommand { get; private set; }

        #endregion


        #region RefModel and AnnotationFile

        /// <summary>
        /// Reloads both collections for the current type and reselects the previous choices by
        /// name, since the new collections hold new objects. Example: with "A" selected and the
        /// refreshed list still containing "A", the new "A" object is selected and its annotation
        /// database looked up again. If "A" is gone, both selections become null.
        /// </summary>
        protected override void OnRefModelFileRefreshed(string refModelFilePath)
        {
            if (CurrentAnalysisType == null)
            {
                VerifySubmitEnabled();
                return;
            }

            // Names are captured before the collections are replaced, because the old selected
            // objects would not be found in the new sequences by reference.
            string cnRefModelName = (CurrentRefModelFile != null) ? CurrentRefModelFile.Name : null;
            string somRefModelName = (CurrentSomaticMutationRefModelFile != null) ? CurrentSomaticMutationRefModelFile.Name : null;
            RefModelCollection = _analysisData.RefModelFileCollection(CurrentAnalysisType.ArrayType, CurrentAnalysisType.NAVersion, "CN");
            SomaticMutationRefModelCollection = _analysisData.RefModelFileCollection(CurrentAnalysisType.ArrayType, CurrentAnalysisType.NAVersion, "SOM");
            if (RefModelCollection != null)
            {
                CurrentRefModelFile = (cnRefModelName != null)
                    ? RefModelCollection.FirstOrDefault(r => r.Name == cnRefModelName)
                    : null;
            }
            else CurrentRefModelFile = null;
            // A somatic mutation model is kept only while a copy-number model is selected, the
            // same condition IsSomaticMutationSelectionEnabled exposes to the view.
            if (CurrentRefModelFile == null)
            {
                CurrentSomaticMutationRefModelFile = null;
            }
            else if (SomaticMutationRefModelCollection != null)
            {
                CurrentSomaticMutationRefModelFile = (somRefModelName != null)
                    ? SomaticMutationRefModelCollection.FirstOrDefault(s => s.Name == somRefModelName)
                    : null;
            }
            else CurrentSomaticMutationRefModelFile = null;
            VerifySubmitEnabled();
        }

        public IEnumerable<RefModelFile> RefModelCollection
        {
            get { return _refModelCollection; }
            set
            {
                _refModelCollection = value;
                OnPropertyChanged("RefModelCollection");
            }
        }

        public IEnumerable<RefModelFile> SomaticMutationRefModelCollection
        {
            get { return _somaticMutationRefModelCollection; }
            set
            {
                _somaticMutationRefModelCollection = value;
                OnPropertyChanged("SomaticMutationRefModelCollection");
            }
        }

        /// <summary>
        /// Neither flag has a backing field; the CurrentRefModelFile setter and
        /// OnAnalysisTypeChanged raise their change notifications.
        /// </summary>
        public bool IsRefModelSelectionEnabled { get { return (CurrentAnalysisType != null); } }
        public bool IsSomaticMutationSelectionEnabled { get { return (CurrentAnalysisType != null) && (CurrentRefModelFile != null); } }

        /// <summary>
        /// Assigning a model resolves the one annotation database whose name equals the model's
        /// annotation file name and whose Category and NAVersion equal the model's ArrayType and
        /// NAVersion. Zero matches, several matches or a missing name become a warning dialog and
        /// leave the annotation database null, which keeps submit disabled.
        /// </summary>
        public RefModelFile CurrentRefModelFile
        {
            get { return _currentRefModelFile; }
            set
            {
                try
                {
                    _currentRefModelFile = value;
                    // Cleared before the lookup so that any failure below leaves no stale database
                    // from the previous model.
                    CurrentAnnotationDatabase = null;
                    if (_currentRefModelFile == null)
                    {
                        VerifySubmitEnabled();
                        return;
                    }

                    var annotationFile = _currentRefModelFile.AnnotationFile;
                    // The second test covers paths whose file name part is empty. Example: a value
                    // ending in a directory separator such as "lib\" gives an empty string from
                    // Path.GetFileName.
                    if (string.IsNullOrEmpty(annotationFile) || string.IsNullOrEmpty(annotationFile = Path.GetFileName(annotationFile)))
                        throw new WarningException(OncoScanResource.MessageBadAnnotationFile);

                    // Deferred query: Any, Count and FirstOrDefault below each enumerate the
                    // filter again over the sequence returned by the single
                    // AnnotationDatabaseCollection call.
                    var candidates = _analysisData.AnnotationDatabaseCollection()
                        .Where(a => a.Name == annotationFile
                            && a.Category == _currentRefModelFile.ArrayType
                            && a.NAVersion == _currentRefModelFile.NAVersion);

                    if (!candidates.Any())
                        throw new WarningException(string.Format(OncoScanResource.MissingRequiredAnnotationFile, CurrentRefModelFile.AnnotationFile, Path.GetFileName(_currentRefModelFile.Name)));

                    if (candidates.Count() > 1)
                        throw new WarningException(OncoScanResource.UnabletoReadAnnotFileName);

                    CurrentAnnotationDatabase = candidates.FirstOrDefault();
                    VerifySubmitEnabled();
                }
                catch (Exception e)
                {
                    string message = String.Format(IxmelorResource.LogFormat, MethodBase.GetCurrentMethod().Name, e.Message, e.Source, e.StackTrace);
                    Logger.Write(message, Category.Exception, Severity.Error);
                    // Exact type comparison, so only a plain WarningException opens a dialog; any
                    // other exception is logged and then the submit state is rechecked.
                    if (e.GetType() == typeof(WarningException))
                    {
                        IMessageBoxService messageBoxService = Container.Resolve<IMessageBoxService>().New();
                        messageBoxService.ShowWarning(e.Message);
                    }
                    VerifySubmitEnabled();
                }
                finally
                {
                    // Runs on every path, including the early return for null, so the view always
                    // refreshes the selection and the somatic selection flag.
                    OnPropertyChanged("CurrentRefModelFile", "IsSomaticMutationSelectionEnabled");
                }
            }
        }

        public RefModelFile CurrentSomaticMutationRefModelFile
        {
            get { return _currentSomaticMutationRefModelFile; }
            set
            {
                _currentSomaticMutationRefModelFile = value;
                OnPropertyChanged("CurrentSomaticMutationRefModelFile");
            }
        }

        public string CurrentSomaticMutationThresholdFile
        {
            get { return _currentSomaticMutationThresholdFile; }
            set
            {
                _currentSomaticMutationThresholdFile = value;
                OnPropertyChanged("CurrentSomaticMutationThresholdFile", "CurrentSomaticMutationThresholdFileName");
            }
        }
        /// <summary>
        /// Null, empty or whitespace paths are returned unchanged; otherwise only the file name
        /// part is shown. Example: "lib\x_som_thresh.txt" displays as "x_som_thresh.txt".
        /// </summary>
        public string CurrentSomaticMutationThresholdFileName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_currentSomaticMutationThresholdFile))
                {
                    return _currentSomaticMutationThresholdFile;
                }
                else
                {
                    return Path.GetFileName(_currentSomaticMutationThresholdFile);
                }
            }
        }

        #endregion

        #region Select Files Grid

        /// <summary>
        /// Passed as a callback to the sample table view model, so it runs on that object's row
        /// changes and keeps the record count and submit state current.
        /// </summary>
        private void OnRowsChanged()
        {
            // The field already has this type, so the cast only yields null while no table view
            // model exists, in which case the record text is left as is.
            CelFileSelectionTableViewModel celFileSelectionVM = CelFileSelectionVM as CelFileSelectionTableViewModel;
            if (celFileSelectionVM != null)
            {
                SelectFilesRecords = String.Format(IxmelorResource.TotalRecords, celFileSelectionVM.Rows.Count);
            }
            VerifySubmitEnabled();
        }

        public string SelectFilesRecords
        {
            get { return _selectFilesRecords; }
            private set
            {
                _selectFilesRecords = value;
                OnPropertyChanged("SelectFilesRecords");
            }
        }

        #endregion

        #region Submit Manager

        /// <summary>
        /// Validates in stages, and each stage can cancel with a false return. Message is set only
        /// when a row lacks a result file name, so a false return with a null message means a
        /// dialog already informed the user or they declined.
        /// </summary>
        protected override bool OnSubmit(string workflowName, IAnalysisInfo analysisInfo, out string message)
        {
            message = null;

            // First check if the user made changes after the names were auto-generated
            if (_celFileSelectionVM.HasChangedSinceAutoGeneratingNames)
            {
                // Proceeds only when the user answers Yes; any other dialog state cancels the
                // submission.
                var dialog = _messageBox.New();
                dialog.ShowOkCancel(OncoScanResource.GeneratedChanged, CustomDialogIcons.Question);
                if (dialog.DialogState != DialogState.Yes)
                    return false;
            }

            // one last check before submissions
            if (!AnalysisFilesAreOK()) return false;

            // Set analysis type.
            string analysis = "SSA";
            // With recentering on, multiple samples need confirmation and the recentering inputs
            // must validate. The analysis name then switches to the recenter analysis.
            if (_useRecentering)
            {
                // check the number of samples and ask the user if re-centering is on
                // make sure they are doing what they want to do.
                if (Table.Rows.Count() > 1)
                {
                    // If Multi, say you MUST select a single sample to re-center
                    var dialogM = _messageBox.New();
                    dialogM.ShowOkCancel( OncoScanResource.RecenterMoreThanSample, CustomDialogIcons.Question);
                    if (dialogM.DialogState != DialogState.Yes)
                        return false;
                }

                string validationmessages = string.Empty;
                // Errors are collected into the string passed by reference; any non-empty text is
                // shown as a single error dialog and blocks submission.
                recenter.ValidateAdjustmentSelections(ref validationmessages);
                if (!string.IsNullOrEmpty(validationmessages))
                {
                    IMessageBoxService messageBoxError = _messageBox.New();
                    messageBoxError.ShowError(validationmessages);

                    return false;
                }
                // Changes which primary result column is looked up below, since that column is
                // matched on this analysis name.
                analysis = recenter.RECENTER_ANALYSIS;
            }

            
            // Don't allow the user to submit with missing filenames
            var primaryResultColumn = Table.Columns.First(c => c.ColumnType == ColumnType.Result && c.IsPrimaryResult && !c.IsOptional && c.Analysis == analysis);
            // The column is the required primary result column for the chosen analysis; First
            // throws if the table has none. Any row with a blank or whitespace name in it stops
            // the submit.
            if (Table.Rows.Any(r => string.IsNullOrWhiteSpace(r[primaryResultColumn])))
            {
                message = OncoScanResource.SpecifyResultFileName;
                return false;
            }

            var analysisInfoCollections = Container.Resolve<IAnalysisInfoCollections>();

            // Check whether it is necessary to adjust the result file name.
            var resultFileNames = Table.Rows.Select(r => new Tuple<string, string[]>(r[primaryResultColumn], primaryResultColumn.Extensions)).ToList();
            // Keys are row indexes: they index both resultFileNames and Table.Rows. Values are the
            // replacement names shown beside the originals.
            List<KeyValuePair<int, string>> duplicateFileNames;
            // When the check returns true, the user sees each original name next to its proposed
            // name. Accepting writes the proposals into the table's primary result column before
            // the parameters capture the table.
            if (resultFileNames.VerifyResultFileNames(out duplicateFileNames, OutputFolder, Container))
            {
                var dialog = Container.Resolve<IValidatorMessageBoxService>().ValidatorNew();
                dialog.ColumnNames = new Tuple<string, string>("Original Result File Name", "New Result File Name");
                dialog.ColumnValues = duplicateFileNames.Select(kvp => new Tuple<string, string>(resultFileNames[kvp.Key].Item1, kvp.Value)).ToList();
                dialog.ShowValidatorOkCancel(OncoScanResource.ResultFilesExistMsg, CustomDialogIcons.Question);
                if (dialog.DialogState != DialogState.Yes)
                    return false;

                foreach (var kvp in duplicateFileNames)
                    Table.Rows[kvp.Key][primaryResultColumn] = kvp.Value;
            }

            // Create Annotation and UserSetting File List Objects for Input Parameters
            var transmiss = Container.Resolve<IIxmelorTransmiss>();

            // The same four keys are always sent. Without recentering, the analysis is "SSA" with
            // recenter "false" and both values "0.0". With it, the Tuscan text and the custom
            // value from the recentering object are sent as given.
            var inputParameterOptions = new Dictionary<string, string>();
            inputParameterOptions.Add("analysis", analysis);
            if (_useRecentering)
            {
                inputParameterOptions.Add("recenter", "true");
                inputParameterOptions.Add("tuscanValue", TuscanRecenter);
                inputParameterOptions.Add("customValue", recenter.GetCustomValueForAnalysis());

            }
            else
            {
                inputParameterOptions.Add("recenter", "false");
                inputParameterOptions.Add("tuscanValue", "0.0");
                inputParameterOptions.Add("customValue", "0.0");
            }

            // Create OncoScan custom parameters object
            OncoScanInputParameters workflowParameters = new OncoScanInputParameters(
                CurrentAnalysisType.ArrayType,
                CurrentAnalysisType.Value,
                workflowName, 
                transmiss.LibraryPath,
                CurrentAnalysisType.DbName,
                transmiss.AWConfigurationFullName,
                transmiss.SystemConfigurationFullName,
                transmiss.AWUserSettingFullName,

                this.CurrentAnnotationDatabase.Value,
                CurrentRefModelFile.Value,

                CurrentSomaticMutationRefModelFile.Value, 
                CurrentSomaticMutationThresholdFile, 

                Table, OutputFolder, AnalysisSuffix, inputParameterOptions
                );

            // Final setup
            workflowParameters.UserSettingsFile = transmiss.UserSettingsFilePath;

            // Attached before AppendAnalysisInfo so the appended entry already carries the full
            // workflow parameters.
            analysisInfo.ModuleInfo.WorkflowInputParameters = workflowParameters;

            // Append analysis info
            if (analysisInfoCollections.AppendAnalysisInfo(analysisInfo))
            {
                // anytime a default is set it should be the newest just submitted
                GettingLatestUserSetting();

                // Reuses the analysis type reset after a successful append. This clears the model
                // selection, suffix and output folder and builds a fresh sample table for the next
                // run.
                OnAnalysisTypeChanged();
                // Notifies other modules that a task was submitted, naming the dashboard module as
                // content.
                EventAggregator.GetEvent<ResponseEvent>().Publish(new TransferEventArgs
                {
                    ModuleName = "AnalysisSetupModule",
                    TransType = TransferType.C2AsubmitTask,
                    SendContent = "WorkflowDashboardModule"
                });
                return true;
            }

            // Reached only when appending the analysis info fails; the form keeps its values so
            // the user can retry.
            return false;
        }

        /* This method checks to make sure the dropdowns c_file and som_file are populated and don't mismatch
         * in regards to the product build, check GUIDs of both files to give a warning if they don't match
         */
        private bool AnalysisFilesAreOK()
        {
            // Checks run in a fixed order and the first failure shows one dialog and returns
            // false. Only the GUID mismatch can be overridden by answering Yes.
            string warningMessage = string.Empty;
            // first check that dropdowns are populated
            if (CurrentRefModelFile == null)
            {
                IMessageBoxService messageBoxError = _messageBox.New();
                string readerror = OncoScanResource.RefModelFileIsNull;
                // When both selections are missing, both messages are joined into a single error.
                if (CurrentSomaticMutationRefModelFile == null)
                {
                    readerror = readerror + "\n\n\r" + OncoScanResource.SomaticMutationRefModelFileIsNull;
                }
                messageBoxError.ShowError(readerror);
                return false;
            }
            if (CurrentSomaticMutationRefModelFile == null)
            {
                IMessageBoxService messageBoxError = _messageBox.New();                               
                messageBoxError.ShowError(OncoScanResource.SomaticMutationRefModelFileIsNull);
                return false;
            }

            // Compares the two annotation file strings exactly, so the same file written with
            // different paths or casing counts as a mismatch.
            if (CurrentRefModelFile.AnnotationFile != CurrentSomaticMutationRefModelFile.AnnotationFile)
            {
                warningMessage = string.Format(OncoScanResource.RefModelFilesAnnotationFileMismatch, CurrentRefModelFile.Name, CurrentRefModelFile.AnnotationFile, CurrentSomaticMutationRefModelFile.Name, CurrentSomaticMutationRefModelFile.AnnotationFile);
                IMessageBoxService messageBoxError = _messageBox.New();
                messageBoxError.ShowError(warningMessage);
                return false;
            }

            if (CurrentRefModelFile.AnalysisGuid != CurrentSomaticMutationRefModelFile.AnalysisGuid)
            {
                warningMessage = OncoScanResource.RefModelFilesDoNotMatchWarning;                
                IMessageBoxService messageBoxQuestion = _messageBox.New();
                messageBoxQuestion.ShowOkCancel(warningMessage, CustomDialogIcons.Question);
                if (messageBoxQuestion.DialogState != DialogState.Yes)
                    return false;
            }

            // The threshold file is checked last, so a missing threshold is only reported once
            // both model files agree.
            if (String.IsNullOrEmpty(CurrentSomaticMutationThresholdFile))
            {
                warningMessage = OncoScanResource.NoSomThresholdFile;
                IMessageBoxService messageBoxError = _messageBox.New();
                messageBoxError.ShowError(warningMessage);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each test runs only while canSubmit is still true, so the reason passed on is the first
        /// failing one. Example: with no analysis type and an empty output folder, the reason is
        /// AnalysisTypeIsNull. Model file pairing and the threshold file are checked at submit
        /// time, not here.
        /// </summary>
        private void VerifySubmitEnabled()
        {
            var canSubmit = true;
            var whyNotCanSubmit = string.Empty;

            if (canSubmit && CurrentAnalysisType == null)
            {
                whyNotCanSubmit = OncoScanResource.AnalysisTypeIsNull;
                canSubmit = false;
            }

            // Within this class a non-null annotation database is only set after a reference model
            // was assigned, so this test also demands a selected reference model.
            if (canSubmit && CurrentAnnotationDatabase == null)
            {
                whyNotCanSubmit = OncoScanResource.AnnotationDatabaseIsNull;
                canSubmit = false;
            }


            if (canSubmit && string.IsNullOrEmpty(OutputFolder))
            {
                whyNotCanSubmit = OncoScanResource.OutputFolderIsNull;
                canSubmit = false;
            }

            // The empty-table test applies only once a sample table view model exists; before that
            // the missing analysis type already blocks submit.
            if (canSubmit && CelFileSelectionVM != null)
            {
                var celFileSelectionVM = CelFileSelectionVM as CelFileSelectionTableViewModel;

                if (celFileSelectionVM != null && celFileSelectionVM.Rows.Count == 0)
                {
                    whyNotCanSubmit = OncoScanResource.NoCELFiles;
                    canSubmit = false;
                }
            }

            SetCanSubmit(canSubmit, whyNotCanSubmit);
        }

        #endregion


        #region properties

        /// <summary>
        /// The setter does not recheck submit; the CurrentRefModelFile setter calls
        /// VerifySubmitEnabled itself after changing this value.
        /// </summary>
        public AnnotationDatabase CurrentAnnotationDatabase
        {
            get { return _currentAnnotationDatabase; }
            set
            {
                _currentAnnotationDatabase = value;
                OnPropertyChanged("CurrentAnnotationDatabase");
            }
        }

        /// <summary>
        /// Equal values return early to avoid repeated notifications. Any real change, including
        /// clearing to empty from VerifyNewOutputFolder, rechecks whether submit is allowed.
        /// </summary>
        public string OutputFolder
        {
            get { return _outputFolderProperty.Value; }
            set
            {
                if (_outputFolderProperty.Value == value)
                    return;
                _outputFolderProperty.Value = value;
                OnPropertyChanged("OutputFolder");
                VerifySubmitEnabled();
            }
        }

        /// <summary>
        /// Leading and trailing spaces are trimmed before storing. The equality test runs on the
        /// untrimmed value, so " x" after "x" stores "x" again and raises a notification. The
        /// sample table view model sees the same value through the shared property.
        /// </summary>
        public string AnalysisSuffix
        {
            get { return _suffixProperty.Value; }
            set
            {
                if (value == _suffixProperty.Value)
                    return;

                if (value != null)
                    value = value.Trim();

                _suffixProperty.Value = value;
                OnPropertyChanged("AnalysisSuffix");
            }
        }
        
        /// <summary>
        /// The raw text is kept in the recentering object and sent unchanged as the "tuscanValue"
        /// parameter when recentering is on.
        /// </summary>
        public string TuscanRecenter
        {
            get { return recenter.TuscanValue; }
            set
            {
                if (value == recenter.TuscanValue)
                    return;
                // the set value could be '' or number, we won't know until the control loses focus, then we check NumbersOnly().
                // We can't prevent or check the value until textbox loses focus 
                recenter.TuscanValue = value;
                OnPropertyChanged("TuscanRecenter");
            }

        }

        /// <summary>
        /// Kept in the recentering object; the submitted "customValue" comes from
        /// GetCustomValueForAnalysis rather than from this text directly.
        /// </summary>
        public string CustomRecenter
        {
            get { return recenter.CustomValue; }
            set
            {
                if (value == recenter.CustomValue)
                    return;

                recenter.CustomValue = value;
                OnPropertyChanged("CustomRecenter");
            }
        }
        

        /// <summary>
        /// Only set to Visible in OnAnalysisTypeChanged; the recentering controls are hidden there
        /// by collapsing grid row 4 to zero height.
        /// </summary>
        public Visibility ShowRecentering
        {
            get { return _showRecentering.Value; }
        }

        /// <summary>
        /// Every assignment, even of the same value, reinitializes the recentering values. It also
        /// notifies the Tuscan and custom properties because their getters read from that object.
        /// </summary>
        public bool UseRecentering
        {
            get
            {
                return _useRecentering;
            }
            set
            {
                _useRecentering = value;
                recenter.InitValues(_useRecentering);
                OnPropertyChanged("UseRecentering", "CustomRecenter", "TuscanRecenter");                
            }
        }
        

        /// <summary>
        /// Raises a notification only when the value actually changes.
        /// </summary>
        public bool IsEnableExport
        {
            get { return _isEnableExport; }
            set
            {
                if (value != _isEnableExport)
                {
                    _isEnableExport = value;
                    OnPropertyChanged("IsEnableExport");
                }
            }
        }

        /// <summary>
        /// Exposed as object, so callers here cast it back; it is null while no analysis type is
        /// loaded.
        /// </summary>
        public object CelFileSelectionVM
        {
            get { return _celFileSelectionVM; } 
        }

        #endregion

        #region command functions

        /// <summary>
        /// Opens a folder picker rooted at the configured results path, which is also its only
        /// special folder. A cancelled or empty choice leaves the current output folder untouched.
        /// </summary>
        private void OutputFolderCommandFunction()
        {
            var dialog = Container.Resolve<IIxmelorAnalysisSelectLocationService>().New();
            dialog.ShowEnableOtherLocations = false;
            dialog.EnableInputBox = true;

            var initialFolder = SystemConfiguration.OutputResultsPath;

            dialog.InitialDirectory = initialFolder;

            dialog.SpecialFolders = new List<string>
            {
                initialFolder
            };

            dialog.ShowModalDialog(null);
            var folder = dialog.FileName;

            if (string.IsNullOrEmpty(folder))
                return;

            OutputFolder = folder;
        }

        /// <summary>
        /// Lets the user pick one file matching the threshold-file filter, starting in the library
        /// path. The chosen path is stored in full, and the view shows only its file name.
        /// </summary>
        private void SomaticMutationCommandFunction()
        {
            const string extAllowed = "som_thresh.txt";
            var openFileDialog = Container.Resolve<IIxmelorAnalysisOpenFileServiceAddSourceDialog>().New();
            
            openFileDialog.AddExtension(extAllowed, new[] { extAllowed});
            openFileDialog.Multiselect = false;
            openFileDialog.DefaultFilter = extAllowed;
            openFileDialog.CurrentSelectedFilter = extAllowed;
            openFileDialog.ArrayTypeFilter = null;
            openFileDialog.ShowEnableOtherLocations = false;

            var initialDirectory = Container.Resolve<IIxmelorTransmiss>().LibraryPath;
            openFileDialog.InitialDirectory = initialDirectory;                        

            var special = new List<string>();
            // A blank library path is not offered as a special folder, leaving the list empty.
            if (!string.IsNullOrWhiteSpace(initialDirectory))
                special.Add(initialDirectory);

            // The comparison with true also treats a null dialog result as a cancel. At least one
            // returned file name is required before the single FileName is used.
            if (openFileDialog.ShowModalDialog(special) == true &&
                openFileDialog.FileNames != null && openFileDialog.FileNames.Length > 0)
            {

                if (openFileDialog.FileName != null)
                    CurrentSomaticMutationThresholdFile = openFileDialog.FileName;
            }
        }

        #endregion

        #region event hander

        /// <summary>
        /// A configuration change resets the output folder to the configured results path, which
        /// also rechecks submit.
        /// </summary>
        protected override void OnSystemConfigurationChanged(TransferEventArgs transArgs)
        {
            OutputFolder = SystemConfiguration.OutputResultsPath;
        }

        /// <summary>
        /// A new library path changes which model files exist, so the full analysis type reset runs
        /// to reload collections and user settings.
        /// </summary>
        protected override void OnLibraryPathChanged()
        {
            base.OnLibraryPathChanged();
            OnAnalysisTypeChanged();
        }

        #endregion

        #region AnalysisType changed

        /// <summary>
        /// Order matters: the old selection and table view model are cleared before the new
        /// collections load. User settings are applied after loading so their lookups can match,
        /// and auto-selection runs last to fill what settings left empty.
        /// </summary>
        protected override void OnAnalysisTypeChanged()
        {
            base.OnAnalysisTypeChanged();
            try
            {
                // Setting null also clears the annotation database through the setter, so submit
                // stays blocked until a model is chosen again.
                CurrentRefModelFile = null;
                AnalysisSuffix = string.Empty;
                OutputFolder = SystemConfiguration.OutputResultsPath;

                // The previous table view model is disposed before it is replaced.
                if (_celFileSelectionVM != null)
                {
                    _celFileSelectionVM.Dispose();
                    _celFileSelectionVM = null;
                }

                if (CurrentAnalysisType != null)
                {
                    // Receives the OnRowsChanged callback and the shared suffix property, tying
                    // its row count and suffix to this form.
                    _celFileSelectionVM = new CelFileSelectionTableViewModel(
                        Table,
                        Container.Resolve<IIxmelorAnalysisOpenFileServiceAddSourceDialog>(),
                        Container.Resolve<IIxmelorSaveFileDialogService>(),
                        Container.Resolve<IMessageBoxService>(),
                        Logger,
                        CurrentAnalysisType.ArrayType,
                        Container.Resolve<ISystemConfigurationInfo>(),
                        OnRowsChanged,
                        _suffixProperty);                    

                    RefModelCollection = _analysisData.RefModelFileCollection(CurrentAnalysisType.ArrayType, CurrentAnalysisType.NAVersion, "CN");
                    SomaticMutationRefModelCollection = _analysisData.RefModelFileCollection(CurrentAnalysisType.ArrayType, CurrentAnalysisType.NAVersion, "SOM");

                    LoadUserSettings();

                    // Auto-selects only when settings restored nothing and exactly one model
                    // exists. Example: a collection of one item selects it and triggers its
                    // annotation lookup; two items select nothing.
                    if (CurrentRefModelFile == null && RefModelCollection != null && RefModelCollection.Count() == 1)
                    {
                        CurrentRefModelFile = RefModelCollection.First();
                    }

                    // The somatic model is paired through the same AnalysisGuid that
                    // AnalysisFilesAreOK compares, so an auto-paired selection passes that check.
                    if (CurrentSomaticMutationRefModelFile == null && CurrentRefModelFile != null)
                    {
                        CurrentSomaticMutationRefModelFile = SomaticMutationRefModelCollection.FirstOrDefault(
                            s => s.AnalysisGuid == CurrentRefModelFile.AnalysisGuid);
                    }

                    // Grid row 4 is sized to its content when the recentering test passes for this
                    // database name, and collapsed to zero height otherwise.
                    if (recenter.IsRecenteringAvailable(CurrentAnalysisType.DbName))
                    {
                        _showRecentering.Value = Visibility.Visible;
                        _view.gridSetup.RowDefinitions[4].Height = GridLength.Auto;
                    }
                    else
                        _view.gridSetup.RowDefinitions[4].Height = new GridLength(0);
                       
                    OnPropertyChanged("ShowRecentering");
                    // Resets the recentering checkbox and values for each newly loaded analysis
                    // type.
                    UseRecentering = false;
                }

                VerifySubmitEnabled();
            }
            catch (Exception e)
            {
                // Failures here are only logged; no dialog is shown, and the form keeps whatever
                // state was reached before the exception.
                string message = String.Format(IxmelorResource.LogFormat, MethodBase.GetCurrentMethod().Name, e.Message, e.Source, e.StackTrace);
                Logger.Write(message, Category.Exception, Severity.Error);
            }
            // Placed after the try block so the enable flags and the table reference are refreshed
            // even when loading failed.
            OnPropertyChanged("IsSomaticMutationSelectionEnabled", "IsRefModelSelectionEnabled", "CelFileSelectionVM");
          
        }

        /// <summary>
        /// This method reads user setting file, look for workflow for this array and returns the values
        /// </summary>
        private void LoadUserSettings()
        {
            UtilityHelper.Sleep(50); // small delay to allow file to be saved and closed

            // attempt to auto populate the selections based on last workflow ran
            using (IUserSettingIO userSetting = new UserSettingSupportXML())
            {

                // Settings are looked up by array type plus the file name of the database name, so
                // a moved database with the same file name still matches.
                userSetting.ConfigurationFile = _transmiss.UserSettingsFilePath;
                var userSettingsUtils =   Container.Resolve<IUserSettingsUtils>();            

                UserSetting oSetting = userSetting.GetSettingsForArrayAndWorkflow(CurrentAnalysisType.ArrayType,
                    Path.GetFileName(CurrentAnalysisType.DbName));
                if (oSetting != null && oSetting.Settings != null)
                {
                    string referenceModelFile = string.Empty;

                    string somaticMutation = string.Empty;
                    string somaticMutationThresholdFile = string.Empty;
                    string messages = null;
                    // Each stored value is taken relative to the library path. Files that exist
                    // are selected; missing ones are appended to messages. Since null concatenates
                    // as empty, two missing files give "\nA\nB".
                    foreach (var item in oSetting.Settings)
                    {                        
                        if (item.Key == IxmelorResource.UserSettingReferenceModelFileKey)
                        {
                            // Reference Model File
                            referenceModelFile = Path.Combine(_transmiss.LibraryPath, item.Value);
                            if (File.Exists(referenceModelFile))
                            {
                                // The match is on the model's full path value; an existing file
                                // absent from the collection sets the selection to null. Assigning
                                // a value runs the annotation lookup, which can show its own
                                // warning.
                                CurrentRefModelFile = RefModelCollection?.FirstOrDefault(a => a.Value == referenceModelFile);
                            }
                            else
                            {
                                messages += "\n" + item.Value;
                            }
                        }
                        else if (item.Key == IxmelorResource.UserSettingSomaticMutationRefModelFileKey)
                        {
                            // Somatic Mutation Reference model file
                            somaticMutation = Path.Combine(_transmiss.LibraryPath, item.Value);
                            if (File.Exists(somaticMutation))
                            {
                                CurrentSomaticMutationRefModelFile = SomaticMutationRefModelCollection?.FirstOrDefault(s => s.Value == somaticMutation);
                            }
                            else
                            {
                                messages += "\n" + item.Value;
                            }
                        }
                        else if (item.Key == IxmelorResource.UserSettingSomaticMutationThresholdFileKey)
                        {
                            // Somatic Mutation Threshold file
                            somaticMutationThresholdFile = Path.Combine(_transmiss.LibraryPath, item.Value);
                            if (File.Exists(somaticMutationThresholdFile))
                            {
                                CurrentSomaticMutationThresholdFile = somaticMutationThresholdFile;
                            }
                            else
                            {
                                messages += "\n" + item.Value;
                            }
                        }                        
                    }

                    // All missing files are reported together in one error dialog that also names
                    // the library path.
                    if (!string.IsNullOrWhiteSpace(messages))
                    {
                        IMessageBoxService messageBoxError = _messageBox.New();
                        messageBoxError.ShowError(string.Format(OncoScanResource.LastUsedFilesMissing, _transmiss.LibraryPath, messages));
                    }

                }
            }
        }


        /// <summary>
        /// used to check messages broadcast to screen and verify the output folder of this module
        /// </summary>
        /// <param name="transArgs"></param>
        protected override void OnConfigurationCheck(TransferEventArgs transArgs)
        {
            // Only "Clear" content starts the folder check, which runs on a separate thread.
            if (transArgs.SendContent.ToString().Equals("Clear"))
            {
                // The worker thread does not touch the view directly; every cursor and property
                // change it makes goes through Dispatcher.Invoke.
                var threadCheck = new Thread(VerifyNewOutputFolder) { Priority = ThreadPriority.Normal };
                threadCheck.Start();
            }
        }

        /// <summary>
        /// Handles two messages: a request for this form's pair settings, answered with a snapshot
        /// of folder, array type, suffix and a cloned table, and a returned snapshot applied only
        /// if it fits this form.
        /// </summary>
        protected override void OnKeepPairListEvent(TransferEventArgs transArgs)
        {
            if (transArgs.TransType.Equals(TransferType.C2APullData))
            {
                if (transArgs.SendContent.ToString().Equals("KeepPair"))
                {                    
                    var pairParameter = new PairParameter();
                    pairParameter.OutputFolder = OutputFolder;
                    
                    pairParameter.ArrayType = CurrentAnalysisType.ArrayType;
                    pairParameter.AnalysisSuffix = AnalysisSuffix;
                    pairParameter.Table = Table.Clone();

                    EventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs
                    {
                        TransType = TransferType.A2CPublishData,
                        SendContent = pairParameter
                    });
                }
            }
            else if (transArgs.TransType.Equals(TransferType.C2AbackPairParameter))
            {
                var pairParameter = transArgs.SendContent as PairParameter;

                // A returned snapshot is applied only if its table is an InputTable with the same
                // array type as the current one and the same columns as the current table.
                if (pairParameter != null && pairParameter.Table is InputTable && pairParameter.ArrayType.Equals(CurrentAnalysisType.ArrayType) &&
                    HaveSameItems(((InputTable)pairParameter.Table).Columns, Table.Columns))
                {
                    AnalysisSuffix = pairParameter.AnalysisSuffix;
                    OutputFolder = pairParameter.OutputFolder;
                    // After the table rows are replaced, an AnotherKeepPairChange event tells
                    // other listeners that the pair data changed.
                    if (CelFileSelectionVM is CelFileSelectionTableViewModel)
                        ((CelFileSelectionTableViewModel)CelFileSelectionVM).UpdateTable((InputTable)pairParameter.Table);
                    EventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs
                    {
                        TransType = TransferType.AnotherKeepPairChange                        
                    });
                }
            }
        }


        /// <summary>
        /// thread checks that the folder exists for an output folder
        /// </summary>
        private void VerifyNewOutputFolder()
        {
            // Shows a wait cursor while checking. If the folder does not exist, or the read/write
            // access call returns false, the output folder is cleared and submit becomes disabled.
            // The cursor is then restored.
            Application.Current.Dispatcher.Invoke(new Action(() => _view.Cursor = Cursors.Wait));

            if (!Directory.Exists(OutputFolder))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    OutputFolder = string.Empty;
                }));
            }
            else
            {
                if (!UtilitiesHelper.AddUserDirectoryReadWriteOnlyAccess(OutputFolder))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        OutputFolder = string.Empty;
                    }));
                }
            }

            Application.Current.Dispatcher.Invoke(new Action(() => _view.Cursor = Cursors.Arrow));
        }


        /// <summary>
        /// need to call this method after a run was submitted
        /// </summary>
        private void GettingLatestUserSetting()
        {
            // Makes the latest workflow for this array type the default. The array type, analysis
            // type and NA version are updated only when a setting was returned.
            var userSettingsUtils = Container.Resolve<IUserSettingsUtils>();

            UserSetting newUserSetting;
            var latestWorkflow = userSettingsUtils.GetLatestWorkflowForArray(Container, CurrentAnalysisType.ArrayType, out newUserSetting);            
            if (newUserSetting != null)
            {
                _analysisData.DefaultArrayType = newUserSetting.ArrayType;
                _analysisData.DefaultAnalysisType = newUserSetting.AnalysisType;
                _analysisData.DefaultNAVersion = UtilitiesHelper.GetNAVersion(latestWorkflow);
            }
        }
        #endregion
        #region delegate

        private delegate void InvokeDelegate(string callBackStatus);

        /// <summary>
        /// Shows the callback status text as a warning in a new message box.
        /// </summary>
        private void ExecuteCallBack(string callBackStatus)
        {
            var messageBoxService = Container.Resolve<IMessageBoxService>().New();
            messageBoxService.ShowWarning(callBackStatus);
        }

        #endregion

        /// <summary>
        /// Disposes the table view model and clears the field before base disposal, so a second
        /// call will not dispose it again.
        /// </summary>
        protected override void OnDispose()
        {
            if(_celFileSelectionVM != null)
                _celFileSelectionVM.Dispose();
            _celFileSelectionVM = null;
            
            base.OnDispose();
        }
    }
}
