using System.Linq;
using Xunit;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.Tests
{
    public class CelFileSelectionTableTests
    {
        [Fact]
        public void AddFilesCommandAddsRowsAndWritesPathsWithoutExtensionToTheInputTable()
        {
            using (var fixture = new TableFixture())
            {
                fixture.AddFiles(0, "S1_A.CEL", "S2_A.CEL");

                Assert.Equal(new[] { "S1_A.CEL", "S2_A.CEL" }, fixture.FileNamesOf(0));
                var celColumn = fixture.Table.Columns.First(c => c.ColumnName == "ATChannelCelFile");
                Assert.Equal(new[] { fixture.PathOf("S1_A"), fixture.PathOf("S2_A") }, fixture.Table.Rows.Select(r => r[celColumn]));
            }
        }
    }
}
