/*
 * Walks a fingerprint reader through an enrollment sequence and reports each step as one JSON
 * object per console line. Main connects over USB and reads the version, then turns the LED on.
 * For each capture it waits in DetectDevice for a finger, then calls GetTemplet with index 0, then
 * 1, then 2 only when verIndex is 1, retrying each capture until it succeeds. It then asks
 * GetMergeCharWithCloud for the merged result, prints it, and calls CloseDevice to switch the LED
 * off and disconnect.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ConsoleApp
{
    class Program
    {
        /// <summary>
        /// The ActiveX reader control is created on this thread, and ActiveX controls need a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            AxFPREADERLib.AxFpreader axFpreader1 = new AxFPREADERLib.AxFpreader();
            // Creates the control's handle even though it is never placed on a form.
            axFpreader1.CreateControl();
            axFpreader1.BeginInit();
            bool rc = false;
            int verIndex = 0;
            string strVersion = "";
            /* Connect*/
            rc = axFpreader1.ConnectUsb();
            CreateReturnMessage("ConnectUsb", rc);
            // A failed connect exits before any LED or disconnect call, so CloseDevice is not
            // reached.
            if (rc == false) {
                return;
            }

            /* GetVersion */
            rc = axFpreader1.GetVersion(ref verIndex, ref strVersion);
            if (rc)
            {
                //OK
                dynamic returnMessage = new JObject();
                returnMessage.command = "GetVersion";
                returnMessage.success = rc;
                returnMessage.verIndex = verIndex;
                returnMessage.strVersion = strVersion;
                // Prints the version details so callers can see which verIndex decides whether a
                // third capture happens.
                Console.WriteLine(JsonConvert.SerializeObject(returnMessage));
            }
            else
            {
                // A GetVersion failure closes the opened USB connection before it returns.
                CreateReturnMessage("GetVersion", rc);
                CloseDevice(axFpreader1);
                return;
            }

            /* OnOffLED */
            axFpreader1.OnoffLED(1);

            CreateDetectingMessage(1);
            /* Detect Device */
            DetectDevice(axFpreader1);
            /* GetTemplet 1回目*/
            rc = axFpreader1.GetTemplet(0);
            CreateReturnMessage("GetTemplet1", rc);
            // There is no retry limit: each failed capture prints a new detecting message, waits
            // for a fresh touch, and tries the same template index again.
            while (rc == false)
            {
                /* Detect Device */
                CreateDetectingMessage(1);
                DetectDevice(axFpreader1);
                /* GetTemplet 1回目*/
                rc = axFpreader1.GetTemplet(0);
                CreateReturnMessage("GetTemplet1", rc);
            }

            /* Detect Device */
            CreateDetectingMessage(2);
            DetectDevice(axFpreader1);
            /* GetTemplet 2回目 */
            rc = axFpreader1.GetTemplet(1);
            CreateReturnMessage("GetTemplet2", rc);
            while (rc == false)
            {
                CreateDetectingMessage(2);
                /* Detect Device */
                DetectDevice(axFpreader1);
                /* GetTemplet 2回目 */
                rc = axFpreader1.GetTemplet(1);
                CreateReturnMessage("GetTemplet2", rc);
            }

            /* Detect Device 3度押し */
            if (verIndex == 1)
            {
                CreateDetectingMessage(3);
                DetectDevice(axFpreader1);

                /* GetTemplet 3回目 */
                rc = axFpreader1.GetTemplet(2);
                CreateReturnMessage("GetTemplet3", rc);
                while (rc == false)
                {
                    CreateDetectingMessage(3);
                    /* Detect Device */
                    DetectDevice(axFpreader1);
                    /* GetTemplet 3回目 */
                    rc = axFpreader1.GetTemplet(2);
                    CreateReturnMessage("GetTemplet3", rc);
                }
            }

            /* GetMergeChar */
            string strInfo = "";
            // strInfo is filled through the ref argument and is printed only when the call
            // succeeds.
            rc = axFpreader1.GetMergeCharWithCloud(ref strInfo);
            if (rc)
            {
                dynamic returnMessage = new JObject();
                returnMessage.command = "GetMergeCharWithCloud";
                returnMessage.success = rc;
                returnMessage.strInfo = strInfo;
                Console.WriteLine(JsonConvert.SerializeObject(returnMessage));
                CloseDevice(axFpreader1);
                return;
            }
            else
            {
                CreateReturnMessage("GetMergeCharWithCloud", rc);
                // The failure path also closes the device, so both outcomes end with the LED off
                // and the USB link released.
                CloseDevice(axFpreader1);
            }
        }

        /// <summary>
        /// Writes a status line in assignment order, for example
        /// {"command":"GetTemplet1","success":false}.
        /// </summary>
        private static void CreateReturnMessage(string command, bool success)
        {
            dynamic returnMessage = new JObject();
            returnMessage.command = command;
            returnMessage.success = success;
            Console.WriteLine(JsonConvert.SerializeObject(returnMessage));
        }
        /// <summary>
        /// Tells the reader's user which press is awaited, for example {"detecting":true,"no":2}
        /// before the second capture.
        /// </summary>
        private static void CreateDetectingMessage(int no)
        {
            dynamic returnMessage = new JObject();
            returnMessage.detecting = true;
            returnMessage.no = no;
            Console.WriteLine(JsonConvert.SerializeObject(returnMessage));
        }

        /*
         * 指を検出した場合rc=True
         * 検出しない場合rc=Falseが返る
         */
        static void DetectDevice(AxFPREADERLib.AxFpreader axFpreader1)
        {
            // Polls DetectFinger back to back with no delay or timeout, so the caller is blocked
            // until a finger is seen.
            while (true)
            {
                bool rc = axFpreader1.DetectFinger();
                if (rc == true)
                {
                    break;
                }
            }
        }

        /*
         * 終了処理 
         */
        static void CloseDevice(AxFPREADERLib.AxFpreader axFpreader1)
        {
            /* OnOffLED Off*/
            axFpreader1.OnoffLED(0);
            /* Disconnect */
            axFpreader1.DisConnectUsb();
        }
    }
}
