/*
 * Checks that IsDistinct returns each cod value that occurs more than once, once each and in
 * order: A1 twice and B2 three times give A1, B2.
 */
using System.Data;
using HM_SQLSever;
using Xunit;

namespace HM.Tests
{
    public class HMSQLSeverTests
    {
        [Fact]
        public void IsDistinct_ReturnsTheRepeatedCodes()
        {
            DataTable table = new DataTable();
            table.Columns.Add("cod");
            foreach (string cod in new[] { "A1", "B2", "A1", "C3", "B2", "B2" })
                table.Rows.Add(cod);

            Assert.Equal(new[] { "A1", "B2" }, new SQLSeverOperation().IsDistinct(table));
        }
    }
}
