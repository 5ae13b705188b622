/*
 * Sorts one mixed list under both flag values of AlphaNumericComparer: digit runs compare by
 * value, so "a9" and "a009b" come before "a10", and the flag moves "" and null together to the end
 * (true) or to the start (false).
 */
using System.Linq;
using Xunit;
using Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.Tests
{
    /// <summary>
    /// The natural order the table sorts files and attributes in.
    /// </summary>
    public class AlphaNumericComparerTests
    {
        [Fact]
        public void NumbersCompareByValueAndEmptiesGoLastOrFirstByTheFlag()
        {
            var values = new[] { "a10", "", "a9", "b1", "a009b", null, "a" };

            Assert.Equal(new[] { "a", "a9", "a009b", "a10", "b1", "", null }, values.OrderBy(v => v, new AlphaNumericComparer(true)));
            Assert.Equal(new[] { "", null, "a", "a9", "a009b", "a10", "b1" }, values.OrderBy(v => v, new AlphaNumericComparer(false)));
        }
    }
}
