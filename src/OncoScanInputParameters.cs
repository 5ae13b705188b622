/*
 * Carries the settings of one OncoScan analysis run to the host's workflow runner. The constructor
 * takes them all at once and stores them unchanged, and every property but UserSettingsFile is
 * read-only afterwards, so UserSettingsFile is the only value that can be set after construction.
 */
using System.Collections.Generic;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.WorkflowFramework;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis
{
    /// <summary>
    /// The inputs of one OncoScan analysis run, as the workflow runner of the host reads them.
    /// </summary>
    public class OncoScanInputParameters : IWorkflowInputParameters
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OncoScanInputParameters" /> class.
        /// </summary>
        public OncoScanInputParameters(string arrayType, string analysisType, string workflowName, string libraryPath,
            string workflowDbName, string awConfigurationFile, string systemConfigurationFile, string awUserSettingFile,
            string annotationFile, string referenceModelFile, string pairingFile, string contrastFile,
            InputTable inputTable, string outputFolder, string analysisSuffix, Dictionary<string, string> optionalParameters)
        {
            // Nothing is checked here: null or empty values are stored as given, and InputTable
            // and OptionalParameters keep the caller's instances, so later changes the caller
            // makes to them are seen through these properties.
            ArrayType = arrayType;
            AnalysisType = analysisType;
            WorkflowName = workflowName;
            LibraryPath = libraryPath;
            WorkflowDbName = workflowDbName;
            AwConfigurationFile = awConfigurationFile;
            SystemConfigurationFile = systemConfigurationFile;
            AwUserSettingFile = awUserSettingFile;
            AnnotationFile = annotationFile;
            ReferenceModelFile = referenceModelFile;
            PairingFile = pairingFile;
            ContrastFile = contrastFile;
            InputTable = inputTable;
            OutputFolder = outputFolder;
            AnalysisSuffix = analysisSuffix;
            OptionalParameters = optionalParameters;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The constructor takes fourteen strings by position in this order; two swapped arguments
        /// still compile, so callers must follow the order exactly.
        /// </summary>
        public string ArrayType { get; private set; }

        public string AnalysisType { get; private set; }

        public string WorkflowName { get; private set; }

        public string LibraryPath { get; private set; }

        public string WorkflowDbName { get; private set; }

        public string AwConfigurationFile { get; private set; }

        public string SystemConfigurationFile { get; private set; }

        public string AwUserSettingFile { get; private set; }

        public string AnnotationFile { get; private set; }

        public string ReferenceModelFile { get; private set; }

        public string PairingFile { get; private set; }

        public string ContrastFile { get; private set; }

        public InputTable InputTable { get; private set; }

        public string OutputFolder { get; private set; }

        public string AnalysisSuffix { get; private set; }

        /// <summary>
        /// The private setter only stops the dictionary from being replaced; anyone holding these
        /// parameters can still add, change or remove its entries.
        /// </summary>
        public Dictionary<string, string> OptionalParameters { get; private set; }

        /// <summary>
        /// Gets or sets the user settings file the run records its selections in.
        /// </summary>
        public string UserSettingsFile { get; set; }
        #endregion
    }
}
