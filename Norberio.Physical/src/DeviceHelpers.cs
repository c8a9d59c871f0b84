/*
 * Queries WMI for serial-port and USB device information. It maps a COM port name to its PnP
 * device id and its last known parent device, and it lists the serial ports that have both a port
 * name and a PnP id. It can also find the first USB controller dependent whose path contains a
 * given vendor and product id, and read the VID and PID out of a device id string. Every lookup
 * that finds nothing returns null, an empty string or an empty list rather than throwing. The one
 * exception is the VID/PID parser, whose bounds are described at that method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Serilog.Events;
using Norberio.Common;

namespace Norberio.Physical
{
    public static class DeviceHelpers
    {
        public class ComPortInfo
        {
            public string Port { get; set; }
            public string PnPDeviceId { get; set; }

            public string ParentDeviceId { get; set; }
            public string Description { get; set; }

            /// <summary>
            /// Port number of a "COMn" port name, e.g. 3 for "COM3".
            /// </summary>
            public int COM => int.Parse(Port.Substring(3));
            public string DeviceID => PnPDeviceId;

            /// <summary>
            /// Forwards to the WMI listing in GetActivePorts.
            /// </summary>
            public static List<ComPortInfo> GetCOMPortsInfo() => GetActivePorts();
        }

        /// <summary>
        /// Doubles each backslash and puts a backslash before each single quote, so the name can
        /// sit inside a quoted WQL string. A null name stays null.
        /// </summary>
        private static string EscapeWql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Runs the WMI query on a thread-pool thread. It returns null when no PnP entity name
        /// contains the port name in parentheses, and it leaves Description unset.
        /// </summary>
        public static Task<ComPortInfo> GetDeviceIDFromCOMPortNameAsync(string comPortName)
        {
            return Task.Run(() =>
            {
                string deviceId = string.Empty;
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(" + EscapeWql(comPortName) + ")%'");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // LIKE treats characters such as underscore as wildcards, so this plain
                    // substring test confirms the exact "(COMn)" match.
                    if (queryObj["Name"].ToString().Contains("(" + comPortName + ")"))
                    {
                        deviceId = queryObj["DeviceID"].ToString();

                        return new ComPortInfo()
                        {
                            Port = comPortName,
                            PnPDeviceId = deviceId,
                            ParentDeviceId = GetParentDeviceID(comPortName)
                        };
                    }
                }

                return null;
            });
        }

        /// <summary>
        /// Asks each matching PnP entity for two device properties and returns the parent id of the
        /// first one that reports a friendly name. A failing device is logged and skipped, and an
        /// empty string is returned when none succeeds.
        /// </summary>
        public static string GetParentDeviceID(string comPortName)
        {
            var serialPort = new ManagementObjectSearcher(null, "SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(" + EscapeWql(comPortName) + ")%'").Get().OfType<ManagementObject>();

            foreach (var device in serialPort)
            {
                try
                {
                    // The second element is the output slot; WMI fills it with one result object
                    // per requested key, in the same order.
                    var args = new object[] { new[] { "DEVPKEY_Device_FriendlyName", "DEVPKEY_Device_LastKnownParent" }, null };

                    device.InvokeMethod("GetDeviceProperties", args);

                    var properties = (ManagementBaseObject[])args[1];

                    var friendlyNamePropeties = properties[0];
                    var parentIdProperties = properties[1];

                    var friendlyName = friendlyNamePropeties.Properties.OfType<PropertyData>().FirstOrDefault(p => p.Name == "Data")?.Value;

                    if (friendlyName != null)
                    {
                        Console.WriteLine(friendlyName);

                        var parentId = parentIdProperties.Properties.OfType<PropertyData>().FirstOrDefault(p => p.Name == "Data")?.Value;

                        Console.WriteLine(" " + parentId?.ToString());

                        return parentId.ToString();
                    }
                }
                catch (Exception ex)
                {
                    Norberio.Common.Log.TraceException(ex, "Error getting device ParentID.");
                }
            }

            return string.Empty;
        }
                
        /// <summary>
        /// Skips ports whose DeviceID or PNPDeviceID is missing or empty.
        /// </summary>
        private static List<ComPortInfo> GetActivePorts()
        {
            var devices = new List<ComPortInfo>();

            using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_SerialPort"))
            {
                using (var collection = searcher.Get())
                {
                    foreach (var device in collection)
                    {
                        var ci = new ComPortInfo();
                        ci.Port = (string)device.GetPropertyValue("DeviceID");
                        ci.PnPDeviceId = (string)device.GetPropertyValue("PNPDeviceID");
                        ci.Description = (string)device.GetPropertyValue("Description");

                        if (!string.IsNullOrEmpty(ci.Port) && !string.IsNullOrEmpty(ci.PnPDeviceId))
                        {
                            devices.Add(ci);
                        }
                    }
                }
            }

            return devices;
        }

        /// <summary>
        /// Walks the USB controller-to-device associations. It returns the DeviceID of the first
        /// dependent whose path contains both ids, or an empty string when none does.
        /// </summary>
        public static string IsUSBDeviceConnectedToHub(string vendorId, string productId)
        {

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_USBControllerDevice");

            // The Dependent value is a WMI object path. Quotes are stripped only for the text
            // match below.
            foreach (ManagementObject queryObj in searcher.Get())
            {

                // Prendo informazioni dal dispositivo connesso alla PORTA
                string dev = ((string)queryObj.GetPropertyValue("Dependent")).Replace("\"", "");
                System.Diagnostics.Trace.WriteLine(dev ?? "");


                //  quindi confronto le stringhe trovando l'indice di quella connessa alla porta X
                if (dev.Contains(vendorId) && dev.Contains(productId))
                {
                    // Prendo informazioni dall'HUB affinchè possa associarlo alla porta controllando che ci sia attinenza nella parte di stringa di "DeviceID"

                    ManagementObject hub = new ManagementObject((string)queryObj.GetPropertyValue("Dependent"));
                    // The device object is bound from the unmodified Dependent path, quotes
                    // included, as a valid object path.
                    string desc = (string)hub.GetPropertyValue("Description");
                    string deviceID = (string)hub.GetPropertyValue("DeviceID");

                    Console.WriteLine("Hub Description: " + desc);  // USB2.0 HUB
                    Console.WriteLine("Hub DeviceID: " + deviceID);  // USB2\VID_155C&PID_1826\000000000001
                    

                    System.Diagnostics.Trace.WriteLine($"HUB: {desc}, Hub DeviceID: {deviceID}");
                    return deviceID;
                }

            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the four characters after the first "VID_" and the first "PID_".
        /// "USB\VID_1A2B&amp;PID_3C4D\X" gives ("1A2B", "3C4D"). If either marker is missing, the
        /// result is (null, null). If fewer than four characters follow a marker, Substring throws.
        /// </summary>
        public static (string VID, string PID) ExtractVidPidFromDeviceID(string deviceID)
        {
            int vidIndex = deviceID.IndexOf("VID_");  // si trova a index 25 o 28 se 3 o 4 caratteri di VID con & o ;
            int pidIndex = deviceID.IndexOf("PID_");

            if (vidIndex != -1 && pidIndex != -1)
            {
                vidIndex += 4; // Salta "VID_"
                pidIndex += 4; // Salta "PID_"

                string vid = deviceID.Substring(vidIndex, 4);
                string pid = deviceID.Substring(pidIndex, 4);

                return (vid, pid);
            }

            return (null, null);
        }



    }
}
