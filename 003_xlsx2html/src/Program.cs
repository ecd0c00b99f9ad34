/*
 * Converts one worksheet of an .xlsx workbook into an HTML file using two XSLT passes. Main takes
 * the input and output names from the command line and opens the workbook as an OPC package. It
 * then loads the shared-strings part, the chosen worksheet part and the chosen table part into
 * XmlDocuments. The first stylesheet transforms the worksheet, with the shared strings passed as a
 * parameter, and its output is reparsed as a new document. The second stylesheet turns that
 * document into HTML with the table part as a parameter, and the result is written to the output
 * file.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO.Packaging;

namespace xlsx2html
{
    class Program
    {
        /// <summary>
        /// The input path is always this prefix plus the file name, even when the name comes from
        /// the command line, and it is resolved against the current working directory.
        /// </summary>
        const string INPUT_DIR = @"..\..\..\..\XLSX\";
        const string INPUT_FILE = "Книга1.xlsx";
        const string XSLT_SHEET_FILE = "extractXlsxData.xslt";
        const string XSLT_HTML_FILE = "getHtml.xslt";
        const string ENCODING_NAME = "utf-8";
        /// <summary>
        /// Put in front of the first transform's output before that output is reparsed; {0}
        /// receives ENCODING_NAME.
        /// </summary>
        const string XML_PI_FORMAT = "<?xml version=\"1.0\" encoding=\"{0}\" standalone=\"yes\"?>\r\n";

        const string ERR_FILE_NOTFOUND = "Not found file: ";
        const string ERR_PACKAGE_NOTOPEN = "Not open package for file: ";
        const string ERR_PACKAGEPART_NOTFOUND = "Not found PackagePart: ";
        const string ERR_XMLDOC_NOTLOAD = "Not load XmlDocument: ";
        const string ERR_XMLDOC_EMPTY = "Empty XmlDocument: ";

        const string URI_SHARED_STRINGS = "/xl/sharedStrings.xml";
        /// <summary>
        /// {0} is a part number, not a sheet name: a sheet argument of 2 gives
        /// /xl/worksheets/sheet2.xml.
        /// </summary>
        const string URI_FORMAT_SHEET = "/xl/worksheets/sheet{0}.xml";
        const string URI_FORMAT_TABLE = "/xl/tables/table{0}.xml";

        /// <summary>
        /// Defaults used when the third or fourth command-line argument is absent.
        /// </summary>
        const int NUMBER_SHEET  = 1;
        const int NUMBER_TABLE = 1;

        static void Main(string[] args)
        {
            string strInputFile = INPUT_FILE;
            string strOutputFile = string.Empty;
            int intSheetFile = NUMBER_SHEET;
            int intTableFile = NUMBER_TABLE;
            int indx;
            bool flgSuccess;
            StringBuilder sbXmlString;
            Encoding enc;
            string strXmlPI;
            int intFirstPos;

            // Get command line arguments
            if (args.Length > 0)
            {
                strInputFile = args[0];
            }

            // Any dot counts as an extension, so "Книга1" becomes "Книга1.xlsx", while a name such
            // as "a.b" is left as it is.
            indx = strInputFile.LastIndexOf('.');
            if (indx == -1)
            {
                strInputFile += ".xlsx";
            }

            if (args.Length > 1)
            {
                strOutputFile = args[1];
            }
            else
            {
                // The earlier step guarantees a dot, so indx is never -1 here. For example,
                // "report.xlsx" gives "report.htm", a path relative to the working directory
                // rather than to INPUT_DIR.
                indx = strInputFile.LastIndexOf('.');
                strOutputFile = strInputFile.Substring(0, indx) + ".htm";
            }

            // Start Process
            flgSuccess = false;
            sbXmlString = new StringBuilder();
            enc = Encoding.GetEncoding(ENCODING_NAME);
            // The builder is reused throughout, so each later use first clears it by setting
            // Length to 0.
            strXmlPI = sbXmlString.AppendFormat(XML_PI_FORMAT, ENCODING_NAME).ToString();
            intFirstPos = -1;

            // Open package

            try
            {
                string strInputFileFullPath = INPUT_DIR + strInputFile;

                if (!File.Exists(strInputFileFullPath))
                {
                    throw new System.IO.FileNotFoundException(ERR_FILE_NOTFOUND + strInputFileFullPath);
                }

                // Everything below runs inside this using block, so the package is disposed even
                // when a later step throws.
                using (Package pkg = Package.Open(strInputFileFullPath))
                {
                    if (pkg == null)
                    {
                        throw new System.NullReferenceException(ERR_PACKAGE_NOTOPEN + strInputFileFullPath);
                    }

                    if (args.Length > 2)
                    {
                        // A non-numeric argument makes Convert.ToInt32 throw FormatException,
                        // which the outer catch reports.
                        intSheetFile = Convert.ToInt32(args[2]);
                    }

                    if (args.Length > 3)
                    {
                        intTableFile = Convert.ToInt32(args[3]);
                    }

                    // Create Uri for sharedStrings.xml and get package part
                    Uri uriSharedStrings = new Uri(URI_SHARED_STRINGS, UriKind.Relative);
                    // Without this part the conversion stops here, because the first stylesheet
                    // depends on the shared strings.
                    PackagePart pkgprtSharedStrings = pkg.GetPart(uriSharedStrings);
                    if (pkgprtSharedStrings == null)
                    {
                        throw new System.NullReferenceException(ERR_PACKAGEPART_NOTFOUND + uriSharedStrings.ToString());
                    }

                    // Create document of sharedStrings.xml
                    XmlDocument xdocSharedStrings = new XmlDocument();
                    xdocSharedStrings.Load(pkgprtSharedStrings.GetStream());
                    if (xdocSharedStrings.DocumentElement == null)
                    {
                        throw new System.NullReferenceException(ERR_XMLDOC_NOTLOAD + uriSharedStrings.ToString());
                    }

                    // Create Uri for XLSX sheet file and get package part
                    sbXmlString.Length = 0;
                    sbXmlString.AppendFormat(URI_FORMAT_SHEET, intSheetFile);
                    Uri uriSheetXml = new Uri(sbXmlString.ToString(), UriKind.Relative);
                    PackagePart pkgprtSheetXml = pkg.GetPart(uriSheetXml);
                    if (pkgprtSheetXml == null)
                    {
                        throw new System.NullReferenceException(ERR_PACKAGEPART_NOTFOUND + uriSheetXml.ToString());
                    }

                    // Create document of XLSX sheet file
                    XmlDocument xdocSheetXml = new XmlDocument();
                    xdocSheetXml.Load(pkgprtSheetXml.GetStream());
                    if (xdocSheetXml.DocumentElement == null)
                    {
                        throw new System.NullReferenceException(ERR_XMLDOC_NOTLOAD + uriSheetXml.ToString());
                    }

                    // Create Uri for table file and get package part
                    sbXmlString.Length = 0;
                    sbXmlString.AppendFormat(URI_FORMAT_TABLE, intTableFile);
                    Uri uriTable = new Uri(sbXmlString.ToString(), UriKind.Relative);
                    PackagePart pkgprtTable = pkg.GetPart(uriTable);
                    if (pkgprtTable == null)
                    {
                        throw new System.NullReferenceException(ERR_PACKAGEPART_NOTFOUND + uriTable.ToString());
                    }

                    // Create document of table file
                    XmlDocument xdocTable = new XmlDocument();
                    xdocTable.Load(pkgprtTable.GetStream());
                    if (xdocTable.DocumentElement == null)
                    {
                        throw new System.NullReferenceException(ERR_XMLDOC_NOTLOAD + uriTable.ToString());
                    }


                    // Extract sheet data
                    XsltArgumentList xsltArgsExtract = new XsltArgumentList();
                    XslCompiledTransform xsltExtract = new XslCompiledTransform();
                    xsltExtract.Load(XSLT_SHEET_FILE);

                    // Passed under the name prmDocSharedStrings with an empty namespace URI. The
                    // stylesheet must declare a parameter with that exact name to receive the
                    // navigator.
                    xsltArgsExtract.AddParam("prmDocSharedStrings", String.Empty, xdocSharedStrings.CreateNavigator());

                    string strXmlSheetString = string.Empty;

                    using (MemoryStream msSheet = new MemoryStream())
                    {
                        using (XmlTextWriter xmlWriter = new XmlTextWriter(msSheet, enc))
                        {
                            xsltExtract.Transform(xdocSheetXml.CreateNavigator(), xsltArgsExtract, xmlWriter);
                            sbXmlString.Length = 0;
                            // GetBuffer returns the whole internal array, which can be longer than
                            // the data, so decoding is limited to msSheet.Length bytes.
                            sbXmlString.Append(enc.GetString(msSheet.GetBuffer(), 0, (int)msSheet.Length));
                            strXmlSheetString = sbXmlString.ToString();
                            // Cutting at the first '<' drops anything the writer put before the
                            // markup, such as a decoded byte order mark. That leaves strXmlPI as
                            // the only text before the root element.
                            intFirstPos = strXmlSheetString.IndexOf('<');
                            if (intFirstPos != -1)
                            {
                                strXmlSheetString = strXmlPI + strXmlSheetString.Substring(intFirstPos);
                            }
                            else
                            {
                                // Output with no markup at all is turned into an empty string,
                                // which the check below reports as an empty document.
                                strXmlSheetString = string.Empty;
                            }
                            xmlWriter.Close();
                        }
                    }

                    if (strXmlSheetString.Length == 0)
                    {
                        throw new System.NullReferenceException(ERR_XMLDOC_EMPTY + "OutXmlSheet");
                    }

                    XmlDocument xdocOutXmlSheet = new XmlDocument();
                    // Reparsing the text gives the second transform a document to navigate instead
                    // of a raw stream.
                    xdocOutXmlSheet.LoadXml(strXmlSheetString);


                    // Convert sheet data to html
                    XsltArgumentList xsltArgsHtml = new XsltArgumentList();
                    // The arguments are enableDocumentFunction = false and enableScript = true, so
                    // getHtml.xslt may contain script blocks but cannot call document(). The
                    // XmlUrlResolver lets it resolve includes relative to its own location.
                    XsltSettings settingsForTransform = new XsltSettings(false, true);
                    XslCompiledTransform xsltHtml = new XslCompiledTransform();
                    xsltHtml.Load(XSLT_HTML_FILE, settingsForTransform, new XmlUrlResolver());

                    // The stylesheet receives the encoding name and the table part as parameters
                    // named prmEncoding and prmDocTable.
                    xsltArgsHtml.AddParam("prmEncoding", String.Empty, ENCODING_NAME);
                    xsltArgsHtml.AddParam("prmDocTable", String.Empty, xdocTable.CreateNavigator());

                    string strXmlHtmlString = string.Empty;

                    using (MemoryStream msHtml = new MemoryStream())
                    {
                        using (XmlTextWriter xmlWriter = new XmlTextWriter(msHtml, enc))
                        {
                            xsltHtml.Transform(xdocOutXmlSheet.CreateNavigator(), xsltArgsHtml, xmlWriter);
                            sbXmlString.Length = 0;
                            sbXmlString.Append(enc.GetString(msHtml.GetBuffer(), 0, (int)msHtml.Length));
                            strXmlHtmlString = sbXmlString.ToString();
                            intFirstPos = strXmlHtmlString.IndexOf('<');
                            if (intFirstPos != -1)
                            {
                                // Unlike the first pass, no declaration is added; the HTML text
                                // starts at its first '<'.
                                strXmlHtmlString = strXmlHtmlString.Substring(intFirstPos);
                            }
                            else
                            {
                                strXmlHtmlString = string.Empty;
                            }
                            xmlWriter.Close();
                        }
                    }

                    if (strXmlHtmlString.Length == 0)
                    {
                        throw new System.NullReferenceException(ERR_XMLDOC_EMPTY + "OutHtml");
                    }

                    // Save Html-document in output file
                    using (TextWriter tw = new StreamWriter(strOutputFile, false, enc))
                    {
                        tw.Write(strXmlHtmlString);
                    }

                    // The using block also disposes the package, so this explicit Close only
                    // releases it earlier.
                    pkg.Close();
                }

                // Reached only when every step above has finished without throwing.
                flgSuccess = true;
            }
            catch (Exception exc)
            {
                // Every failure, including the NullReferenceExceptions thrown above for missing
                // parts, is printed with its stack trace. Execution then continues, so the success
                // message is skipped.
                Console.WriteLine("*** Error: " + exc.ToString());
            }

            if (flgSuccess)
            {
                Console.WriteLine("Convert to html successfully completed!");
            }

            Console.WriteLine("Press any key to continue...");
            // Blocks until a key is pressed, so the console output stays visible whether the
            // conversion succeeded or failed.
            Console.ReadKey();
        }
    }
}
