/*
 * Runs the built testTranse program in a fresh folder and checks two things: the page it writes to
 * tr.htm, and the error it reports when its stylesheet is missing.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class TestTranseTests
    {
        [Fact]
        public void TransformsEveryRecordWithDocumentAndScript()
        {
            string folder = ProgramRun.Setup("001_testTranse");
            string output = ProgramRun.Run(folder, "testTranse.exe");

            Assert.Contains("Transformation successfully completed!", output);
            string page = File.ReadAllText(Path.Combine(folder, "tr.htm"));
            // The title comes through document(''), the upper-case names through the C# script.
            Assert.Contains("<title>Records</title>", page);
            // Each record gives its number, name and city as separate cells; every cell is checked
            // alone, so their order is not tested.
            foreach (string cell in new[] { "1", "IVANOV", "Moscow", "2", "PETROV", "Kazan", "3", "SIDOROV", "Samara" })
                Assert.Contains("<td>" + cell + "</td>", page);
        }

        [Fact]
        public void MissingStylesheetIsReported()
        {
            string folder = ProgramRun.Setup("001_testTranse");
            // With getHtml.xslt deleted, the program must print an error, claim no success and
            // leave no tr.htm behind.
            File.Delete(Path.Combine(folder, "getHtml.xslt"));
            string output = ProgramRun.Run(folder, "testTranse.exe");

            Assert.Contains("*** Error:", output);
            Assert.DoesNotContain("successfully", output);
            Assert.False(File.Exists(Path.Combine(folder, "tr.htm")));
        }
    }
}
