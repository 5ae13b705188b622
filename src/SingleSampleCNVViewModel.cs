/*
 * Backs the single-sample copy-number setup screen: it builds its own view, binds that view to
 * itself, and takes its services from the Unity container. Each change of analysis type resets the
 * screen. It rebuilds the CEL file selection table model, loads the "CN" reference model files and
 * the user's last settings, and shows or collapses the recentering controls. Picking a reference
 * model looks up its one matching annotation database. VerifySubmitEnabled runs again after every
 * change that affects submission. OnSubmit checks the inputs, settles clashing result file names,
 * packs the parameters into the analysis info and publishes a hand-off event. KeepPairListEvent
 * messages let another screen copy or restore the current setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection;
using Zensaro.Common.Data.Configurations;
using Zensaro.Core.Common;
using Zensaro.WorkflowFramework;

using Microsoft.Practices.Prism.Events;
using Unity;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis
{
    class SingleSampleCNVViewModel : OncoWorkflowViewModel
    {
        private readonly SingleSampleCNVView _view;
        private readonly IAnalysisData _analysisData;
        /// <summary>
        /// Set in the constructor and read by LoadUserSettings for the settings file and library
        /// paths; OnSubmit resolves the service again instead of using this field.
        /// </summary>
        private readonly IIxmelorTransmiss _transmiss = null;

        private readonly string[] _outputFiles = new string[] { IxmelorResource.ARRSearchPattern, IxmelorResource.AuditSearchPattern, IxmelorResource.LogSearchPattern, IxmelorResource.MD5SearchPattern };

        private IMessageBoxService _messageBox = null;

        private IEnumerable<RefModelFile> _refModelCollection;
        private RefModelFile _currentRefModelFile;
        private AnnotationDatabase _currentAnnotationDatabase;
        private bool _useRecentering;

        /// <summary>
        /// Starts as the record-count text for zero rows and is replaced by OnRowsChanged whenever
        /// the table's rows change.
        /// </summary>
        private string _selectFilesRecords = string.Format(IxmelorResource.TotalRecords, 0);

        private readonly ViewProperty<string> _outputFolderProperty = new ViewProperty<string>(string.Empty);
        /// <summary>
        /// This holder is also handed to CelFileSelectionTableViewModel, so the table model and
        /// AnalysisSuffix read and write the same suffix value.
        /// </summary>
        private readonly ViewProperty<string> _suffixProperty = new ViewProperty<string>(string.Empty);
        /// <summary>
        /// Holds the Tuscan and custom recentering values that TuscanRecenter and CustomRecenter
        /// read and write; OnSubmit also uses it to validate the selections and name the
        /// recentering analysis.
        /// </summary>
        private OncoRecentering recenter = new OncoRecentering();

        /// <summary>
        /// Set to Visible only in OnAnalysisTypeChanged; hiding is done by collapsing the grid row,
        /// not by changing this value.
        /// </summary>
        private readonly ViewProperty<Visibility> _showRecentering = new ViewProperty<Visibility>();

        /// <summary>
        /// Exists only while an analysis type is selected; it is disposed and replaced on every
        /// type change and disposed again in OnDispose.
        /// </summary>
        private CelFileSelectionTableViewModel _celFileSelectionVM = null;
        private bool _isEnableExport = true;

        /// <summary>
        /// The view is created here with this object as its DataContext, so every binding on the
        /// screen resolves against this view model.
        /// </summary>
        public SingleSampleCNVViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            _view = new SingleSampleCNVView();
            _view.DataContext = this;
            OutputFolderCommand = new GenericCommand(OutputFolderCommandFunction);

            // The OutputFolder setter re-checks submission only when the value changes. If the
            // configured path equals the initial empty string it returns early, which is why
            // VerifySubmitEnabled is called again at the end.
            OutputFolder = this.SystemConfiguration.OutputResultsPath;
            _transmiss = Container.Resolve<IIxmelorTransmiss>();
            _analysisData = Container.Resolve<IAnalysisData>();
            _messageBox = Container.Resolve<IMessageBoxService>();
            VerifySubmitEnabled();
        }

        public override object View
        {
            get { return _view; }
        }

        public ICommand OutputFolderCommand { get; private set; }
        public ICommand SomaticMutationCommand { get; private set; }

        #region bind to view

        public IEnumerable<RefModelFile> RefModelCollection
        {
            get { return _refModelCollection; }
            set
            {
                _refModelCollection = value;
                OnPropertyChanged("RefModelCollection");
            }
        }

        /// <summary>
        /// Computed on each read; OnAnalysisTypeChanged raises its change notification, since
        /// nothing else does.
        /// </summary>
        public bool IsRefModelSelectionEnabled
        {
            get
            {
                return CurrentAnalysisType != null;
            }
        }

        /// <summary>
        /// Setting a model first clears CurrentAnnotationDatabase, so any failure below leaves no
        /// database and submission disabled. Exactly one database must match the model's annotation
        /// file name, array type (Category) and NAVersion. None or several raise a
        /// WarningException. Every exception is logged, but only an exception whose exact type is
        /// WarningException is shown to the user; subclasses are only logged. The change
        /// notification is raised in finally, so it fires even on the early null return.
        /// </summary>
        public RefModelFile CurrentRefModelFile
        {
            get { return _currentRefModelFile; }
            set
            {
                try
                {
                    _currentRefModelFile = value;

                    this.CurrentAnnotationDatabase = null;

                    if (_currentRefModelFile == null)
                    {
                        this.VerifySubmitEnabled();
                        return;
                    }

                    var annoFile = _currentRefModelFile.AnnotationFile;
                    // Fails for an empty path and for a path whose file-name part is empty, such
                    // as one ending in a separator; otherwise annoFile is reassigned to the bare
                    // file name that the query compares against.
                    if (string.IsNullOrEmpty(annoFile) || string.IsNullOrEmpty(annoFile = Path.GetFileName(annoFile)))
                        throw new WarningException(OncoScanResource.MessageBadAnnotationFile);

                    var adatabaseCol = _analysisData.AnnotationDatabaseCollection();
                    var adatabaseColQuery =
                        from a in adatabaseCol
                        where a.Name == annoFile && a.Category == _currentRefModelFile.ArrayType && a.NAVersion == _currentRefModelFile.NAVersion
                        select a;

                    if (!adatabaseColQuery.Any())
                    {
                        throw new WarningException(string.Format(OncoScanResource.MissingRequiredAnnotationFile, CurrentRefModelFile.AnnotationFile, Path.GetFileName(_currentRefModelFile.Name)));
                    }

                    if (adatabaseColQuery.Count() > 1)
                    {
                        throw new WarningException(OncoScanResource.UnabletoReadAnnotFileName);
                    }

                    this.CurrentAnnotationDatabase = adatabaseColQuery.FirstOrDefault();                   

                    VerifySubmitEnabled();
                }
                catch (Exception ex)
                {
                    string str = string.Format(IxmelorResource.LogFormat, MethodBase.GetCurrentMethod().Name, ex.Message, ex.Source, ex.StackTrace);
                    this.Logger.Write(str, Category.Exception, Severity.High);
                    // An exact type match is used, so a subclass of WarningException is logged but
                    // produces no dialog.
                    if (ex.GetType() == typeof(WarningException))
                    {
                        var messageBox = this.Container.Resolve<IMessageBoxService>().New();
                        messageBox.ShowWarning(ex.Message);
                    }
                    VerifySubmitEnabled();
                }
                finally
                {
                    OnPropertyChanged("CurrentRefModelFile");
                }
            }
        }

        public string SelectFilesRecords
        {
            get
            {
                return _selectFilesRecords;
            }
            private set
            {
                _selectFilesRecords = value;
                OnPropertyChanged("SelectFilesRecords");
            }
        }

        /// <summary>
        /// Passed as the row-change callback to CelFileSelectionTableViewModel. With 3 rows the
        /// text becomes TotalRecords formatted with 3; re-verifying then lets an empty table
        /// disable submission.
        /// </summary>
        private void OnRowsChanged()
        {
            var cfsvm = CelFileSelectionVM as CelFileSelectionTableViewModel;
            if (cfsvm != null)
                SelectFilesRecords = string.Format(IxmelorResource.TotalRecords, cfsvm.Rows.Count);

            VerifySubmitEnabled();
        }

        #endregion //bind to view

        /// <summary>
        /// Returning false aborts the submission. The message is set only when a result file name
        /// is blank; every other stop shows its own dialog and leaves the message null. The
        /// confirmation and validation steps run in order, and the first one that fails ends the
        /// call.
        /// </summary>
        protected override bool OnSubmit(string workflowName, IAnalysisInfo analysisInfo, out string message)
        {
            message = null;
            if (_celFileSelectionVM.HasChangedSinceAutoGeneratingNames)
            {
                var dialog = _messageBox.New();
                dialog.ShowOkCancel(OncoScanResource.GeneratedChanged, CustomDialogIcons.Warning);
                if (dialog.DialogState != DialogState.Yes)
                {
                    return false;
                }
            }
           
            if (this.CurrentRefModelFile == null)
            {
                var dialog = _messageBox.New();
                dialog.ShowError(OncoScanResource.RefModelFileIsNull);
                return false;
            }

            // The analysis name picks the primary result column below and is sent as the
            // "analysis" parameter; with recentering it becomes recenter.RECENTER_ANALYSIS, so a
            // different column is used.
            string analysis = "SSA";

            if (_useRecentering)
            {
                var validationErrorMessages = string.Empty;
                // With recentering on and more than one row, the user must answer Yes to go on.
                if ( Table.Rows.Count() > 1 )
                {
                    var dialog = _messageBox.New();
                    dialog.ShowOkCancel(OncoScanResource.RecenterMoreThanSample, CustomDialogIcons.Warning);
                    if (dialog.DialogState != DialogState.Yes)
                    {
                        return false;
                    }   
                }

                // Validation writes any problems into the string passed by ref; a non-empty result
                // shows them as an error and stops the submission.
                recenter.ValidateAdjustmentSelections(ref validationErrorMessages);
                if (!string.IsNullOrEmpty(validationErrorMessages))
                {
                    var dialog = _messageBox.New();
                    dialog.ShowError(validationErrorMessages);
                    return false;
                }

                analysis = recenter.RECENTER_ANALYSIS;
            }

            // Exactly the required, non-optional primary result column for the chosen analysis is
            // taken; First throws if the table has no such column.
            var primaryResultColumn = Table.Columns.First(c => c.ColumnType == ColumnType.Result && c.IsPrimaryResult && !c.IsOptional && c.Analysis == analysis);


            // Every row needs a non-blank result file name before anything is written.
            if (Table.Rows.Any(r => string.IsNullOrWhiteSpace(r[primaryResultColumn])))
            {
                message = OncoScanResource.SpecifyResultFileName;
                return false;
            }

            var aics = Container.Resolve<IAnalysisInfoCollections>();
            // The list keeps table row order, so an index in suggestedFileNames points at the same
            // entry here and in Table.Rows.
            var resultFileNames = Table.Rows.Select(r => new Tuple<string, string[]>(r[primaryResultColumn], primaryResultColumn.Extensions)).ToList();

            List<KeyValuePair<int, string>> suggestedFileNames;
            // When this returns true, the suggested names are listed next to the originals. On Yes
            // they overwrite the table cells; on anything else the submission is cancelled.
            if (WorkflowUtilities.VerifyResultFileNames(resultFileNames, out suggestedFileNames, OutputFolder, this.Container))
            {
                var dialog = Container.Resolve<IValidatorMessageBoxService>().ValidatorNew();
                dialog.ColumnNames = new Tuple<string, string>("Original Result File Name", "New Result File Name");
                dialog.ColumnValues = suggestedFileNames.Select(kvp => new Tuple<string, string>(resultFileNames[kvp.Key].Item1, kvp.Value)).ToList();
                dialog.ShowValidatorOkCancel(OncoScanResource.ResultFilesExistMsg, CustomDialogIcons.Warning);
                if (dialog.DialogState != DialogState.Yes)
                {
                    return false;
                }
                foreach (var kvp in suggestedFileNames)
                {
                    // For example, a suggestion (2, "name_1") writes "name_1" into row 2's primary
                    // result cell.
                    Table.Rows[kvp.Key][primaryResultColumn] = kvp.Value;
                }
            }

            
            var transmiss = Container.Resolve<IIxmelorTransmiss>();
            // The same four keys are always sent. Without recentering, "recenter" is "false" and
            // both values are "0.0". With recentering, the Tuscan value comes from TuscanRecenter
            // and the custom value from recenter.GetCustomValueForAnalysis rather than
            // CustomRecenter.
            var optParameters = new Dictionary<string, string>();
            optParameters.Add("analysis", analysis);

            
            if (_useRecentering)
            {
                optParameters.Add("recenter", "true");
                optParameters.Add("tuscanValue", TuscanRecenter );
                optParameters.Add("customValue", recenter.GetCustomValueForAnalysis() );
            }
            else
            {
                optParameters.Add("recenter", "false");
                optParameters.Add("tuscanValue", "0.0");
                optParameters.Add("customValue", "0.0");               
            }

            // The pairing and contrast file arguments are empty for this single-sample workflow;
            // the user settings file path is set through the initializer.
            var wInputParameters = new OncoScanInputParameters(CurrentAnalysisType.ArrayType,
                                                    CurrentAnalysisType.Value,
                                                    workflowName,
                                                    transmiss.LibraryPath,
                                                    this.CurrentAnalysisType.DbName,
                                                    transmiss.AWConfigurationFullName,
                                                    transmiss.SystemConfigurationFullName,
                                                    transmiss.AWUserSettingFullName,
                                                    CurrentAnnotationDatabase.Value,
                                                    CurrentRefModelFile.Value, // Reference Model File
                                                    string.Empty, // Pairing File
                                                    string.Empty, // Contrast File
                                                    Table,
                                                    OutputFolder,
                                                    AnalysisSuffix,
                                                    optParameters) { UserSettingsFile = transmiss.UserSettingsFilePath };
            analysisInfo.ModuleInfo.WorkflowInputParameters = wInputParameters;
            // After a successful append, the latest-used defaults are stored and the screen is
            // reset through OnAnalysisTypeChanged, which clears the model, suffix and table model.
            // Then the hand-off event is published. A failed append returns false with no message.
            if (aics.AppendAnalysisInfo(analysisInfo))
            {
                GettingLatestUserSetting();
                OnAnalysisTypeChanged();

                EventAggregator.GetEvent<ResponseEvent>().Publish(new TransferEventArgs { ModuleName = "AnalysisSetupModule", TransType = TransferType.C2AsubmitTask, SendContent = "WorkflowDashboardModule" });

                return true;
            }
            return false;

           
        }

        
        /// <summary>
        /// The checks run in a fixed order, and only the first failure's reason is reported. For
        /// example, with no analysis type and an empty output folder, only AnalysisTypeIsNull is
        /// passed on. The row check applies only when a table model exists, so a missing one does
        /// not block submission.
        /// </summary>
        private void VerifySubmitEnabled()
        {
            bool canSubmit = true;
            string whyNotCanSubmit = string.Empty;

            if (canSubmit)
            {
                if (this.CurrentAnalysisType == null)
                {
                    whyNotCanSubmit = OncoScanResource.AnalysisTypeIsNull;
                    canSubmit = false;
                }
            }

            if (canSubmit)
            {
                if (this.CurrentAnnotationDatabase == null)
                {
                    whyNotCanSubmit = OncoScanResource.AnnotationDatabaseIsNull;
                    canSubmit = false;
                }
            }

            if (canSubmit)
            {
                if (string.IsNullOrEmpty(OutputFolder))
                {
                    whyNotCanSubmit = OncoScanResource.OutputFolderIsNull;
                    canSubmit = false;
                }
            }

            if (canSubmit)
            {
               
                if (this.CelFileSelectionVM != null)
                {
                    var cfsvm = CelFileSelectionVM as CelFileSelectionTableViewModel;
                    if (cfsvm != null)
                        if (cfsvm.Rows.Count == 0)
                        {
                            whyNotCanSubmit = OncoScanResource.NoCELFiles;
                            canSubmit = false;
                        }
                }
            }

            SetCanSubmit(canSubmit, whyNotCanSubmit);
        }

        /// <summary>
        /// The setter does not re-check submission; callers such as CurrentRefModelFile call
        /// VerifySubmitEnabled themselves.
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
        /// Unchanged values are ignored. Any real change, including clearing to empty, re-checks
        /// submission, and an empty folder disables it.
        /// </summary>
        public string OutputFolder
        {
            get { return _outputFolderProperty.Value; }
            set
            {
                if (_outputFolderProperty.Value == value)
                {
                    return;
                }
                _outputFolderProperty.Value = value;
                OnPropertyChanged("OutputFolder");
                VerifySubmitEnabled();
            }
        }

        /// <summary>
        /// The equality check runs before trimming. If "abc" is stored, setting " abc " passes the
        /// check, is trimmed to "abc", stored and notified again. The suffix is not a submit
        /// condition, so there is no re-check here.
        /// </summary>
        public string AnalysisSuffix
        {
            get { return _suffixProperty.Value; }
            set
            {
                if (value == _suffixProperty.Value)
                {
                    return;
                }

                if (value != null)
                {
                    value = value.Trim();
                }

                _suffixProperty.Value = value;

                OnPropertyChanged("AnalysisSuffix");
            }
        }

        /// <summary>
        /// This is the value OnSubmit sends as "tuscanValue" when recentering is on.
        /// </summary>
        public string TuscanRecenter
        {
            get { return recenter.TuscanValue; }
            set
            {
                if (value == recenter.TuscanValue)
                    return;

                recenter.TuscanValue = value;

                OnPropertyChanged("TuscanRecenter");
            }
        }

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

        public Visibility ShowRecentering
        {
            get { return _showRecentering.Value; }
        }

        /// <summary>
        /// There is no equality guard. Every set calls InitValues on the recentering holder, which
        /// may change both values, so all three bound properties are notified.
        /// </summary>
        public bool UseRecentering
        {
            get { return _useRecentering; }
            set
            {
                _useRecentering = value;

                recenter.InitValues(_useRecentering);

                OnPropertyChanged( new string[] { "UseRecentering", "CustomRecenter", "TuscanRecenter" } );
            }
        }

        #region Export FileName

        /// <summary>
        /// Notifies only on a real change.
        /// </summary>
        public bool IsEnableExport
        {
            get
            {
                return _isEnableExport;
            }
            set
            {
                if (value != _isEnableExport)
                {
                    _isEnableExport = value;
                    OnPropertyChanged("IsEnableExport");
                }
            }
        } 
        #endregion

        /// <summary>
        /// Exposed as object for binding; internal callers cast it back to
        /// CelFileSelectionTableViewModel and skip their work when the cast gives null.
        /// </summary>
        public object CelFileSelectionVM
        {
            get { return _celFileSelectionVM; }
        }

        /// <summary>
        /// Remembers the selected model by Name, reloads the "CN" list and picks the entry with the
        /// same name again. If that name is gone, FirstOrDefault gives null and the selection
        /// clears. Re-assigning runs the annotation lookup in the setter again.
        /// </summary>
        protected override void OnRefModelFileRefreshed(string refModelFilePath)
        {
            if (this.CurrentAnalysisType == null)
            {
                VerifySubmitEnabled();
                return;
            }

            var cnRefModelName = this.CurrentRefModelFile?.Name;
            this.RefModelCollection = _analysisData.RefModelFileCollection(this.CurrentAnalysisType.ArrayType, this.CurrentAnalysisType.NAVersion, "CN");
            if (this.RefModelCollection != null)
            {
                
                this.CurrentRefModelFile = cnRefModelName == null ? null : RefModelCollection.FirstOrDefault(r => r.Name == cnRefModelName);
            }
            else
            {
                this.CurrentRefModelFile = null;
            }

            VerifySubmitEnabled();
        }

        protected override void OnSystemConfigurationChanged(TransferEventArgs transArgs)
        {
            OutputFolder = this.SystemConfiguration.OutputResultsPath;
        }

        /// <summary>
        /// A library path change is handled as a full analysis type change, so every selection is
        /// reset and reloaded.
        /// </summary>
        protected override void OnLibraryPathChanged()
        {
            base.OnLibraryPathChanged();
            OnAnalysisTypeChanged();
        }

        /// <summary>
        /// The order matters. Selections and the folder are reset, and the old table model is
        /// disposed, before a new one is built for the array type. RefModelCollection must be
        /// loaded before LoadUserSettings, which selects from it. If that still leaves no model and
        /// exactly one exists, that one is picked. Exceptions are only logged, and the closing
        /// notifications are raised either way.
        /// </summary>
        protected override void OnAnalysisTypeChanged()
        {
            base.OnAnalysisTypeChanged();
            
            try
            {
                CurrentRefModelFile = null;
                AnalysisSuffix = string.Empty;
                OutputFolder = this.SystemConfiguration.OutputResultsPath;

                if (this._celFileSelectionVM != null)
                {
                    this._celFileSelectionVM.Dispose();
                    this._celFileSelectionVM = null;
                }

                if (this.CurrentAnalysisType != null)
                {
                    this._celFileSelectionVM = new CelFileSelectionTableViewModel(Table, 
                                                                                  this.Container.Resolve<IIxmelorAnalysisOpenFileServiceAddSourceDialog>(), 
                                                                                  this.Container.Resolve<IIxmelorSaveFileDialogService>(),
                                                                                  this.Container.Resolve<IMessageBoxService>(),
                                                                                  this.Logger,
                                                                                  this.CurrentAnalysisType.ArrayType,                                                                                 
                                                                                  this.Container.Resolve<ISystemConfigurationInfo>(),
                                                                                  OnRowsChanged, _suffixProperty);
                    // Load Default Files 

                    this.RefModelCollection = _analysisData.RefModelFileCollection(this.CurrentAnalysisType.ArrayType, this.CurrentAnalysisType.NAVersion, "CN");

                    // Load User Setttings 
                    LoadUserSettings();
                    if (CurrentRefModelFile == null && RefModelCollection != null && RefModelCollection.Count() == 1)
                        CurrentRefModelFile = RefModelCollection.First();

                    // Recentering availability is decided by the workflow's DbName; row 4 of
                    // gridSetup is restored to automatic height when it is available.
                    if (recenter.IsRecenteringAvailable(this.CurrentAnalysisType.DbName) )
                    {
                        _showRecentering.Value = Visibility.Visible;
                        _view.gridSetup.RowDefinitions[4].Height = GridLength.Auto;
                    }
                    else
                    {
                        // Without recentering the row holding those controls is collapsed to zero
                        // height; a later type with recentering sets it back to its size.
                        _view.gridSetup.RowDefinitions[4].Height = new GridLength(0);
                    }

                    // ShowRecentering has no setter, so its change is announced here by hand.
                    OnPropertyChanged("ShowRecentering");

                    // Recentering starts switched off for every newly selected analysis type.
                    UseRecentering = false;
                }

                VerifySubmitEnabled();
            }
            catch (System.Exception ex)
            {
                string str = string.Format(IxmelorResource.LogFormat, MethodBase.GetCurrentMethod().Name, ex.Message, ex.Source, ex.StackTrace);
                this.Logger.Write(str, Category.Exception, Severity.High);
            }

            OnPropertyChanged(new string[] { "IsSomaticMutationSelectionEnabled", "IsRefModelSelectionEnabled", "CelFileSelectionVM" });
        }

        /// <summary>
        /// Reads the saved settings for the current array type and the workflow file name. Only the
        /// reference model key is used; its value is combined with the library path. An existing
        /// file selects the model whose Value equals that full path, or null if none does. A
        /// missing file is added to the list shown in one error dialog. The list starts as null,
        /// and appending gives "\n" followed by the name.
        /// </summary>
        private void LoadUserSettings()
        {
            UtilityHelper.Sleep(50);
            using (IUserSettingIO userSettings = new UserSettingSupportXML())
            {
                userSettings.ConfigurationFile = _transmiss.UserSettingsFilePath;

                Container.Resolve<IUserSettingsUtils>();
                var setting = userSettings.GetSettingsForArrayAndWorkflow(CurrentAnalysisType.ArrayType, Path.GetFileName(CurrentAnalysisType.DbName));
                if (setting != null && setting.Settings != null)
                {
                    string referenceModelFile = string.Empty;
                    string missingFiles = null;
                    foreach (KeyValuePair<string, string> kvp in setting.Settings)
                    {
                        if (kvp.Key == IxmelorResource.UserSettingReferenceModelFileKey)
                        {
                            referenceModelFile = Path.Combine(_transmiss.LibraryPath, kvp.Value);
                            if (File.Exists(referenceModelFile))
                            {
                                CurrentRefModelFile = RefModelCollection?.FirstOrDefault(a => a.Value == referenceModelFile);
                            }
                            else
                            {
                                missingFiles += "\n" + kvp.Value;
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(missingFiles))
                    {
                        var dialog = _messageBox.New();
                        dialog.ShowError(string.Format(OncoScanResource.LastUsedFilesMissing, _transmiss.LibraryPath, missingFiles));
                    }

                }
            }
        }

       

        /// <summary>
        /// A "Clear" message re-checks the output folder on a new thread so that the directory and
        /// access checks run off the UI thread.
        /// </summary>
        protected override void OnConfigurationCheck(TransferEventArgs transArgs)
        {
            string callBackState = transArgs.SendContent.ToString();
            if (callBackState.Equals("Clear"))
            {
                Thread newThread = new Thread(VerifyNewOutputFolder) { Priority = ThreadPriority.Normal };
                newThread.Start();
            }
        }

        /// <summary>
        /// Handles two messages. A "KeepPair" pull request publishes a snapshot of the folder,
        /// array type, suffix and a cloned table. A returned PairParameter is applied only when its
        /// array type matches and HaveSameItems accepts the two tables' columns. The suffix and
        /// folder are set, then the table, and then AnotherKeepPairChange is published.
        /// </summary>
        protected override void OnKeepPairListEvent(TransferEventArgs transArgs)
        {
            if (transArgs.TransType.Equals(TransferType.C2APullData) && transArgs.SendContent.ToString().Equals("KeepPair"))
            {
                PairParameter tempPair = new PairParameter();
                tempPair.OutputFolder = OutputFolder;
                tempPair.ArrayType = CurrentAnalysisType.ArrayType;
                tempPair.AnalysisSuffix = AnalysisSuffix;
                tempPair.Table = Table.Clone();
                EventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs() { TransType = TransferType.A2CPublishData, SendContent = tempPair });
            }
            else if (transArgs.TransType.Equals(TransferType.C2AbackPairParameter))
            {
                PairParameter tempPair = transArgs.SendContent as PairParameter;
                if (tempPair != null && tempPair.Table is InputTable)
                {

                    InputTable tempTable = tempPair.Table as InputTable;
                    //check for consistency before set the analysis
                    if (tempPair.ArrayType.Equals(CurrentAnalysisType.ArrayType) && HaveSameItems(tempTable.Columns, this.Table.Columns))
                    {
                        AnalysisSuffix = tempPair.AnalysisSuffix;
                        OutputFolder = tempPair.OutputFolder;

                        var cfsvm = CelFileSelectionVM as CelFileSelectionTableViewModel;
                        if (cfsvm != null)
                            cfsvm.UpdateTable(tempTable);
                        EventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs() { TransType = TransferType.AnotherKeepPairChange });

                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread, so every change to the view or bound properties goes through
        /// Dispatcher.Invoke, which waits for the UI thread. A folder that is missing, or for which
        /// the access call returns false, is cleared; the setter then disables submission. The wait
        /// cursor is set first and the arrow cursor restored at the end.
        /// </summary>
        private void VerifyNewOutputFolder()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _view.Cursor = Cursors.Wait;
            }));

            if (!Directory.Exists(OutputFolder))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    OutputFolder = string.Empty;
                }));
            }
            else if (!WorkflowFramework.UtilitiesHelper.AddUserDirectoryReadWriteOnlyAccess(OutputFolder))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    OutputFolder = string.Empty;
                }));
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _view.Cursor = Cursors.Arrow;
            }));
        }

        /// <summary>
        /// Stores the array type, analysis type, workflow script and the NAVersion taken from the
        /// latest workflow for this array as the defaults in _analysisData; nothing changes when no
        /// latest setting is found.
        /// </summary>
        private void GettingLatestUserSetting()
        {
            IUserSettingsUtils utils = this.Container.Resolve<IUserSettingsUtils>();

            UserSetting latestSetting;
            string latestWorkflow = utils.GetLatestWorkflowForArray(this.Container, this.CurrentAnalysisType.ArrayType, out latestSetting);
            if (latestSetting != null)
            {
                _analysisData.DefaultArrayType = latestSetting.ArrayType;
                _analysisData.DefaultAnalysisType = latestSetting.AnalysisType;
                _analysisData.DefaultNAVersion = WorkflowFramework.UtilitiesHelper.GetNAVersion(latestWorkflow);
                _analysisData.DefaultWorkflowScript = latestWorkflow;
            }
        }

        private delegate void InvokeDelegate(string callBackStatus);

        /// <summary>
        /// Shows the given text in a warning dialog.
        /// </summary>
        private void ExecuteCallBack(string callBackStatus)
        {
            var dialog = this.Container.Resolve<IMessageBoxService>().New();
            dialog.ShowWarning(callBackStatus);
        }

        /// <summary>
        /// The dialog always starts at the configured results path, not the current OutputFolder.
        /// An empty result, as on cancel, leaves the folder unchanged.
        /// </summary>
        private void OutputFolderCommandFunction()
        {
            var outputFolderDialog = this.Container.Resolve<IIxmelorAnalysisSelectLocationService>().New();
            outputFolderDialog.ShowEnableOtherLocations = false;
            outputFolderDialog.EnableInputBox = true;

            string outputFolder = this.SystemConfiguration.OutputResultsPath;
            outputFolderDialog.InitialDirectory = outputFolder;
            outputFolderDialog.SpecialFolders = new List<string> { outputFolder};

            outputFolderDialog.ShowModalDialog(null);
            var folder = outputFolderDialog.FileName;
            if (string.IsNullOrEmpty(folder))
                return;

            this.OutputFolder = folder;
        }


        /// <summary>
        /// The table model is disposed and released before the base class disposes.
        /// </summary>
        protected override void OnDispose()
        {
            if (this._celFileSelectionVM != null)
            {
                this._celFileSelectionVM.Dispose();
                this._celFileSelectionVM = null;
            }

            base.OnDispose();
        }
    }
}
