/*
 * Checks the CSV helper on a file in a fresh temporary folder: the header comes first and the
 * lines follow in the order they were written.
 */
using System.IO;
using DrariRia;
using Xunit;

namespace HM.Tests
{
    public class CSVOperaterTests
    {
        [Fact]
        public void CreateCSV_WritesTheHeaderAndWriteCSV_AppendsLines()
        {
            string file = Path.Combine(TempFolder.Create(), "log.csv");

            CSVOperater.Csvoperater.CreateCSV(file, "Time,Camera,Result");
            CSVOperater.Csvoperater.WriteCSV(file, "08:00,Cam1,OK");
            CSVOperater.Csvoperater.WriteCSV(file, "08:01,Cam2,NG");

            Assert.Equal(new[] { "Time,Camera,Result", "08:00,Cam1,OK", "08:01,Cam2,NG" }, File.ReadAllLines(file));

            // A second CreateCSV on a file that already has lines replaces all of its content with
            // the new header, so calling it again loses every logged line.
            CSVOperater.Csvoperater.CreateCSV(file, "Time,Camera");
            Assert.Equal(new[] { "Time,Camera" }, File.ReadAllLines(file));
        }
    }
}
