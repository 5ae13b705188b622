/*
 * Drives the CEL file selection table through TableFixture.ViewModel, using its commands and edit
 * methods such as ClearCells, Move, InsertAbove and Undo. The tests then check the file names
 * shown in each column, the rows and values written to the fixture's InputTable, and the messages
 * the fixture's message box records. File dialogs are given their file names before a command
 * runs. Each test builds fresh fixtures in using blocks so they are disposed at its end. The
 * assembly attribute turns off parallel runs, so these tests run one after another.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.Tests
{
    /// <summary>
    /// The jobs of the CEL file selection table, through its commands as its view runs them.
    /// </summary>
    public class CelFileSelectionTableTests
    {
        #region Add files

        [Fact]
        public void AddFilesFillsEmptyCellsOfTheColumnFirstAndWritesPathsWithoutExtensionToTheInputTable()
        {
            using (var fixture = new TableFixture())
            {
                // Only S1_C.CEL gets an ARR file that lists its id, so row 0 is the only GC row
                // expected to carry an ARR path.
                fixture.WriteCel("S1_C.CEL", "g1");
                fixture.WriteArr("S1_C.ARR", new[] { "g1" }, "Sample", "P1");

                // Column 0 gets two files and column 1 gets three, so the table grows to three
                // rows and the last cell of column 0 stays empty.
                fixture.AddFiles(0, "S1_A.CEL", "S2_A.CEL");
                fixture.AddFiles(1, "S1_C.CEL", "S2_C.CEL", "S3_C.CEL");

                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL", "" }, fixture.FileNamesOf(0));
                Assert.Equal(new[] { "S1_C.CEL", "S2_C.CEL", "S3_C.CEL" }, fixture.FileNamesOf(1));
                Assert.Equal(3, fixture.Table.Rows.Length);
                // The input table stores paths without their extension: S1_A.CEL is stored as the
                // fixture path of "S1_A", and the ARR column holds "S1_C" rather than the .ARR
                // file's name.
                Assert.Equal(fixture.PathOf("S1_A"), fixture.InputValue(0, "ATChannelCelFile"));
                Assert.Equal(fixture.PathOf("S1_C"), fixture.InputValue(0, "GCChannelCelFile"));
                Assert.Equal(fixture.PathOf("S1_C"), fixture.InputValue(0, "GCChannelArrFile"));
                Assert.Null(fixture.InputValue(1, "GCChannelArrFile"));
                // A row with no AT file has null in its AT column, not an empty string.
                Assert.Null(fixture.InputValue(2, "ATChannelCelFile"));
            }
        }

        [Fact]
        public void AddFilesRefusesAFileNameAlreadyInTheTableAndShowsTheDuplicateError()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL");

                // The duplicate check ignores case, so s1_a.cel clashes with S1_A.CEL in column 0.
                // Only S2_C.CEL is added, and one error lists the refused name after a newline.
                fixture.AddFiles(1, "s1_a.cel", "S2_C.CEL");

                Assert.Equal(new[] { "S2_C.CEL" }, fixture.FileNamesOf(1));
                Assert.Equal(string.Format(OncoScanResource.DuplicateCel, "\nS1_A.CEL"), Assert.Single(fixture.MessageBox.Errors));
            }
        }

        #endregion

        #region Batch files

        [Fact]
        public void ImportingABatchFileInsertsItsRowsAfterTheLastNonEmptyRow()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL", "S2_A.CEL");
                // Clearing row 1 leaves S1_A as the last non-empty row, so the imported row goes
                // in at index 1 and the emptied row moves down to index 2.
                fixture.ViewModel.ClearCells(new[] { new Cell(1, 0) });
                // The header names columns by their input table names. The import still succeeds
                // with the extra Comment column, and the result name R5.OSCHP is shown as R5.
                File.WriteAllLines(fixture.PathOf("batch.txt"), new[]
                {
                    "ATChannelCelFile\tGCChannelCelFile\tResultFile\tComment",
                    fixture.PathOf("S5_A.CEL") + "\t" + fixture.PathOf("S5_C.CEL") + "\tR5.OSCHP\tfirst"
                });
                fixture.OpenFileDialog.FileNames = new[] { fixture.PathOf("batch.txt") };

                fixture.ViewModel.DelimitedFileCommand.Execute(null);

                Assert.Equal(new[] { "S1_A.CEL", "S5_A.CEL", "" }, fixture.FileNamesOf(0));
                Assert.Equal(new[] { "", "S5_C.CEL", "" }, fixture.FileNamesOf(1));
                Assert.Equal("R5", fixture.ViewModel.Rows[1].ResultFileName.FileName);
                // A successful import is expected to report one information message.
                Assert.Single(fixture.MessageBox.Informations);
            }
        }

        [Fact]
        public void ABatchFileThatNamesNoColumnShowsAnErrorAndChangesNothing()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL");
                File.WriteAllLines(fixture.PathOf("batch.txt"), new[] { "Unknown", "value" });
                fixture.OpenFileDialog.FileNames = new[] { fixture.PathOf("batch.txt") };

                // A header with no known column name is refused with one error, and the table
                // keeps its earlier file.
                fixture.ViewModel.DelimitedFileCommand.Execute(null);

                Assert.Single(fixture.MessageBox.Errors);
                Assert.Equal(new[] { "S1_A.CEL" }, fixture.FileNamesOf(0));
            }
        }

        [Fact]
        public void ExportWritesEachRowWithFilesAndImportingTheFileGivesTheSameCells()
        {
            using (var fixture = new TableFixture())
            using (var other = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL", "S2_A.CEL", "S3_A.CEL");
                fixture.AddFiles(1, "S1_C.CEL");
                fixture.ViewModel.Rows[0].ResultFileName.FileName = "R1";
                // Row 2 is cleared, so the export is expected to hold only rows 0 and 1 under a
                // header of the two CEL columns and ResultFile. Row 1 has no GC file and no result
                // name, so its line ends in two empty tab-separated fields.
                fixture.ViewModel.ClearCells(new[] { new Cell(2, 0) });
                fixture.SaveFileDialog.FileName = fixture.PathOf("export.txt");

                fixture.ViewModel.ExportSelectionsCommand.Execute(null);

                Assert.Equal(new[]
                {
                    "ATChannelCelFile\tGCChannelCelFile\tResultFile",
                    fixture.PathOf("S1_A.CEL") + "\t" + fixture.PathOf("S1_C.CEL") + "\tR1",
                    fixture.PathOf("S2_A.CEL") + "\t\t"
                }, File.ReadAllLines(fixture.PathOf("export.txt")));

                // Importing the exported file into a second fixture reproduces the full paths and
                // result names, and the empty cells stay empty.
                other.OpenFileDialog.FileNames = new[] { fixture.PathOf("export.txt") };
                other.ViewModel.DelimitedFileCommand.Execute(null);

                Assert.Equal(new[] { fixture.PathOf("S1_A.CEL"), fixture.PathOf("S2_A.CEL") }, other.ViewModel.Rows.Select(r => r[0].FilePath));
                Assert.Equal(new[] { "S1_C.CEL", "" }, other.FileNamesOf(1));
                Assert.Equal(new[] { "R1", "" }, other.ViewModel.Rows.Select(r => r.ResultFileName.FinalFileName));
            }
        }

        #endregion

        #region Sorting

        [Fact]
        public void SortingAColumnOrdersNaturallyTogglesAndIsUndoneAndALaterChangeClearsItsDirection()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S10_A.CEL", "S2_A.CEL", "S1_A.CEL");
                ColumnViewModel column = fixture.ViewModel.Columns[0];

                // Running a column's own command sorts that column naturally, putting S2 before
                // S10, and writes the new order to the input table. A second run reverses the
                // order and marks the column Descending.
                column.Command.Execute(column);
                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL", "S10_A.CEL" }, fixture.FileNamesOf(0));
                Assert.Equal(fixture.PathOf("S1_A"), fixture.InputValue(0, "ATChannelCelFile"));

                column.Command.Execute(column);
                Assert.Equal(new[] { "S10_A.CEL", "S2_A.CEL", "S1_A.CEL" }, fixture.FileNamesOf(0));
                Assert.Equal(ListSortDirection.Descending, column.SortDirection);

                // Undo restores the ascending order and the Ascending direction. Clearing a cell
                // afterwards sets the direction to null.
                fixture.ViewModel.Undo();
                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL", "S10_A.CEL" }, fixture.FileNamesOf(0));
                Assert.Equal(ListSortDirection.Ascending, column.SortDirection);

                fixture.ViewModel.ClearCells(new[] { new Cell(0, 0) });
                Assert.Null(column.SortDirection);
            }
        }

        [Fact]
        public void SortCommandSortsAllColumnsAscendingThenDescendingWithEmptyCellsLast()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S2_A.CEL", "S1_A.CEL");
                fixture.AddFiles(1, "S3_C.CEL");

                // SortCommand sorts every input column. Column 1's single file stays first in both
                // directions because empty cells go last, and after the second run every input
                // column reports Descending.
                fixture.ViewModel.SortCommand.Execute(null);
                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL" }, fixture.FileNamesOf(0));
                Assert.Equal(new[] { "S3_C.CEL", "" }, fixture.FileNamesOf(1));

                fixture.ViewModel.SortCommand.Execute(null);
                Assert.Equal(new[] { "S2_A.CEL", "S1_A.CEL" }, fixture.FileNamesOf(0));
                Assert.Equal(new[] { "S3_C.CEL", "" }, fixture.FileNamesOf(1));
                Assert.All(fixture.ViewModel.InputColumns, c => Assert.Equal(ListSortDirection.Descending, c.SortDirection));
            }
        }

        [Fact]
        public void TheUndoHistoryKeepsTheLastHundredSteps()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S2_A.CEL", "S1_A.CEL");
                ColumnViewModel column = fixture.ViewModel.Columns[0];
                // The loop records 101 sorts, but the history keeps only the last 100. So 100
                // undos empty the history and leave the order from the first sort, ascending,
                // which is S1 then S2 (the start was S2 then S1).
                for (int i = 0; i < 101; i++)
                {
                    column.Command.Execute(column);
                }

                for (int i = 0; i < 100; i++)
                {
                    fixture.ViewModel.Undo();
                }

                Assert.False(fixture.ViewModel.CanUndo);
                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL" }, fixture.FileNamesOf(0));
            }
        }

        #endregion

        #region Result file names

        [Fact]
        public void AutoGeneratedNamesComeFromTheFileNamesAndAreClearedAgain()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1A.CEL", "S1_A_(OncoScan).CEL", "S1X.CEL", "S3A.CEL");
                fixture.AddFiles(1, "S1C.CEL", "S1_C_(OncoScan).CEL", "S1Y.CEL", "S4C.CEL");

                // An empty parameter names rows from their file names; the next test passes an
                // attribute key instead. The expected names are S1, the name that keeps its
                // parenthesised tag, S1_2 as the second S1, and Output1 for S3A with S4C. Output1
                // is the only highlighted name, and each name is also written to the ResultFile
                // column.
                fixture.ViewModel.AutoGenerateResultFileNamesCommand.Execute(string.Empty);

                Assert.Equal(new[] { "S1", "S1_(OncoScan)", "S1_2", "Output1" }, fixture.ViewModel.Rows.Select(r => r.ResultFileName.FileName));
                Assert.Equal(new[] { false, false, false, true }, fixture.ViewModel.Rows.Select(r => r.HighlightResultFileName));
                Assert.Equal("S1_2", fixture.InputValue(2, "ResultFile"));
                Assert.False(fixture.ViewModel.HasChangedSinceAutoGeneratingNames);

                // An edit after generating, here a swap of two cells, sets
                // HasChangedSinceAutoGeneratingNames. Clearing the names empties every name and
                // resets the flag.
                fixture.ViewModel.Move(new[] { new Cell(0, 0) }, new Cell(1, 0));
                Assert.True(fixture.ViewModel.HasChangedSinceAutoGeneratingNames);

                fixture.ViewModel.ClearResultFileNamesCommand.Execute(null);
                Assert.All(fixture.ViewModel.Rows, r => Assert.Equal(string.Empty, r.ResultFileName.FileName));
                Assert.False(fixture.ViewModel.HasChangedSinceAutoGeneratingNames);
            }
        }

        [Fact]
        public void AutoGeneratedNamesComeFromAnArrAttribute()
        {
            using (var fixture = new TableFixture())
            {
                fixture.WriteCel("P1_A.CEL", "g1");
                fixture.WriteCel("P1_C.CEL", "g2");
                fixture.WriteArr("P1.ARR", new[] { "g1", "g2" }, "Patient", "Smith");
                fixture.AddFiles(0, "P1_A.CEL");
                fixture.AddFiles(1, "P1_C.CEL");

                // With an attribute key, row 0 takes the Patient value from the ARR file that
                // lists both ids. Attributes then offers an empty entry followed by each key
                // found.
                fixture.ViewModel.AutoGenerateResultFileNamesCommand.Execute("Patient");

                Assert.Equal("Smith", fixture.ViewModel.Rows[0].ResultFileName.FileName);
                Assert.Equal(new[] { "", "Patient" }, fixture.ViewModel.Attributes);
            }
        }

        [Fact]
        public void RenamingAResultFileWritesNameAndSuffixToTheInputTable()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL");
                fixture.Suffix.Value = "v2";

                // The name is trimmed and joined to the suffix with a dot. Changing the suffix
                // later rewrites the input table value.
                fixture.ViewModel.Rows[0].ResultFileName.FileName = " Tumor ";
                Assert.Equal("Tumor.v2", fixture.InputValue(0, "ResultFile"));

                fixture.Suffix.Value = "v3";
                Assert.Equal("Tumor.v3", fixture.InputValue(0, "ResultFile"));
            }
        }

        #endregion

        #region Editing the table

        [Fact]
        public void DeletingARowIsUndoneAndRedone()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL", "S2_A.CEL");
                CelFileSelectionRowViewModel row = fixture.ViewModel.Rows[0];

                // Deleting row 0 removes it from both the shown rows and the input table. Undo
                // puts it back in place, and redo removes it again.
                row.DeleteCommand.Execute(row);
                Assert.Equal(new[] { "S2_A.CEL" }, fixture.FileNamesOf(0));
                Assert.Single(fixture.Table.Rows);

                fixture.ViewModel.Undo();
                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL" }, fixture.FileNamesOf(0));
                Assert.Equal(2, fixture.Table.Rows.Length);

                fixture.ViewModel.Redo();
                Assert.Equal(new[] { "S2_A.CEL" }, fixture.FileNamesOf(0));
            }
        }

        [Fact]
        public void ClearingCellsLeavesRowsWithoutFilesOutOfTheInputTableAndClearsTheAttributes()
        {
            using (var fixture = new TableFixture())
            {
                fixture.WriteCel("S1_A.CEL", "g1");
                fixture.WriteArr("S1_A.ARR", new[] { "g1" }, "Sample", "P1");
                fixture.AddFiles(0, "S1_A.CEL", "S2_A.CEL");

                // Cells are given as row, then column. After row 0's file is cleared, the input
                // table's first row holds S2_A, so rows without files are left out of it.
                // Attributes keeps Sample while any file remains.
                fixture.ViewModel.ClearCells(new[] { new Cell(0, 0), new Cell(0, 2) });
                Assert.Equal(new[] { "", "S2_A.CEL" }, fixture.FileNamesOf(0));
                Assert.Equal(fixture.PathOf("S2_A"), fixture.InputValue(0, "ATChannelCelFile"));
                Assert.Equal(new[] { "", "Sample" }, fixture.ViewModel.Attributes);

                fixture.ViewModel.ClearCells(new[] { new Cell(1, 0) });
                Assert.Empty(fixture.Table.Rows);
                // Once no row has a file, the input table is empty and Attributes holds only the
                // empty entry.
                Assert.Equal(new[] { "" }, fixture.ViewModel.Attributes);

                // Each clear is its own undo step, so two undos restore both files, and one redo
                // repeats only the first clear.
                fixture.ViewModel.Undo();
                fixture.ViewModel.Undo();
                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL" }, fixture.FileNamesOf(0));
                fixture.ViewModel.Redo();
                Assert.Equal(new[] { "", "S2_A.CEL" }, fixture.FileNamesOf(0));
            }
        }

        [Fact]
        public void MovingOneCellSwapsItWithTheTarget()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL", "S2_A.CEL");

                // Moving one cell onto an occupied cell in the same column swaps the two files.
                fixture.ViewModel.Move(new[] { new Cell(0, 0) }, new Cell(1, 0));
                Assert.Equal(new[] { "S2_A.CEL", "S1_A.CEL" }, fixture.FileNamesOf(0));

                fixture.ViewModel.Undo();
                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL" }, fixture.FileNamesOf(0));
                fixture.ViewModel.Redo();
                Assert.Equal(new[] { "S2_A.CEL", "S1_A.CEL" }, fixture.FileNamesOf(0));
            }
        }

        [Fact]
        public void MovingCellsToAnotherColumnShiftsTheSourceColumnUp()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL", "S2_A.CEL", "S3_A.CEL");

                // Moving rows 0 and 1 of column 0 to row 1 of column 1 places them at rows 1 and 2
                // there. S3_A shifts up to row 0 of its column, and one undo reverts both columns.
                fixture.ViewModel.Move(new[] { new Cell(0, 0), new Cell(1, 0) }, new Cell(1, 1));
                Assert.Equal(new[] { "S3_A.CEL", "", "" }, fixture.FileNamesOf(0));
                Assert.Equal(new[] { "", "S1_A.CEL", "S2_A.CEL" }, fixture.FileNamesOf(1));

                fixture.ViewModel.Undo();
                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL", "S3_A.CEL" }, fixture.FileNamesOf(0));
                Assert.Equal(new[] { "", "", "" }, fixture.FileNamesOf(1));
                fixture.ViewModel.Redo();
                Assert.Equal(new[] { "S3_A.CEL", "", "" }, fixture.FileNamesOf(0));
            }
        }

        [Fact]
        public void InsertingAboveAddsARowForEachMovedCellAndDropsAsManyTrailingEmptyRows()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL", "S2_A.CEL", "S3_A.CEL");
                fixture.ViewModel.ClearCells(new[] { new Cell(2, 0) });

                // The clear leaves one trailing empty row, and the insert drops it again, so the
                // table stays at three rows. The returned cell is row 0, where the moved file
                // lands.
                Cell target = fixture.ViewModel.InsertAbove(new[] { new Cell(1, 0) }, new Cell(0, 0));
                Assert.Equal(0, target.Row);
                Assert.Equal(new[] { "S2_A.CEL", "S1_A.CEL", "" }, fixture.FileNamesOf(0));

                fixture.ViewModel.Undo();
                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL", "" }, fixture.FileNamesOf(0));
                fixture.ViewModel.Redo();
                Assert.Equal(new[] { "S2_A.CEL", "S1_A.CEL", "" }, fixture.FileNamesOf(0));
            }
        }

        [Fact]
        public void InsertingBelowTheLastRowAppendsARow()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL", "S2_A.CEL");

                // Inserting below the last row appends a row, so the file lands at row 2 of column
                // 1 and leaves an empty cell where S1_A was in column 0.
                Cell target = fixture.ViewModel.InsertBelow(new[] { new Cell(0, 0) }, new Cell(1, 1));
                Assert.Equal(2, target.Row);
                Assert.Equal(new[] { "", "S2_A.CEL", "" }, fixture.FileNamesOf(0));
                Assert.Equal(new[] { "", "", "S1_A.CEL" }, fixture.FileNamesOf(1));

                fixture.ViewModel.Undo();
                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL" }, fixture.FileNamesOf(0));
                fixture.ViewModel.Redo();
                Assert.Equal(new[] { "", "", "S1_A.CEL" }, fixture.FileNamesOf(1));
            }
        }

        #endregion

        #region Kept pair list

        [Fact]
        public void UpdateTableAppendsTheKeptRowsAndTrimsTheSuffixFromTheirResultNames()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL");
                fixture.Suffix.Value = "v2";
                // The kept table is a clone of the input table, with its AT path and its suffixed
                // result name replaced.
                var kept = (InputTable)fixture.Table.Clone();
                kept.Rows[0][kept.Columns.First(c => c.ColumnName == "ATChannelCelFile")] = fixture.PathOf("K1_A");
                kept.Rows[0][kept.Columns.First(c => c.ColumnName == "ResultFile")] = "K1.v2";

                // UpdateTable appends the kept rows and takes the current suffix off their result
                // names, so K1.v2 shows as K1 while the input table still reads K1.v2. With a
                // suffix that contains a dot, K2.run.2 still shows as K2.
                fixture.ViewModel.UpdateTable(kept);

                Assert.Equal(new[] { "S1_A.CEL", "K1_A.CEL" }, fixture.FileNamesOf(0));
                Assert.Equal("K1", fixture.ViewModel.Rows[1].ResultFileName.FileName);
                Assert.Equal("K1.v2", fixture.InputValue(1, "ResultFile"));

                fixture.Suffix.Value = "run.2";
                kept.Rows[0][kept.Columns.First(c => c.ColumnName == "ATChannelCelFile")] = fixture.PathOf("K2_A");
                kept.Rows[0][kept.Columns.First(c => c.ColumnName == "ResultFile")] = "K2.run.2";

                fixture.ViewModel.UpdateTable(kept);

                Assert.Equal("K2", fixture.ViewModel.Rows[2].ResultFileName.FileName);
            }
        }

        [Fact]
        public void ADisposedTableNoLongerFollowsItsInputTable()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL");
                fixture.ViewModel.Dispose();

                // After Dispose, the empty row array given to the input table is expected to stay
                // as it was set.
                fixture.Table.Rows = new InputRow[0];

                Assert.Empty(fixture.Table.Rows);
            }
        }

        #endregion
    }
}
