namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{

    internal static class TableDebugger
    {
        /// <summary>
        /// Builds a line of CEL file names for each row of the given
        /// CelFileSelectionTableViewModel table. This is a debug function.
        /// </summary>
        /// <param name="table">The table view model.</param>
        public static void PrintTable(CelFileSelectionTableViewModel table)
        {
            string line;
            int c;
            foreach (var r in table.Rows)
            {
                // Each row's line starts empty and lists the first CelFileColumnCount file names,
                // each followed by ", "; an empty cell adds just the separator.
                line = string.Empty;
                for (c = 0; c < table.CelFileColumnCount; c++)
                {
                    line += r[c].FileName + ", ";
                }
            }
        }
    }
}
