/*
 * Runs the built xlsx2html program. A run with no arguments must turn the workbook Книга1 into
 * Книга1.htm with the expected title and cells. Bad argument lists must print an error and write
 * no page.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class Xlsx2HtmlTests
    {
        [Fact]
        public void WritesTheTableAsPage()
        {
            string folder = ProgramRun.Setup("003_xlsx2html");
            string output = ProgramRun.Run(folder, "xlsx2html.exe");

            Assert.Contains("Convert to html successfully completed!", output);
            XDocument page = XDocument.Load(Path.Combine(folder, "Книга1.htm"));
            Assert.Equal("Item", page.Descendants("title").Single().Value);
            // Each tr becomes an array of its cell texts, so rows compare as a whole, order
            // included, and an empty cell shows as an empty string.
            string[][] rows = page.Descendants("tr").Select(r => r.Elements().Select(c => c.Value).ToArray()).ToArray();
            Assert.Equal(new[]
            {
                new[] { "Name", "Count", "Note" },
                new[] { "Яблоко", "12", "красное" },
                new[] { "Груша", "7.5", "" },
                new[] { "Слива", "3", "синяя" },
            }, rows);
        }

        /// <summary>
        /// Each InlineData is a whole argument list passed through params; Setup deletes earlier
        /// .htm files, so any page found here came from this run.
        /// </summary>
        [Theory]
        [InlineData("Нет")]
        [InlineData("Книга1", "out.htm", "5")]
        [InlineData("Книга1", "out.htm", "x")]
        public void ErrorsWriteNoPage(params string[] args)
        {
            string folder = ProgramRun.Setup("003_xlsx2html");
            string output = ProgramRun.Run(folder, "xlsx2html.exe", args);

            Assert.Contains("*** Error:", output);
            Assert.Empty(Directory.GetFiles(folder, "*.htm"));
        }
    }
}
