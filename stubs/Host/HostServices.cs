// Stand-in for the host program's services (plain): the library's data, the analysis queue, the
// user settings, the shared paths, the system configuration and the log. Each holds what the host
// sets; the example host registers them in its container.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.Common.Data.Configurations;
using Zensaro.Core.Common;

namespace Zensaro.AnalysisApplication.Host
{
    /// <summary>
    /// The library's reference models and annotation databases, as the host has found them.
    /// </summary>
    public class AnalysisData : IAnalysisData
    {
        public List<RefModelFile> RefModelFiles { get; } = new List<RefModelFile>();

        public List<AnnotationDatabase> AnnotationDatabases { get; } = new List<AnnotationDatabase>();

        /// <summary>
        /// The reference models of the array type and NA version; "SOM" gives the somatic mutation
        /// models, any other kind the copy number models.
        /// </summary>
        public IEnumerable<RefModelFile> RefModelFileCollection(string arrayType, string naVersion, string kind)
        {
            return RefModelFiles.Where(r => r.ArrayType == arrayType && r.NAVersion == naVersion &&
                r.Value.EndsWith(kind == "SOM" ? IxmelorResource.SomaticMutationExt : IxmelorResource.RefModelExt, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public IEnumerable<AnnotationDatabase> AnnotationDatabaseCollection()
        {
            return AnnotationDatabases;
        }

        public string DefaultArrayType { get; set; }

        public string DefaultAnalysisType { get; set; }

        public string DefaultNAVersion { get; set; }

        public string DefaultWorkflowScript { get; set; }
    }

    /// <summary>
    /// An analysis to be queued.
    /// </summary>
    public class AnalysisInfo : IAnalysisInfo
    {
        public ModuleInfo ModuleInfo { get; } = new ModuleInfo();
    }

    /// <summary>
    /// The host's queue of analyses; the workflow runner takes them from here.
    /// </summary>
    public class AnalysisInfoCollections : IAnalysisInfoCollections
    {
        public List<IAnalysisInfo> Analyses { get; } = new List<IAnalysisInfo>();

        public bool AppendAnalysisInfo(IAnalysisInfo analysisInfo)
        {
            Analyses.Add(analysisInfo);
            return true;
        }
    }

    /// <summary>
    /// Reads the latest user settings of an array type from the user settings file.
    /// </summary>
    public class UserSettingsUtils : IUserSettingsUtils
    {
        public string GetLatestWorkflowForArray(IUnityContainer container, string arrayType, out UserSetting userSetting)
        {
            using (var reader = new UserSettingSupportXML())
            {
                reader.ConfigurationFile = container.Resolve<IIxmelorTransmiss>().UserSettingsFilePath;
                userSetting = reader.GetLatestSettingsForArray(arrayType);
            }
            return userSetting == null ? null : userSetting.WorkflowScript;
        }
    }

    /// <summary>
    /// The paths the host shares with its modules.
    /// </summary>
    public class Transmiss : IIxmelorTransmiss
    {
        public string LibraryPath { get; set; }

        public string AWConfigurationFullName { get; set; }

        public string SystemConfigurationFullName { get; set; }

        public string AWUserSettingFullName { get; set; }

        public string UserSettingsFilePath { get; set; }
    }

    public class SystemConfigurationInfo : ISystemConfigurationInfo
    {
        public IEnumerable<string> InputSamplePaths { get; set; }

        public string OutputResultsPath { get; set; }
    }

    /// <summary>
    /// Keeps the log in memory.
    /// </summary>
    public class Logger : ILogger
    {
        public List<string> Entries { get; } = new List<string>();

        public void Write(string message, Category category, Severity severity)
        {
            Entries.Add(string.Format("{0} {1}: {2}", severity, category, message));
        }

        public void Write(Exception exception, Severity severity)
        {
            Entries.Add(string.Format("{0}: {1}", severity, exception));
        }
    }
}
