using System;
using System.Xml.Xsl;
using System.Xml;

namespace testTranse
{
    class Program
    {
        /// <summary>
        /// Passed with IS_SCRIPT to XsltSettings; with either false, a stylesheet relying on that
        /// feature fails in Load or Transform.
        /// </summary>
        const bool IS_DOCFUNC = true; // Support of document() function used inside XSLT script
        const bool IS_SCRIPT = true;  // Support of embedded script blocks
        const bool USE_DEBUG = true;  // Used to debug XSLT script
        const string XSL_FILE = "getHtml.xslt";
        const string INP_FILE = "tr.xml";
        const string OUT_FILE = "tr.htm";

        /// <summary>
        /// File names are relative, so they resolve against the working directory, not the
        /// executable's folder.
        /// </summary>
        static void Main(string[] args)
        {
            bool isTransf = false;
            // Try to transfom XML document
            try
            {
                // Set XsltSettings according to IS_DOCFUNC and IS_SCRIPT vars
                XsltSettings xsltSettings = new XsltSettings(IS_DOCFUNC, IS_SCRIPT);

                 // Create a new real compiled XSLT processor 
                XslCompiledTransform myTrans = new XslCompiledTransform(USE_DEBUG);

                // Load script from the file. Use XmlUrlResolver to know where
                // the file is located
                myTrans.Load(XSL_FILE, xsltSettings, new XmlUrlResolver());

                // Transform the file.
                myTrans.Transform(INP_FILE, OUT_FILE);
                // Reached only when both Load and Transform returned without throwing, so the
                // success message below never prints after a failed run.
                isTransf = true;
            }
            // Print exception message
            catch (Exception e)
            {
                Console.WriteLine("*** Error: " + e.ToString());
            }
            if (isTransf) Console.WriteLine("Transformation successfully completed!");
            // Press any key
            Console.WriteLine("Press any key to continue...");
            // Keeps the console open after either outcome.
            Console.ReadKey();
        }
    }
}
