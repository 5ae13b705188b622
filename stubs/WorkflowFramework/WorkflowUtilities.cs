// Stand-in for the host's workflow framework helpers (Zensaro.WorkflowFramework): output folder
// access, NA versions of workflow names and free result file names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Unity;

namespace Zensaro.WorkflowFramework
{
    public static class UtilitiesHelper
    {
        /// <summary>
        /// True when a file can be created and deleted in the folder.
        /// </summary>
        public static bool AddUserDirectoryReadWriteOnlyAccess(string directory)
        {
            try
            {
                string probe = Path.Combine(directory, Path.GetRandomFileName());
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the NA version token (such as "na36") of a workflow name, or empty when it has none.
        /// </summary>
        public static string GetNAVersion(string workflowScript)
        {
            Match match = Regex.Match(workflowScript ?? string.Empty, @"(?<![A-Za-z])na\d+", RegexOptions.IgnoreCase);
            return match.Success ? match.Value : string.Empty;
        }
    }

    public static class UtilityHelper
    {
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }

    public static class WorkflowUtilities
    {
        /// <summary>
        /// Checks the result file names of a run against the output folder and one another. For each
        /// name whose file (the name with one of its extensions) is already in the folder, or that
        /// repeats an earlier name, suggests the first free name of the form name_1, name_2, ….
        /// </summary>
        /// <param name="resultFileNames">Each result file name with its extensions.</param>
        /// <param name="suggestedFileNames">The index of each clashing name with its suggestion.</param>
        /// <param name="outputFolder">The output folder of the run.</param>
        /// <param name="container">The host's container.</param>
        /// <returns>True when any name was given a suggestion.</returns>
        public static bool VerifyResultFileNames(this IEnumerable<Tuple<string, string[]>> resultFileNames,
            out List<KeyValuePair<int, string>> suggestedFileNames, string outputFolder, IUnityContainer container)
        {
            suggestedFileNames = new List<KeyValuePair<int, string>>();
            var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int index = 0;
            foreach (Tuple<string, string[]> resultFileName in resultFileNames)
            {
                Func<string, bool> isFree = name => !taken.Contains(name) &&
                    !resultFileName.Item2.Any(ext => File.Exists(Path.Combine(outputFolder, name + ext)));

                string freeName = resultFileName.Item1;
                for (int n = 1; !isFree(freeName); n++)
                {
                    freeName = string.Format("{0}_{1}", resultFileName.Item1, n);
                }
                if (freeName != resultFileName.Item1)
                {
                    suggestedFileNames.Add(new KeyValuePair<int, string>(index, freeName));
                }
                taken.Add(freeName);
                index++;
            }
            return suggestedFileNames.Count > 0;
        }
    }
}
