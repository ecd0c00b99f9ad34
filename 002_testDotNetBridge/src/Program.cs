/*
 * Drives the DotNetBridge wrapper from a console program. It loads the System assembly by its full
 * display name, looks up a two-argument System.Uri constructor by type-name strings, and builds a
 * relative Uri through that constructor. It then encodes text into a memory stream with a named
 * code page and decodes it back by calling Encoding.GetString through the bridge. After each
 * bridge call it checks for a null result or the bridge's Error and ErrorMessage members. Any
 * exception is printed before the program waits for a key.
 */
using System;
using DotNetBridgeLib;

namespace testDotNetBridge
{
    class Program
    {
        const string ASSEMBLY_SYSTEM = "System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        const string ENCODING_NAME = "windows-1251";

        static void Main(string[] args)
        {
            try
            {
                DotNetBridge assTest = new DotNetBridge();

                if (!assTest.LoadAssembly(ASSEMBLY_SYSTEM))
                    throw new NullReferenceException("Can not LoadAssembly: " + assTest.ErrorMessage);


                // The overload is chosen by parameter type names as strings, here Uri(string,
                // UriKind).
                object objResCI = assTest.GetConstructorInfo_TwoParms("System.Uri", "System.String", "System.UriKind");

                if (objResCI == null)
                    throw new NullReferenceException("Can not GetConstructor: " + assTest.ErrorMessage);

                // The path has no scheme, so it is passed with UriKind.Relative.
                object objRes = assTest.CreateInstance_ConstructorInfo_TwoParms(objResCI, "/xl/sharedStrings.xml", UriKind.Relative);

                if (objRes == null)
                {
                    if (assTest.ErrorMessage.Length > 0)
                        Console.WriteLine("*** Error: " + assTest.ErrorMessage);
                    else Console.WriteLine("*** Error: Unknown error");
                }
                else
                {
                    Console.WriteLine("Result: " + objRes.ToString());
                    Console.WriteLine("Ok!");
                }
                objResCI = null; objRes = null;

                System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(ENCODING_NAME);
                
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(stream, encoding))
                    {
                        writer.Write("Sample text");
                        // Flush pushes the writer's buffered bytes into the stream; without it
                        // Length could be 0 and the buffer empty.
                        writer.Flush();

                        // GetBuffer returns the whole underlying array, which can be longer than
                        // the written data. The real length is therefore passed as the count: 11
                        // bytes for "Sample text", since windows-1251 writes no preamble.
                        object[] obj = { stream.GetBuffer(), (int)stream.Length};
                        
                        object objMI = assTest.GetMethodInfo_ThreeParms(encoding, "GetString", "System.Byte[]", "System.Int32", "System.Int32");
                        if (assTest.Error || assTest.ErrorMessage.Length > 0)
                            throw new NullReferenceException(assTest.ErrorMessage);
                        // Arguments are (buffer, 0, 11), which decode from offset 0 over the
                        // written bytes only.
                        object objResMI = assTest.InvokeMethod_MethodInfo_ThreeParms(encoding, objMI, obj[0], 0, obj[1]);
                        if (assTest.Error || assTest.ErrorMessage.Length > 0)
                            throw new NullReferenceException(assTest.ErrorMessage);
                        Console.WriteLine("Result: " + objResMI.ToString());
                        Console.WriteLine("Ok!");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("*** Error: " + ex.ToString());
            }

            Console.WriteLine("Press any key to continue...");
            // Keeps the console window open until a key is pressed.
            Console.ReadKey();
        }
    }
}
