/*
 * Checks how CelFileViewModel finds the ARR file of a CEL file and reads its attributes, with
 * TableFixture writing both kinds of file into one folder. The three cases are an ARR file that
 * has the CEL file's own name, another ARR file in the folder whose listed ids include the id the
 * CEL file was written with, and no ARR file that lists that id at all.
 */
using System.Linq;
using Xunit;
using Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.Tests
{
    /// <summary>
    /// The ARR attributes a CEL file's view model finds for it.
    /// </summary>
    public class CelFileAttributeTests
    {
        [Fact]
        public void TheArrFileOfTheCelFilesNameGivesItsAttributes()
        {
            using (var fixture = new TableFixture())
            {
                string cel = fixture.WriteCel("P1_A.CEL", "g1");
                fixture.WriteArr("P1_A.ARR", new[] { "g1" }, "Patient", "Smith");
                var columns = new AttributeColumns();

                var celFile = new CelFileViewModel(cel, columns);

                Assert.Equal(fixture.PathOf("P1_A.ARR"), celFile.ArrFilePath);
                Assert.Equal("Smith", celFile.Attributes["Patient"]);
                Assert.Null(celFile.Attributes["Unknown"]);
                // The shared AttributeColumns collects the keys of the attributes found, and the
                // lookup of "Unknown" gives null without adding a column.
                Assert.Equal(new[] { "Patient" }, columns.ColumnKeys);
            }
        }

        [Fact]
        public void AnArrFileOfTheFolderListingTheArrayIdGivesItsAttributesWithValuesJoined()
        {
            using (var fixture = new TableFixture())
            {
                string cel = fixture.WriteCel("P2_A.CEL", "g2");
                // P2_A.ARR has the CEL file's name but lists a different id, so Batch.ARR is
                // expected to be chosen, and its two Tissue values are joined with ", ".
                fixture.WriteArr("P2_A.ARR", new[] { "other" }, "Patient", "Wrong");
                fixture.WriteArr("Batch.ARR", new[] { "g3", "g2" }, "Tissue", "Lung", "Liver");

                var celFile = new CelFileViewModel(cel, new AttributeColumns());

                Assert.Equal(fixture.PathOf("Batch.ARR"), celFile.ArrFilePath);
                Assert.Equal("Lung, Liver", celFile.Attributes["Tissue"]);
                Assert.Null(celFile.Attributes["Patient"]);
            }
        }

        [Fact]
        public void ACelFileNoArrFileListsHasNoAttributes()
        {
            using (var fixture = new TableFixture())
            {
                string cel = fixture.WriteCel("P3_A.CEL", "g9");
                fixture.WriteArr("Batch.ARR", new[] { "g1" }, "Patient", "Smith");

                var celFile = new CelFileViewModel(cel, new AttributeColumns());

                Assert.Null(celFile.ArrFilePath);
                Assert.Empty(celFile.Attributes);
            }
        }
    }
}
