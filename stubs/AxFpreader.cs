// Stand-in for the fingerprint reader's ActiveX control, which needs Windows and the USB reader.
// It plays a reader from the text file named by the environment variable FPREADER_DEVICE:
// line 1 is "<verIndex> <version text>", each further line one finger press, in order
// (an empty line is a press that did not read, any other text that scan's template).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AxFPREADERLib
{
    public class AxFpreader
    {
        private string[] lines = new string[0];
        private int next = 1;
        private readonly Dictionary<int, string> templets = new Dictionary<int, string>();

        public void CreateControl() { }
        public void BeginInit() { }

        public bool ConnectUsb()
        {
            string path = Environment.GetEnvironmentVariable("FPREADER_DEVICE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }
            lines = File.ReadAllLines(path);
            return true;
        }

        public bool GetVersion(ref int verIndex, ref string strVersion)
        {
            string[] parts = lines.Length > 0 ? lines[0].Split(' ', 2) : new string[0];
            if (parts.Length < 2 || parts[1] == ""
                || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int index))
            {
                return false;
            }
            verIndex = index;
            strVersion = parts[1];
            return true;
        }

        public bool OnoffLED(int state) => true;

        public bool DetectFinger() => next < lines.Length;

        public bool GetTemplet(int n)
        {
            string press = lines[next++];
            if (press == "")
            {
                return false;
            }
            templets[n] = press;
            return true;
        }

        public bool GetMergeCharWithCloud(ref string strInfo)
        {
            if (templets.Values.Distinct().Count() != 1)
            {
                return false;
            }
            strInfo = templets.Values.First();
            return true;
        }

        public bool DisConnectUsb() => true;
    }
}
