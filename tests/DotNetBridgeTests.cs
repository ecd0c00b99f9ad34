/*
 * Checks the reflection bridge in two ways: by running the built testDotNetBridge program through
 * ProgramRun and matching the start of what it prints, and by driving a DotNetBridge object
 * directly. In the direct tests, each failing call is followed by AssertFailed and each succeeding
 * call by AssertCleared. Together they show that every call resets Error and ErrorMessage before
 * it runs, so an earlier failure never lingers. When an invoked member fails, its message is
 * compared with the one the same call throws without reflection.
 */
using System;
using System.Text;
using DotNetBridgeLib;
using Xunit;

namespace Tests
{
    public class DotNetBridgeTests
    {
        [Fact]
        public void ProgramComputesThroughTheBridge()
        {
            string folder = ProgramRun.Setup("002_testDotNetBridge");
            string output = ProgramRun.Run(folder, "testDotNetBridge.exe");

            Assert.DoesNotContain("*** Error", output);
            // Carriage returns are removed so the expected newlines match either line ending, and
            // StartsWith lets the program print more after the two results.
            Assert.StartsWith("Result: /xl/sharedStrings.xml\nOk!\nResult: Sample text\nOk!\n", output.Replace("\r", ""));
        }

        [Fact]
        public void FailedLookupsSetTheErrorUntilTheNextSuccessfulCall()
        {
            DotNetBridge bridge = new DotNetBridge();

            // This name cannot be loaded, so LoadAssembly returns false with the error set, and
            // the next load, of the assembly holding Uri, must clear it.
            Assert.False(bridge.LoadAssembly("NoSuchAssembly, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
            AssertFailed(bridge);
            Assert.True(bridge.LoadAssembly(typeof(Uri).Assembly.FullName));
            AssertCleared(bridge);

            // FindType finds no such type in the loaded assembly, and Type.GetType is told to
            // throw, so the lookup fails before GetConstructor runs.
            Assert.Null(bridge.GetConstructorInfo_TwoParms("System.NoSuchType", "System.String", "System.UriKind"));
            AssertFailed(bridge);
            // Both parameter types resolve, but Uri has no constructor taking two Int32 values, so
            // GetConstructor returns null and the bridge throws MissingMethodException itself.
            Assert.Null(bridge.GetConstructorInfo_TwoParms("System.Uri", "System.Int32", "System.Int32"));
            AssertFailed(bridge);
            Assert.NotNull(bridge.GetConstructorInfo_TwoParms("System.Uri", "System.String", "System.UriKind"));
            AssertCleared(bridge);

            // The method is looked up on the runtime type of the target, Encoding.UTF8, not on a
            // type of the loaded assembly.
            Assert.Null(bridge.GetMethodInfo_ThreeParms(Encoding.UTF8, "NoSuchMethod", "System.Byte[]", "System.Int32", "System.Int32"));
            AssertFailed(bridge);
            Assert.NotNull(bridge.GetMethodInfo_ThreeParms(Encoding.UTF8, "GetString", "System.Byte[]", "System.Int32", "System.Int32"));
            AssertCleared(bridge);
        }

        [Fact]
        public void FailedCallsReportTheCalledMembersMessage()
        {
            DotNetBridge bridge = new DotNetBridge();
            bridge.LoadAssembly(typeof(Uri).Assembly.FullName);

            object constructor = bridge.GetConstructorInfo_TwoParms("System.Uri", "System.String", "System.UriKind");
            // The text no uri is not an absolute URI, so the constructor throws inside Invoke;
            // Call unwraps the TargetInvocationException, which is why the message must equal that
            // of the direct UriFormatException.
            Assert.Null(bridge.CreateInstance_ConstructorInfo_TwoParms(constructor, "no uri", UriKind.Absolute));
            Assert.True(bridge.Error);
            Assert.Equal(Assert.Throws<UriFormatException>(() => new Uri("no uri", UriKind.Absolute)).Message, bridge.ErrorMessage);

            object method = bridge.GetMethodInfo_ThreeParms(Encoding.UTF8, "GetString", "System.Byte[]", "System.Int32", "System.Int32");
            // Reading 2 bytes from index 0 of a one-byte array runs past its end; ThrowsAny
            // accepts whichever ArgumentException subtype the direct call throws.
            Assert.Null(bridge.InvokeMethod_MethodInfo_ThreeParms(Encoding.UTF8, method, new byte[1], 0, 2));
            Assert.True(bridge.Error);
            Assert.Equal(Assert.ThrowsAny<ArgumentException>(() => Encoding.UTF8.GetString(new byte[1], 0, 2)).Message, bridge.ErrorMessage);
        }

        private static void AssertFailed(DotNetBridge bridge)
        {
            Assert.True(bridge.Error);
            Assert.NotEmpty(bridge.ErrorMessage);
        }

        private static void AssertCleared(DotNetBridge bridge)
        {
            Assert.False(bridge.Error);
            Assert.Equal(string.Empty, bridge.ErrorMessage);
        }
    }
}
