/*
 * Runs the console program's entry point against a scripted reader file and checks the exact JSON
 * lines it prints. Enrol writes the script to a temporary file, points FPREADER_DEVICE at it,
 * captures Console output and invokes Main by reflection. Each test's script has the version as
 * its first line and one finger press per later line.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace ConsoleApp.Tests
{
    public class EnrolTests
    {
        // Runs the program's Main on a reader file holding the given text (no reader for null)
        // and returns the lines it wrote.
        private static string Enrol(string reader)
        {
            string path = null;
            // With a null script, path stays null, so SetEnvironmentVariable removes the variable
            // and the reader cannot connect.
            if (reader != null)
            {
                path = Path.GetTempFileName();
                File.WriteAllText(path, reader);
            }
            Environment.SetEnvironmentVariable("FPREADER_DEVICE", path);
            var output = new StringWriter();
            Console.SetOut(output);
            // Main is found by assembly name and called with an empty argument array.
            Assembly.Load("ConsoleApp").EntryPoint.Invoke(null, new object[] { new string[0] });
            // TrimEnd drops the trailing newline, since the expected raw string literals end
            // without one.
            return output.ToString().TrimEnd();
        }

        [Fact]
        public void TwoPressesWithAFailedScanRetriedThenMerge()
        {
            // The empty second line makes the first press fail, and the output shows press 1 being
            // asked for again; the two "a1" presses then match, so the merge returns "a1".
            Assert.Equal("""
                {"command":"ConnectUsb","success":true}
                {"command":"GetVersion","success":true,"verIndex":0,"strVersion":"FPR 1.0"}
                {"detecting":true,"no":1}
                {"command":"GetTemplet1","success":false}
                {"detecting":true,"no":1}
                {"command":"GetTemplet1","success":true}
                {"detecting":true,"no":2}
                {"command":"GetTemplet2","success":true}
                {"command":"GetMergeCharWithCloud","success":true,"strInfo":"a1"}
                """, Enrol("0 FPR 1.0\n\na1\na1\n"));
        }

        [Fact]
        public void VersionOneTakesAThirdPressBeforeTheMerge()
        {
            // With verIndex 1 the expected output asks for three presses before merging.
            Assert.Equal("""
                {"command":"ConnectUsb","success":true}
                {"command":"GetVersion","success":true,"verIndex":1,"strVersion":"FPR 2.0"}
                {"detecting":true,"no":1}
                {"command":"GetTemplet1","success":true}
                {"detecting":true,"no":2}
                {"command":"GetTemplet2","success":true}
                {"detecting":true,"no":3}
                {"command":"GetTemplet3","success":true}
                {"command":"GetMergeCharWithCloud","success":true,"strInfo":"a1"}
                """, Enrol("1 FPR 2.0\na1\na1\na1\n"));
        }

        [Fact]
        public void DifferentFingersDoNotMerge()
        {
            // "a1" and "b2" differ, so the merge fails.
            Assert.Equal("""
                {"command":"ConnectUsb","success":true}
                {"command":"GetVersion","success":true,"verIndex":0,"strVersion":"FPR 1.0"}
                {"detecting":true,"no":1}
                {"command":"GetTemplet1","success":true}
                {"detecting":true,"no":2}
                {"command":"GetTemplet2","success":true}
                {"command":"GetMergeCharWithCloud","success":false}
                """, Enrol("0 FPR 1.0\na1\nb2\n"));
        }

        [Fact]
        public void StopsAtAFailedConnectOrVersion()
        {
            // "FPR" is not a number, so GetVersion fails and nothing more is printed.
            Assert.Equal("""{"command":"ConnectUsb","success":false}""", Enrol(null));
            Assert.Equal("""
                {"command":"ConnectUsb","success":true}
                {"command":"GetVersion","success":false}
                """, Enrol("FPR 2.0\na1\na1\n"));
        }
    }
}
