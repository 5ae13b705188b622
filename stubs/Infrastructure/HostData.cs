// Stand-in for the plain data types of the host framework (Zensaro.AnalysisApplication.Infrastructure)
// that the module reads and hands back: library files, event arguments, dialog options and the
// framework's shared strings.
using System;

namespace Zensaro.AnalysisApplication.Infrastructure
{
    /// <summary>
    /// A reference model file of the library.
    /// </summary>
    public class RefModelFile
    {
        public string Name { get; set; }

        /// <summary>
        /// Full path of the file.
        /// </summary>
        public string Value { get; set; }

        public string AnnotationFile { get; set; }

        public string ArrayType { get; set; }

        public string NAVersion { get; set; }

        public string AnalysisGuid { get; set; }
    }

    /// <summary>
    /// An annotation database of the library.
    /// </summary>
    public class AnnotationDatabase
    {
        public string Name { get; set; }

        /// <summary>
        /// Full path of the database.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The array type the database is for.
        /// </summary>
        public string Category { get; set; }

        public string NAVersion { get; set; }
    }

    /// <summary>
    /// The messages modules exchange through the host's events.
    /// </summary>
    public enum TransferType
    {
        C2APullData,
        A2CPublishData,
        C2AbackPairParameter,
        AnotherKeepPairChange,
        C2AsubmitTask
    }

    /// <summary>
    /// Arguments of the host's events.
    /// </summary>
    public class TransferEventArgs : EventArgs
    {
        public string ModuleName { get; set; }

        public TransferType TransType { get; set; }

        public object SendContent { get; set; }
    }

    /// <summary>
    /// A kept selection of files that modules hand to one another.
    /// </summary>
    public class PairParameter
    {
        public string OutputFolder { get; set; }

        public string ArrayType { get; set; }

        public string AnalysisSuffix { get; set; }

        /// <summary>
        /// The kept <see cref="InputTable" />.
        /// </summary>
        public object Table { get; set; }
    }

    /// <summary>
    /// Values the host shares with every module.
    /// </summary>
    public static class AppConst
    {
        /// <summary>
        /// The folder CEL files were last chosen from.
        /// </summary>
        public static string CurrentSelectedCelPath { get; set; }
    }

    /// <summary>
    /// The answer to a question dialog.
    /// </summary>
    public enum DialogState
    {
        Yes,
        No
    }

    public enum CustomDialogIcons
    {
        Question,
        Warning
    }

    /// <summary>
    /// Asks the open file dialog to show the properties of ARR files.
    /// </summary>
    public class ArrPropertyHandler
    {
    }

    /// <summary>
    /// Asks the open file dialog to show the properties of CEL files.
    /// </summary>
    public class CelPropertyHandler
    {
        public CelPropertyHandler(bool showAll)
        {
        }
    }

    public enum CustomFilterMode
    {
        Generic
    }

    /// <summary>
    /// Limits the open file dialog to files of one array type.
    /// </summary>
    public class ArrayTypeFilter
    {
        public ArrayTypeFilter(string arrayType, string extension)
        {
        }

        public CustomFilterMode FilterMode { get; set; }
    }

    /// <summary>
    /// Strings the host framework shares with its modules.
    /// </summary>
    public static class IxmelorResource
    {
        public const string ARRSearchPattern = "*.ARR";
        public const string AuditSearchPattern = "*.audit";
        public const string LogSearchPattern = "*.log";
        public const string MD5SearchPattern = "*.md5";
        public const string TotalRecords = "Total records: {0}";
        public const string LogFormat = "{0}: {1}\nSource: {2}\n{3}";
        public const string LogFormat2 = "{0}: {1}";
        public const string UserSettingReferenceModelFileKey = "ReferenceModelFile";
        public const string UserSettingSomaticMutationRefModelFileKey = "SomaticMutationReferenceModelFile";
        public const string UserSettingSomaticMutationThresholdFileKey = "SomaticMutationThresholdFile";
        public const string RefModelExt = ".REF_MODEL";
        public const string SomaticMutationExt = ".SOM_REF_MODEL";
        public const string CelFileExt = "CEL";
    }
}
