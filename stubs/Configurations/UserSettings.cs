// Stand-in for the host's user settings reader (Zensaro.Common.Data.Configurations). The host
// records the selections of each run in an XML file of this form, later entries being newer:
// <UserSettings>
//   <UserSetting ArrayType AnalysisType WorkflowScript><Setting Key Value/>…</UserSetting>
// </UserSettings>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Zensaro.Common.Data.Configurations
{
    /// <summary>
    /// The selections recorded for one run.
    /// </summary>
    public class UserSetting
    {
        public string ArrayType { get; set; }

        public string AnalysisType { get; set; }

        /// <summary>
        /// File name of the workflow that was run.
        /// </summary>
        public string WorkflowScript { get; set; }

        public List<KeyValuePair<string, string>> Settings { get; set; }
    }

    /// <summary>
    /// Reads a user settings file.
    /// </summary>
    public interface IUserSettingIO : IDisposable
    {
        string ConfigurationFile { get; set; }

        /// <summary>
        /// Returns the latest settings recorded for the array type and workflow, or null.
        /// </summary>
        UserSetting GetSettingsForArrayAndWorkflow(string arrayType, string workflowFileName);
    }

    /// <summary>
    /// Reads the user settings XML file.
    /// </summary>
    public class UserSettingSupportXML : IUserSettingIO
    {
        public string ConfigurationFile { get; set; }

        public UserSetting GetSettingsForArrayAndWorkflow(string arrayType, string workflowFileName)
        {
            return ReadSettings().LastOrDefault(s => string.Equals(s.ArrayType, arrayType, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(s.WorkflowScript, workflowFileName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the latest settings recorded for the array type, or null.
        /// </summary>
        public UserSetting GetLatestSettingsForArray(string arrayType)
        {
            return ReadSettings().LastOrDefault(s => string.Equals(s.ArrayType, arrayType, StringComparison.OrdinalIgnoreCase));
        }

        private IEnumerable<UserSetting> ReadSettings()
        {
            if (string.IsNullOrEmpty(ConfigurationFile) || !File.Exists(ConfigurationFile))
            {
                return Enumerable.Empty<UserSetting>();
            }
            return XDocument.Load(ConfigurationFile).Root.Elements("UserSetting").Select(s => new UserSetting
            {
                ArrayType = (string)s.Attribute("ArrayType"),
                AnalysisType = (string)s.Attribute("AnalysisType"),
                WorkflowScript = (string)s.Attribute("WorkflowScript"),
                Settings = s.Elements("Setting").Select(e => new KeyValuePair<string, string>((string)e.Attribute("Key"), (string)e.Attribute("Value"))).ToList()
            }).ToList();
        }

        public void Dispose()
        {
        }
    }
}
