/*
 * Backs the reference model generation screen: it offers the annotation databases and sample
 * limits that fit the current analysis type, hosts a CEL file selection table, and decides whether
 * Submit is enabled. A change of library path or analysis type runs OnAnalysisTypeChanged, which
 * disposes and rebuilds the selection table and reloads the sample parameters from the workflow
 * database. Row changes, the annotation choice and the file name each call VerifySubmitEnabled. On
 * submit, two output file names are derived from the typed name, existing files and sample counts
 * are confirmed with the user, and the analysis is appended and announced through the event
 * aggregator.
 */
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection;
using Zensaro.Common.Data.Configurations;
using Zensaro.Core.Common;
using Zensaro.WorkflowFramework;
using IxmelorUtils;
using Microsoft.Practices.Prism.Events;
using Unity;
using Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis
{
    ///<summary>
    /// The view model of Reference Model generation
    ///</summary>
    internal class ReferenceModelGenerationViewModel : OncoWorkflowViewModel
    {
        #region Fields
        private readonly ReferenceModelGenerationView _view;
        private readonly string[] _outputFiles = {IxmelorResource.ARRSearchPattern};      
        private IAnalysisData _analysisData;
        private IEnumerable<AnnotationDatabase> _annotationCollection;
        private AnnotationDatabase _currentAnnotationDatabase;
        private bool _hasRequiredNumOfSamples;
        private bool _hasRecommendedMinSamples;
        /// <summary>
        /// Recommended counts are kept as the raw parameter strings from the workflow database and
        /// are formatted into text; OnSubmit also converts _recommendedMinSamples to a number.
        /// </summary>
        private string _recommendedMinMales;
        private string _recommendedMinFemales;
        /// <summary>
        /// Hard lower limit on CEL rows, enforced by OnSubmit only while _hasRequiredNumOfSamples
        /// is true.
        /// </summary>
        private int _minSamples;
        private string _recommendedMinSamples;
        private string _refModelFileName;
        private string _selectFilesDescription;
        /// <summary>
        /// Starts as the total-records text for zero rows; OnRowsChanged rewrites it with the
        /// table's row count.
        /// </summary>
        private string _selectFilesRecords = string.Format(IxmelorResource.TotalRecords, 0);

        /// <summary>
        /// Owned by this class: disposed and replaced on each analysis type change and disposed on
        /// dispose; it stays null while no analysis type is set, or if OnAnalysisTypeChanged fails
        /// before rebuilding it.
        /// </summary>
        private CelFileSelectionTableViewModel _celFileSelectionVM;
        #endregion

        #region Properties

        /// <summary>
        /// The view
        /// </summary>
        public override object View
        {
            get { return _view; }
        }

        /// <summary>
        /// Gets or sets the annotation collection.
        /// </summary>
        /// <value>
        /// The first annotation database collection.
        /// </value>
        public IEnumerable<AnnotationDatabase> AnnotationCollection
        {
            get { return _annotationCollection; }
            set
            {
                _annotationCollection = value;
                OnPropertyChanged("AnnotationCollection");
            }
        }
        
        /// <summary>
        /// Gets or sets the current annotation database.
        /// </summary>
        /// <value>
        /// The current annotation database.
        /// </value>
        public AnnotationDatabase CurrentAnnotationDatabase
        {
            get { return _currentAnnotationDatabase; }
            set
            {
                _currentAnnotationDatabase = value;
                OnPropertyChanged("CurrentAnnotationDatabase");
                // Choosing or clearing a database can change whether Submit is allowed.
                VerifySubmitEnabled();
            }
        }

        /// <summary>
        /// Gets or sets the name of the reference model file.
        /// </summary>
        /// <value>
        /// The name of the reference model file.
        /// </value>
        public string RefModelFileName
        {
            get { return _refModelFileName; }
            set
            {
                // Only a different value is stored, and it is stored trimmed, so a padded name is
                // saved without its outer spaces.
                if (value != _refModelFileName)
                {
                    _refModelFileName = value;
                    _refModelFileName = _refModelFileName.Trim();
                    OnPropertyChanged("RefModelFileName");
                }
                // Runs even when the value is unchanged, so setting the same name still
                // re-evaluates Submit.
                VerifySubmitEnabled();
            }
        }

        /// <summary>
        /// Gets or sets the select files descriptions.
        /// </summary>
        /// <value>
        /// The select files descriptions.
        /// </value>
        public string SelectFilesDescription
        {
            get { return _selectFilesDescription; }
            private set
            {
                _selectFilesDescription = value;
                OnPropertyChanged("SelectFilesDescription");
            }
        }

        /// <summary>
        /// Gets or sets the select files records.
        /// </summary>
        /// <value>
        /// The select files records.
        /// </value>
        public string SelectFilesRecords
        {
            get { return _selectFilesRecords; }
            private set
            {
                _selectFilesRecords = value;
                OnPropertyChanged("SelectFilesRecords");
            }
        }
        /// <summary>
        /// Gets the Ref Model cel file selection vm.
        /// </summary>
        /// <value>
        /// The row VM.
        /// </value>
        public object CelFileSelectionVM
        {
            // Exposed as object for binding; code in this class casts it back to
            // CelFileSelectionTableViewModel before use.
            get
            {
                return _celFileSelectionVM;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceModelGenerationViewModel"/> class.
        /// </summary>
        public ReferenceModelGenerationViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            :
                base(container, eventAggregator)
        {
            // The view is built here and bound to this view model, so its bindings read the
            // properties above.
            _view = new ReferenceModelGenerationView();
            _view.DataContext = this;

            // Resolved once; it later supplies the annotation databases and receives the default
            // settings after a submit.
            _analysisData = Container.Resolve<IAnalysisData>();
            // Submit starts disabled for want of an analysis type; each change re-evaluates it.
            VerifySubmitEnabled();
        }

        /// <summary>
        /// On the library path changed.
        /// </summary>
        protected override void OnLibraryPathChanged()
        {
            base.OnLibraryPathChanged();

            // Changing the library path reruns the analysis type setup, so the selection table and
            // annotation choices are rebuilt.
            OnAnalysisTypeChanged();
        }

        /// <summary>
        /// On the analysis type changed.
        /// </summary>
        protected override void OnAnalysisTypeChanged()
        {
            base.OnAnalysisTypeChanged();

            try
            {
                // Clearing the choice first keeps Submit disabled until a database for the new
                // type is picked or auto-selected.
                CurrentAnnotationDatabase = null;
                // The previous table view model is disposed before it is dropped, because a new
                // one is built for each analysis type.
                if (_celFileSelectionVM != null)
                    _celFileSelectionVM.Dispose();

                _celFileSelectionVM = null;

                SelectFilesDescription = "Select the intensity (CEL) files to analyze;";

                if (CurrentAnalysisType != null)
                {
                    DBWorkflowDataAccess dbDaccess = new DBWorkflowDataAccess();
                    // Reset before reading, so a type without a valid MinSamples parameter leaves
                    // the sample checks in OnSubmit switched off.
                    _hasRequiredNumOfSamples = false;
                    foreach (KeyValuePair<string, string> kvp in dbDaccess.GetParameters(CurrentAnalysisType.DbName))
                    {
                        switch (kvp.Key)
                        {
                            case OncoScanParameterKeys.MinSamples:
                                int value;
                                // TryParse leaves value at 0 on failure, so "12" gives a minimum
                                // of 12 with the flag true, while "abc" gives 0 with the flag
                                // false.
                                if (int.TryParse(kvp.Value, out value))
                                    _hasRequiredNumOfSamples = true;
                                else
                                    _hasRequiredNumOfSamples = false;
                                _minSamples = value;
                                break;

                            case OncoScanParameterKeys.RecommendedMinSamples:
                                _recommendedMinSamples = kvp.Value;
                                break;

                            case OncoScanParameterKeys.RecommendedMinMales:
                                _recommendedMinMales = kvp.Value;
                                break;

                            case OncoScanParameterKeys.RecommendedMinFemales:
                                _recommendedMinFemales = kvp.Value;
                                break;
                        }
                    }
                    
                    // The recommendation is appended only when the minimum parsed; with values 20,
                    // 8 and 8 the text becomes "Select the intensity (CEL) files to analyze;
                    // minimum of 20 samples with 8 males and 8 females recommended".
                    if (_hasRequiredNumOfSamples)
                        SelectFilesDescription = string.Format("{0} minimum of {1} samples with {2} males and {3} females recommended",
                            SelectFilesDescription, _recommendedMinSamples, _recommendedMinMales, _recommendedMinFemales);

                    // The new table works on the shared Table and calls OnRowsChanged whenever its
                    // rows change, which keeps the record count and Submit state current.
                    _celFileSelectionVM = new CelFileSelectionTableViewModel(Table,
                        Container.Resolve<IIxmelorAnalysisOpenFileServiceAddSourceDialog>(),
                        Container.Resolve<IIxmelorSaveFileDialogService>(),
                        Container.Resolve<IMessageBoxService>(), Logger,
                        CurrentAnalysisType.ArrayType, Container.Resolve<ISystemConfigurationInfo>(), 
                        OnRowsChanged, new ViewProperty<string>(string.Empty));

                    // Only databases whose category equals the array type, ignoring case, and
                    // whose NA version matches the analysis type are offered.
                    AnnotationCollection =
                             _analysisData.AnnotationDatabaseCollection().Where(
                                 db =>
                                 db.Category.Equals(CurrentAnalysisType.ArrayType, StringComparison.OrdinalIgnoreCase) &&
                                 db.NAVersion == CurrentAnalysisType.NAVersion);

                    // The collection is a deferred LINQ query, so Count and First each enumerate
                    // it again; a single match is selected automatically, otherwise the user must
                    // choose.
                    if (AnnotationCollection.Count() == 1)
                    {
                        CurrentAnnotationDatabase = AnnotationCollection.First();
                    }
                }
                else
                {
                    // With no analysis type the name is cleared; the setter then re-evaluates
                    // Submit, which reports the missing type.
                    RefModelFileName = string.Empty;
                }
            }
            catch (Exception ex)
            {
                //Log exception.
                string sMessage = string.Format(IxmelorResource.LogFormat, MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.Source, ex.StackTrace);
                // Errors are logged and shown rather than rethrown, so the view model keeps
                // whatever state was reached before the failure.
                Logger.Write(sMessage, Category.Exception, Severity.Error);
                MessageBox.Show(ex.Message);
            }
            // Raised after the try block even when it failed, so the view rebinds to the new,
            // possibly null, table view model.
            OnPropertyChanged("CelFileSelectionVM");
        }

        /// <summary>
        /// Gettings the latest user setting.
        /// </summary>
        private void GettingLatestUserSetting()
        {
            // Reads the most recent user setting for the current array type and copies it into the
            // analysis data defaults; nothing changes when no setting is returned.
            IUserSettingsUtils userSettingsUtils = Container.Resolve<IUserSettingsUtils>();
            UserSetting latestUserSetting;
            string scriptName = userSettingsUtils.GetLatestWorkflowForArray(this.Container, CurrentAnalysisType.ArrayType, out latestUserSetting);
            if (latestUserSetting != null)
            {
                _analysisData.DefaultArrayType = latestUserSetting.ArrayType;
                _analysisData.DefaultAnalysisType = latestUserSetting.AnalysisType;
                _analysisData.DefaultWorkflowScript = latestUserSetting.WorkflowScript;
                // The NA version is derived from the returned workflow script name rather than
                // read from the setting.
                _analysisData.DefaultNAVersion = UtilitiesHelper.GetNAVersion(scriptName);
            }
        }

        /// <summary>
        /// On the rows changed.
        /// </summary>
        private void OnRowsChanged()
        {
            // Called back by the table view model; refreshes the record count text and then the
            // Submit state.
            CelFileSelectionTableViewModel table = CelFileSelectionVM as CelFileSelectionTableViewModel;
            if (table != null)
            {
                SelectFilesRecords = string.Format(IxmelorResource.TotalRecords, table.Rows.Count);
            }

            VerifySubmitEnabled();
        }

        /// <summary>
        /// Gets the name of the ref model file.
        /// </summary>
        /// <param name="ext">The ext.</param>
        /// <param name="refModelFileName">Name of the ref model file.</param>
        /// <returns></returns>
        private bool GetRefModelFileName(string ext, out string refModelFileName)
        {
            // Returns false only when the typed name has invalid or wide characters, after logging
            // and warning; an empty name returns true with an empty output name.
            refModelFileName = "";
            var DalrizoValidChar = new IxmelorValidCharCheck();
            // The trimmed name is written back to the field, so both calls from VerifyModelFile
            // work on the same text.
            _refModelFileName = _refModelFileName.Trim();
            var name = _refModelFileName ?? string.Empty;

            var messageBoxService = Container.Resolve<IMessageBoxService>().New();

            if (!DalrizoValidChar.CheckValidAndWideCharacters(name))
            {
                var sMessage = string.Format(IxmelorResource.LogFormat2, MethodBase.GetCurrentMethod().Name,
                                             DalrizoValidChar.InvalidCharactersMsg);
                Logger.Write(sMessage, Category.Exception, Severity.Error);

                messageBoxService.ShowWarning(DalrizoValidChar.InvalidCharactersMsg);
                return false;
            }

            // Suffix of array type plus extension; for example, array type "Arr" and extension
            // ".ext" give "Arr.ext".
            string onlyArrayModelFileName = String.Format("{0}{1}", CurrentAnalysisType.ArrayType, ext);
            // if we don't have filename, we are good. If we end it already, we are good.
            if (!String.IsNullOrEmpty(_refModelFileName))
            {
                // if the they just entered the array name, skip array name. Do not create array.array.ext
                if (_refModelFileName.ToLower().EndsWith(CurrentAnalysisType.ArrayType.ToLower()))
                {
                    // A name ending with the array type, in any case, has that trailing text removed
                    // before the array type and extension are appended, so "MyArr" with array type
                    // "Arr" gives "MyArr" + ext rather than "MyArr.Arr" + ext.
                    refModelFileName = String.Format("{0}{1}",
                                                     _refModelFileName.Substring(0, _refModelFileName.Length - CurrentAnalysisType.ArrayType.Length),
                                                     onlyArrayModelFileName);
                }
                else if (!_refModelFileName.EndsWith(onlyArrayModelFileName))
                {
                    // A name without that suffix gets a dot, the array type and the extension
                    // appended: "Run1" becomes "Run1.Arr.ext".
                    refModelFileName = String.Format("{0}.{1}", _refModelFileName, onlyArrayModelFileName);
                }
                else if (_refModelFileName.EndsWith(ext))
                {
                    // A name that already ends in the full suffix, such as "Run1.Arr.ext", is used
                    // as it is.
                    refModelFileName = _refModelFileName;
                }
                else
                {
                    refModelFileName = String.Format("{0}.{1}{2}", _refModelFileName, CurrentAnalysisType.ArrayType,
                                                     ext);
                }
            }
            return true;
        }

        /// <summary>
        /// Verifies the reference model file.
        /// </summary>
        /// <param name="refModelFileName">Name of the ref model file.</param>
        /// <param name="somaticMutationRefModelFileName">Name of the somatic mutation ref model file.</param>
        /// <returns></returns>
        private bool VerifyModelFile(out string refModelFileName, out string somaticMutationRefModelFileName)
        {
            refModelFileName = "";
            somaticMutationRefModelFileName = "";

            // One typed name yields both output names, one per extension; a character error stops
            // the check before any file lookup.
            if (!GetRefModelFileName(IxmelorResource.RefModelExt, out refModelFileName))
                return false;
            if (!GetRefModelFileName(IxmelorResource.SomaticMutationExt, out somaticMutationRefModelFileName))
                return false;

            var transmiss = Container.Resolve<IIxmelorTransmiss>();
            var messageBoxService = Container.Resolve<IMessageBoxService>().New();

            // Both files are looked for in the library folder from the shared transmiss object.
            string refModel = Path.Combine(transmiss.LibraryPath, refModelFileName);
            string somaticRefModel = Path.Combine(transmiss.LibraryPath, somaticMutationRefModelFileName);

            // When both files exist, a single yes/no prompt covers both, and answering No cancels
            // the submit.
            if (File.Exists(refModel) && File.Exists(somaticRefModel))
            {
                messageBoxService.ShowYesNo(string.Format(OncoScanResource.MessageBothRefModelFilesExist, refModelFileName, somaticMutationRefModelFileName), 
                    CustomDialogIcons.Question);

                if (messageBoxService.DialogState == DialogState.No)
                    return false;
            }
            else
            {
                // In this branch at most one file exists, so actualFileExist names that file or
                // stays empty; when neither exists, no prompt is shown.
                string actualFileExist = string.Empty;
                if (File.Exists(refModel))
                    actualFileExist = refModel;

                if (File.Exists(somaticRefModel))
                    actualFileExist = somaticRefModel;

                if (!string.IsNullOrEmpty(actualFileExist))
                {
                    messageBoxService.ShowYesNo(string.Format(OncoScanResource.MessageOneRefModelFileExists, actualFileExist),
                        CustomDialogIcons.Question);

                    if (messageBoxService.DialogState == DialogState.No)
                        return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Returns false to stop the submit, and sets message only in the too-few-samples case.
        /// Checks run in order: output names and overwrites, the hard sample minimum, then the
        /// recommended minimum. With a minimum of 10 and a recommendation of "20", 5 rows are
        /// refused, 15 rows ask the user to continue, and 25 rows go ahead.
        /// </summary>
        protected override bool OnSubmit(string workflowName, IAnalysisInfo analysisInfo, out string message)
        {
            message = null;

            string refModelFileName;
            string somaticMutationRefModelFileName;
            
            if (!VerifyModelFile(out refModelFileName, out somaticMutationRefModelFileName))
                return false;

            if (_hasRequiredNumOfSamples)
            {
                //If the number of samples is less than the one required, report an error.
                if (Table.Rows.Length < _minSamples)
                {
                    message = string.Format(OncoScanResource.RefModelIxmelorRecommendation, _recommendedMinSamples);
                    message = message +
                            string.Format("\n\n" + OncoScanResource.RefModelTooFewSamples, Table.Rows.Length);
                    return false;
                }
                
                //If the number of samples is less than the one recommended, warn and ask to continue.
                if (Table.Rows.Length < Convert.ToInt16(_recommendedMinSamples))
                {
                    var messageBoxService = Container.Resolve<IMessageBoxService>().New();
                    var confirmMessage = string.Format(OncoScanResource.RefModelIxmelorRecommendation, _recommendedMinSamples);
                    confirmMessage = confirmMessage + string.Format("\n\n" + OncoScanResource.RefModelMinimumSamplesWarning,
                        Table.Rows.Length);
                    messageBoxService.ShowYesNo(confirmMessage, CustomDialogIcons.Question);

                    if (messageBoxService.DialogState == DialogState.No)
                        return false;
                }
            }

            var transmiss = Container.Resolve<IIxmelorTransmiss>();

            // The parameters carry the array and analysis type, library and configuration paths,
            // the chosen annotation database and both output names; CurrentAnnotationDatabase is
            // dereferenced here, and VerifySubmitEnabled keeps Submit disabled while it is null.
            var parameters = new OncoScanInputParameters(CurrentAnalysisType.ArrayType, CurrentAnalysisType.Value,
                                     workflowName, transmiss.LibraryPath, CurrentAnalysisType.DbName,
                                     transmiss.AWConfigurationFullName, transmiss.SystemConfigurationFullName, transmiss.AWUserSettingFullName,
                                     CurrentAnnotationDatabase.Value,
                                     refModelFileName, somaticMutationRefModelFileName, "", Table, transmiss.LibraryPath, string.Empty, null)
            {
                UserSettingsFile = transmiss.UserSettingsFilePath
            };

            // Attached to the analysis info before it is appended, so the appended entry carries
            // these inputs.
            analysisInfo.ModuleInfo.WorkflowInputParameters = parameters;

            var analysisInfoCollections = Container.Resolve<IAnalysisInfoCollections>();
            // The follow-up steps run only when the analysis is accepted; otherwise false is
            // returned with no message.
            if (analysisInfoCollections.AppendAnalysisInfo(analysisInfo))
            {
                GettingLatestUserSetting(); //We need to set the Analysis Type again because maybe the value was modified.
                // Disposes the current selection table, clears the annotation choice and reloads
                // the sample parameters, which readies the form for another run.
                OnAnalysisTypeChanged();


                //Notify the modules to refresh the analysis user setting
                EventAggregator.GetEvent<UserSettingChangeEvent>().Publish(new TransferEventArgs
                {
                    ModuleName = "CytoRefModelGeneration",
                    SendContent = true
                });

                // Tells the setup module that a task was submitted, with the dashboard module name
                // as its content.
                EventAggregator.GetEvent<ResponseEvent>().Publish(new TransferEventArgs
                {
                    ModuleName = "AnalysisSetupModule",
                    TransType = TransferType.C2AsubmitTask,
                    SendContent = "WorkflowDashboardModule"
                });

                // Clearing the name also disables Submit until a new name is typed.
                RefModelFileName = string.Empty;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles two transfers: a request for the keep-pair list, answered with the array type
        /// and a clone of the table, and a returned pair parameter, which updates the table rows
        /// when it fits.
        /// </summary>
        protected override void OnKeepPairListEvent(TransferEventArgs transArgs)
        {
            if (transArgs.TransType.Equals(TransferType.C2APullData) && transArgs.SendContent.ToString().Equals("KeepPair"))
            {
                var para = new PairParameter();
                para.ArrayType = CurrentAnalysisType.ArrayType;
                para.Table = Table.Clone();
                EventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs
                {
                    TransType = TransferType.A2CPublishData,
                    SendContent = para
                });

                return;
            }

            if (transArgs.TransType.Equals(TransferType.C2AbackPairParameter))
            {
                var para = transArgs.SendContent as PairParameter;
                if (para != null)
                {
                    if (para.Table is InputTable)
                    {
                        InputTable pairTable = (para.Table as InputTable);
                        // The returned table is applied only when its array type matches and its
                        // columns hold the same items as the current table's.
                        if (para.ArrayType.Equals(CurrentAnalysisType.ArrayType) &&
                            HaveSameItems(pairTable.Columns, Table.Columns))
                        {
                            CelFileSelectionTableViewModel table = CelFileSelectionVM as CelFileSelectionTableViewModel;
                            if (table != null)
                            {
                                table.UpdateTable(pairTable);
                            }

                            //Refresh the Keep list only
                            EventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs
                            {
                                TransType = TransferType.AnotherKeepPairChange
                            });
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Verifies the submit enabled.
        /// </summary>
        private void VerifySubmitEnabled()
        {
            // Checks run in order, and the first missing item sets the reason: analysis type,
            // annotation database, selection table, file name, then at least one CEL row. For
            // example, a set type and database with a blank name disables Submit with the
            // file-name message.
            if (CurrentAnalysisType == null)
            {
                SetCanSubmit(false, OncoScanResource.AnalysisTypeIsNull);
            }
            else if (CurrentAnnotationDatabase == null)
            {
                SetCanSubmit(false, OncoScanResource.AnnotationDatabaseIsNull);
            }
            else if (CelFileSelectionVM == null)
            {
                SetCanSubmit(false, OncoScanResource.OutputFolderIsNull);
            }
            else if (String.IsNullOrWhiteSpace(RefModelFileName))
            {
                SetCanSubmit(false, OncoScanResource.RefModelFileNameIsNull);
            }
            else
            {
                bool result = true;
                string message = String.Empty;

                CelFileSelectionTableViewModel table = CelFileSelectionVM as CelFileSelectionTableViewModel;
                // A table with at least one row enables Submit with an empty message.
                if (table != null && table.Rows.Count == 0)
                {
                    message = OncoScanResource.NoRefModelCELFiles;
                    result = false;
                }

                SetCanSubmit(result, message);
            }
        }

        /// <summary>
        /// On the dispose.
        /// </summary>
        protected override void OnDispose()
        {
            // Releases the owned selection table before the base class disposes.
            if (_celFileSelectionVM != null)
                _celFileSelectionVM.Dispose();

            _celFileSelectionVM = null;

            base.OnDispose();
        }
    }
}
