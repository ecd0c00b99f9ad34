/*
 * Reads one worksheet table from an Excel .xlsx package with System.IO.Packaging and writes it out
 * as an XSD schema file and an XML data file. Main works out the file names from the command line,
 * opens the package and loads four required parts: shared strings, a numbered worksheet, a
 * numbered table and the XML maps. Three XSLT stylesheets then run in a fixed order. The first
 * turns the sheet and shared strings into intermediate XML, the second builds the schema from the
 * table and maps, and the third combines the intermediate XML, the table part and names read from
 * the schema into the final XML. Any exception is caught and printed, and the program then waits
 * for a key.
 */
using System;
using System.IO.Packaging;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace xlsx2xml
{
    class Program
    {
        /// <summary>
        /// Every input name, including one passed as args[0], is joined to this relative directory
        /// by plain string concatenation, so it resolves against the process working directory.
        /// </summary>
        private const string INPUT_DIR = @"..\..\..\..\XLSX\";
        /// <summary>
        /// Default workbook name, used only when no command-line argument is given.
        /// </summary>
        private const string INPUT_FILE = "Книга1.xlsx";

        /// <summary>
        /// The stylesheets are loaded by bare file name, so they must sit in the working directory
        /// at run time.
        /// </summary>
        private const string XSLT_SHEET_FILE = @"extractXlsxData.xslt";
        private const string XSLT_XSD_FILE = @"getSchemaTable.xslt";
        private const string XSLT_XML_FILE = @"getXml.xslt";

        private const string ENCODING_NAME = "utf-8";
        /// <summary>
        /// The {0} is filled once with ENCODING_NAME, and the trailing CRLF puts the declaration on
        /// its own line ahead of each transform result.
        /// </summary>
        private const string XML_PI_FORMAT = "<?xml version=\"1.0\" encoding=\"{0}\" standalone=\"yes\"?>\r\n";

        private const string ERR_FILE_NOTFOUND = "Not found file: ";
        private const string ERR_PACKAGE_NOTOPEN = "Not open package for file: ";
        private const string ERR_PACKAGEPART_NOTFOUND = "Not found PackagePart: ";
        private const string ERR_XMLDOC_NOTLOAD = "Not load XmlDocument: ";
        private const string ERR_XMLDOC_EMPTY = "Empty XmlDocument: ";

        /// <summary>
        /// Part URIs inside the package; the format strings take a number, so sheet 2 gives
        /// /xl/worksheets/sheet2.xml.
        /// </summary>
        private const string URI_XML_MAPS = @"/xl/xmlMaps.xml";
        private const string URI_SHARED_STRINGS = @"/xl/sharedStrings.xml";
        private const string URI_FORMAT_SHEET = "/xl/worksheets/sheet{0}.xml";
        private const string URI_FORMAT_TABLE = "/xl/tables/table{0}.xml";

        /// <summary>
        /// Defaults that args[2], args[3] and args[4] can override.
        /// </summary>
        private const int NUMBER_SHEET = 1;
        private const int NUMBER_TABLE = 1;
        private const int NUMBER_SCHEMA = 1;

        /// <summary>
        /// Expected arguments are [0] input workbook, [1] output XML path, [2] sheet number, [3]
        /// table number and [4] map id; all of them are optional and positional.
        /// </summary>
        static void Main(string[] args)
        {
            string inputFileName = INPUT_FILE;
            string outXmlName = string.Empty;
            string outXsdName = string.Empty;

            int numberSheet = NUMBER_SHEET;
            int numberTable = NUMBER_TABLE;
            int numberSchema = NUMBER_SCHEMA;

            int index;

            // Check params
            if (args.Length > 0)
                inputFileName = args[0];

            // A name with no dot gets ".xlsx" added, so "Book" becomes "Book.xlsx".
            index = inputFileName.LastIndexOf('.');
            if (index == -1)
            {
                inputFileName += ".xlsx";
            }

            if (args.Length > 1)
            {
                outXmlName = args[1];
            }
            else
            {
                // After the step above the name always contains a dot, so this Substring is in
                // range: "Book.xlsx" gives "Book.xml". The output path is not prefixed with
                // INPUT_DIR, so it lands in the working directory.
                index = inputFileName.LastIndexOf('.');
                outXmlName = inputFileName.Substring(0, index) + ".xml";
            }

            // An output name with no dot keeps its whole name before ".xsd".
            index = outXmlName.LastIndexOf('.');
            // For example, "data.xml" gives "data.xsd".
            outXsdName = outXmlName.Substring(0, index == -1 ? outXmlName.Length : index) + ".xsd";

            // Set only after both output files are saved, and it alone decides whether the success
            // message is printed.
            bool progressCompleted = false;

            // One builder is reused for the declaration, the part URIs and each transform result,
            // and every later use resets Length to 0 first.
            StringBuilder sb = new StringBuilder();

            Encoding encoding = Encoding.GetEncoding(ENCODING_NAME);
            string outPI = sb.AppendFormat(XML_PI_FORMAT, ENCODING_NAME).ToString();

            int firstPos = -1;

            try
            {
                string inputFile = INPUT_DIR + inputFileName;

                // Checked before Package.Open so that the error message names the full resolved
                // path.
                if (!System.IO.File.Exists(inputFile))
                {
                    throw new System.IO.FileNotFoundException(ERR_FILE_NOTFOUND + inputFile);
                }

                // Using Packaging API
                using (Package package = Package.Open(inputFile))
                {
                    if (package == null)
                    {
                        throw new NullReferenceException(ERR_PACKAGE_NOTOPEN + inputFile);
                    }

                    // Changing default values
                    if (args.Length > 2)
                    {
                        // A non-numeric argument makes Convert.ToInt32 throw a FormatException,
                        // which the outer catch reports like any other failure.
                        numberSheet = Convert.ToInt32(args[2]);
                    }
                    if (args.Length > 3)
                    {
                        numberTable = Convert.ToInt32(args[3]);
                    }
                    if (args.Length > 4)
                    {
                        numberSchema = Convert.ToInt32(args[4]);
                    }

                    // Working Package
                    // Get Shared String Table
                    Uri uriSharedStrings = new Uri(URI_SHARED_STRINGS, UriKind.Relative);
                    // Each of the four parts is required, and any missing or unloadable part ends
                    // the run through the outer catch.
                    PackagePart partSharedStrings = package.GetPart(uriSharedStrings);
                    if (partSharedStrings == null)
                    {
                        throw new NullReferenceException(ERR_PACKAGEPART_NOTFOUND + uriSharedStrings.ToString());
                    }

                    XmlDocument sharedStringsDoc = new XmlDocument();
                    // With a null resolver, the document does not fetch external resources while
                    // loading package content.
                    sharedStringsDoc.XmlResolver = null;
                    sharedStringsDoc.Load(partSharedStrings.GetStream());
                    if (sharedStringsDoc.DocumentElement == null)
                    {
                        throw new NullReferenceException(ERR_XMLDOC_NOTLOAD + uriSharedStrings.ToString());
                    }

                    // Get Worksheet(XSLX Data)
                    sb.Length = 0;
                    // The number is substituted directly into the part name; numberSheet 3 gives
                    // /xl/worksheets/sheet3.xml.
                    sb.AppendFormat(URI_FORMAT_SHEET, numberSheet);
                    Uri uriSheet = new Uri(sb.ToString(), UriKind.Relative);
                    PackagePart partSheet = package.GetPart(uriSheet);
                    if (partSheet == null)
                    {
                        throw new NullReferenceException(ERR_PACKAGEPART_NOTFOUND + uriSheet.ToString());
                    }

                    XmlDocument sheetDoc = new XmlDocument();
                    sheetDoc.XmlResolver = null;
                    sheetDoc.Load(partSheet.GetStream());
                    if (sheetDoc.DocumentElement == null)
                    {
                        throw new NullReferenceException(ERR_XMLDOC_NOTLOAD + uriSheet.ToString());
                    }

                    // Get Worksheet>Table
                    sb.Length = 0;
                    // Table parts are numbered separately from sheets, so numberTable 2 gives
                    // /xl/tables/table2.xml.
                    sb.AppendFormat(URI_FORMAT_TABLE, numberTable);
                    Uri uriTable = new Uri(sb.ToString(), UriKind.Relative);
                    PackagePart partTable = package.GetPart(uriTable);
                    if (partTable == null)
                    {
                        throw new NullReferenceException(ERR_PACKAGEPART_NOTFOUND + uriTable.ToString());
                    }

                    XmlDocument tableDoc = new XmlDocument();
                    tableDoc.XmlResolver = null;
                    tableDoc.Load(partTable.GetStream());
                    if (tableDoc.DocumentElement == null)
                    {
                        throw new NullReferenceException(ERR_XMLDOC_NOTLOAD + uriTable.ToString());
                    }

                    // Get XMLMaps
                    Uri uriXmlMaps = new Uri(URI_XML_MAPS, UriKind.Relative);
                    PackagePart partXmlMaps = package.GetPart(uriXmlMaps);
                    if (partXmlMaps == null)
                    {
                        throw new NullReferenceException(ERR_PACKAGEPART_NOTFOUND + uriXmlMaps.ToString());
                    }

                    XmlDocument xmlMapsDoc = new XmlDocument();
                    xmlMapsDoc.XmlResolver = null;
                    xmlMapsDoc.Load(partXmlMaps.GetStream());
                    if (xmlMapsDoc.DocumentElement == null)
                    {
                        throw new NullReferenceException(ERR_XMLDOC_NOTLOAD + uriXmlMaps.ToString());
                    }

                    // Extract values from Worksheet
                    XsltArgumentList xsltArgsList = new XsltArgumentList();

                    XslCompiledTransform xslt = new XslCompiledTransform();
                    xslt.Load(XSLT_SHEET_FILE);

                    // The sheet is the transform input, and the shared-string table is passed as
                    // the node-set parameter prmDocSharedStrings.
                    xsltArgsList.AddParam("prmDocSharedStrings", string.Empty, sharedStringsDoc.CreateNavigator());
                    string resultString = string.Empty;

                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        // Writing into a memory stream lets the result be handled as a string
                        // before it is saved or parsed again.
                        using (XmlTextWriter writer = new XmlTextWriter(ms, encoding))
                        {
                            xslt.Transform(sheetDoc.CreateNavigator(), xsltArgsList, writer);

                            sb.Length = 0;
                            // GetBuffer returns the whole internal buffer, which can be longer
                            // than the data, so decoding is limited to ms.Length bytes.
                            sb.Append(encoding.GetString(ms.GetBuffer(), 0, (int)ms.Length));
                            resultString = sb.ToString();

                            // Anything before the first '<' is dropped and the fixed declaration
                            // is put in front; output with no '<' becomes empty and triggers the
                            // exception below.
                            firstPos = resultString.IndexOf('<');
                            if (firstPos != -1)
                            {
                                resultString = outPI + resultString.Substring(firstPos);
                            }
                            else
                            {
                                resultString = string.Empty;
                            }

                            writer.Close();
                        }
                    }

                    // The message suffix names the stage that produced nothing.
                    if (resultString.Length == 0)
                    {
                        throw new NullReferenceException(ERR_XMLDOC_EMPTY + "OutXmlSheet");
                    }

                    // Get XSD Schema for Table
                    XsltArgumentList xsltArgsList2 = new XsltArgumentList();

                    XslCompiledTransform xslt2 = new XslCompiledTransform();
                    xslt2.Load(XSLT_XSD_FILE);

                    // The map number goes in as a string in prmMapID and the maps document as a
                    // node-set, while the table definition is the transform input.
                    xsltArgsList2.AddParam("prmMapID", string.Empty, numberSchema.ToString());
                    xsltArgsList2.AddParam("prmXmlMapsDoc", string.Empty, xmlMapsDoc.CreateNavigator());
                    string resultString2 = string.Empty;

                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        using (XmlTextWriter writer = new XmlTextWriter(ms, encoding))
                        {
                            xslt2.Transform(tableDoc.CreateNavigator(), xsltArgsList2, writer);

                            sb.Length = 0;
                            sb.Append(encoding.GetString(ms.GetBuffer(), 0, (int)ms.Length));
                            resultString2 = sb.ToString();

                            firstPos = resultString2.IndexOf('<');
                            if (firstPos != -1)
                            {
                                resultString2 = outPI + resultString2.Substring(firstPos);
                            }
                            else
                            {
                                resultString2 = string.Empty;
                            }

                            writer.Close();
                        }
                    }

                    if (resultString2.Length == 0)
                    {
                        throw new NullReferenceException(ERR_XMLDOC_EMPTY + "OutXsdSchema");
                    }

                    // Save Schema for Table
                    XmlDocument schemaTableDoc = new XmlDocument();
                    // Parsing before saving means malformed stylesheet output throws here and no
                    // .xsd file is written.
                    schemaTableDoc.LoadXml(resultString2);
                    schemaTableDoc.Save(outXsdName);

                    // If the schema root has no "id" attribute, the indexer returns null and
                    // .Value throws, which the outer catch reports.
                    string rootName = schemaTableDoc.DocumentElement.Attributes["id"].Value;

                    // The row name comes from the "name" attribute on the root of the table part.
                    string rowName = tableDoc.DocumentElement.Attributes["name"].Value;
                    
                    // Transform XML
                    XmlDocument tableDataDoc = new XmlDocument();
                    // The intermediate sheet XML from the first transform becomes the input of the
                    // final transform.
                    tableDataDoc.LoadXml(resultString);

                    XsltArgumentList xsltArgsList3 = new XsltArgumentList();

                    // With these settings, script blocks in the stylesheet are compiled and the
                    // XSLT document() function is unavailable.
                    XsltSettings settings = new XsltSettings();
                    settings.EnableDocumentFunction = false;
                    settings.EnableScript = true;
                    XslCompiledTransform xslt3 = new XslCompiledTransform();
                    // XmlUrlResolver resolves any imports or includes relative to the stylesheet
                    // file.
                    xslt3.Load(XSLT_XML_FILE, settings, new XmlUrlResolver());

                    // An empty name leaves the parameter unset, so the stylesheet's own default
                    // for prmRootName or prmRowName applies.
                    if (rootName.Length > 0)
                        xsltArgsList3.AddParam("prmRootName", string.Empty, rootName);

                    if (rowName.Length > 0)
                        xsltArgsList3.AddParam("prmRowName", string.Empty, rowName);

                    // The table part is passed as a node-set as well, so the stylesheet can read
                    // the table definition alongside the data.
                    xsltArgsList3.AddParam("prmDocTable", string.Empty, tableDoc.CreateNavigator());

                    string resultString3 = string.Empty;

                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        using (XmlTextWriter writer = new XmlTextWriter(ms, encoding))
                        {
                            xslt3.Transform(tableDataDoc.CreateNavigator(), xsltArgsList3, writer);

                            sb.Length = 0;
                            sb.Append(encoding.GetString(ms.GetBuffer(), 0, (int)ms.Length));
                            resultString3 = sb.ToString();

                            firstPos = resultString3.IndexOf('<');
                            if (firstPos != -1)
                            {
                                resultString3 = outPI + resultString3.Substring(firstPos);
                            }
                            else
                            {
                                resultString3 = string.Empty;
                            }

                            writer.Close();
                        }
                    }

                    if (resultString3.Length == 0)
                    {
                        throw new NullReferenceException(ERR_XMLDOC_EMPTY + "OutXml");
                    }

                    // Save Table Data XML
                    XmlDocument outXmlDataDoc = new XmlDocument();
                    // The final text is parsed again before saving, so output that is not
                    // well-formed fails here and no .xml file is written.
                    outXmlDataDoc.LoadXml(resultString3);
                    outXmlDataDoc.Save(outXmlName);
                    package.Close();
                }

                // Reached only when every step above finished without an exception.
                progressCompleted = true;
            }
            catch (Exception ex)
            {
                // Errors are printed with their stack trace; the program does not set an exit code
                // and still goes on to the prompt below.
                Console.WriteLine("*** Error: " + ex.ToString());
            }

            if (progressCompleted)
            {
                // Printed only on success.
                Console.WriteLine("Convert to html successfully completed!");
            }

            Console.WriteLine("Press any key to continue...");
            // Waits for a key so the console window stays open.
            Console.ReadKey();
        }
    }
}
