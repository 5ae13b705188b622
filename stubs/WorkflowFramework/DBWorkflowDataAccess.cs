// Stand-in for the host's workflow framework (Zensaro.WorkflowFramework): reads the columns,
// analyses and parameters of a workflow from its workflow file, an XML file of this form:
// <Workflow>
//   <Column Name DisplayName Type DisplayIndex Extensions RelatedColumnName RequireLock IsOptional IsPrimaryResult Analysis/>
//   <Analysis Name/>
//   <Parameter Key Value/>
// </Workflow>
// Extensions are ';'-separated, each with its dot.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// Marks the inputs of a run that the host's workflow runner reads.
    /// </summary>
    public interface IWorkflowInputParameters
    {
    }

    /// <summary>
    /// Reads a workflow file.
    /// </summary>
    public class DBWorkflowDataAccess
    {
        /// <summary>
        /// Returns the columns of the workflow's input table, in file order.
        /// </summary>
        public List<InputColumn> GetDataSourceColumns(string dbName)
        {
            return XDocument.Load(dbName).Root.Elements("Column").Select(c => new InputColumn(
                (string)c.Attribute("Name"),
                (string)c.Attribute("DisplayName") ?? (string)c.Attribute("Name"),
                (ColumnType)Enum.Parse(typeof(ColumnType), (string)c.Attribute("Type")),
                (int?)c.Attribute("DisplayIndex") ?? -1,
                (bool?)c.Attribute("IsOptional") ?? false,
                (string)c.Attribute("RelatedColumnName"),
                ((string)c.Attribute("Extensions") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                (bool?)c.Attribute("RequireLock") ?? false,
                (bool?)c.Attribute("IsPrimaryResult") ?? false,
                (string)c.Attribute("Analysis"))).ToList();
        }

        /// <summary>
        /// Returns the names of the analyses the workflow can run.
        /// </summary>
        public List<string> GetSupportedAnalyses(string dbName)
        {
            return XDocument.Load(dbName).Root.Elements("Analysis").Select(a => (string)a.Attribute("Name")).ToList();
        }

        /// <summary>
        /// Returns the workflow's parameters by key.
        /// </summary>
        public Dictionary<string, string> GetParameters(string dbName)
        {
            return XDocument.Load(dbName).Root.Elements("Parameter").ToDictionary(p => (string)p.Attribute("Key"), p => (string)p.Attribute("Value"));
        }
    }
}
