/*
 * Runs the built xlsx2xml program with default or given arguments and reads back the XML and
 * schema it writes. ReadValid checks that the schema's id names the root element, then validates
 * the XML against that schema. It then flattens each row into one line of name=value pairs for
 * comparison. Argument lists that point at a missing table or map must print an error and write no
 * XML.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using Xunit;

namespace Tests
{
    public class Xlsx2XmlTests
    {
        [Fact]
        public void WritesTheTableAsXmlThatValidatesAgainstItsSchema()
        {
            string folder = ProgramRun.Setup("004_xlsx2xml");
            ProgramRun.Run(folder, "xlsx2xml.exe");

            // The values come through as text exactly as they are in the sheet, so 7.5 stays 7.5
            // and an empty Note stays empty.
            Assert.Equal(new[]
            {
                "Item: Name=Яблоко Count=12 Note=красное",
                "Item: Name=Груша Count=7.5 Note=",
                "Item: Name=Слива Count=3 Note=синяя",
            }, ReadValid(folder, "Книга1", "Items"));
        }

        [Fact]
        public void WritesAnotherTableUnderTheGivenName()
        {
            string folder = ProgramRun.Setup("004_xlsx2xml");
            // ReadValid expects products.xml and a schema named products.xsd beside it, both
            // derived from the output name given here.
            ProgramRun.Run(folder, "xlsx2xml.exe", "Книга1", "products.xml", "2", "2", "2");

            Assert.Equal(new[]
            {
                "Product: Code=A-1 Title=Чай",
                "Product: Code=B-2 Title=Кофе",
            }, ReadValid(folder, "products", "Products"));
        }

        [Fact]
        public void AnOutputNameWithNoDotGetsItsSchemaBesideIt()
        {
            string folder = ProgramRun.Setup("004_xlsx2xml");
            // With no dot in the output name, the XML keeps the bare name products while the
            // schema gets .xsd appended, as the two loads below show.
            ProgramRun.Run(folder, "xlsx2xml.exe", "Книга1", "products", "2", "2", "2");

            Assert.Equal("Products", XDocument.Load(Path.Combine(folder, "products")).Root.Name.LocalName);
            Assert.Equal("Products", XDocument.Load(Path.Combine(folder, "products.xsd")).Root.Attribute("id").Value);
        }

        [Theory]
        [InlineData("1", "9")]
        [InlineData("7", "1")]
        public void MissingMapOrTableWritesNoXml(string table, string map)
        {
            string folder = ProgramRun.Setup("004_xlsx2xml");
            string output = ProgramRun.Run(folder, "xlsx2xml.exe", "Книга1", "out.xml", "1", table, map);

            Assert.Contains("*** Error:", output);
            // Setup gives a fresh folder, so any out.xml here would have been written by this run
            // despite the error.
            Assert.False(File.Exists(Path.Combine(folder, "out.xml")));
        }

        /// <summary>The rows of name.xml, checked against name.xsd, whose id names the root.</summary>
        private static IEnumerable<string> ReadValid(string folder, string name, string root)
        {
            string xsd = Path.Combine(folder, name + ".xsd");
            Assert.Equal(root, XDocument.Load(xsd).Root.Attribute("id").Value);
            XmlSchemaSet schemas = new XmlSchemaSet();
            // Passing null as the target namespace makes XmlSchemaSet take it from the schema file
            // itself.
            schemas.Add(null, xsd);
            XDocument xml = XDocument.Load(Path.Combine(folder, name + ".xml"));
            List<string> errors = new List<string>();
            // The handler collects errors and warnings instead of throwing, so every problem
            // appears together when Assert.Empty fails.
            xml.Validate(schemas, (sender, e) => errors.Add(e.Message));
            Assert.Empty(errors);
            Assert.Equal(root, xml.Root.Name.LocalName);
            // For example, an Item element with children Name, Count and Note becomes "Item:
            // Name=Груша Count=7.5 Note="; ToList reads the document before the method returns.
            return xml.Root.Elements().Select(r => r.Name + ":" + string.Concat(r.Elements().Select(c => " " + c.Name + "=" + c.Value))).ToList();
        }
    }
}
