/*
 * Defines the EventId values passed to LogWrapper, with one nested class per area. Each class
 * starts a private counter at its own thousand, and every field takes the counter's value and then
 * advances it, so the ids in a class run consecutively from that base. LogWrapper copies the
 * chosen id's number and name onto the log event as EventId and EventName.
 */
using Microsoft.Extensions.Logging;

namespace Log.Core
{
    public static class LogEvents
    {
        public static class App
        {
            /// <summary>
            /// Static initializers run in textual order, so this counter must stay above the
            /// fields: GUI gets 1000, DEVICE_ACTIVATION 1001, DEVICE_DEACTIVATION 1002 and DEVICES
            /// 1003.
            /// </summary>
            private static int id = 1000;
            public static EventId GUI =                     new EventId(id++,   "Gui");
            public static EventId DEVICE_ACTIVATION =       new EventId(id++,   "Device activation");
            public static EventId DEVICE_DEACTIVATION =     new EventId(id++,   "Device deactivation");
            public static EventId DEVICES =                 new EventId(id++,   "Devices");
        }

        public static class Discovery
        {
            /// <summary>
            /// Because id++ yields the value before incrementing, DISCOVERY takes the base 2000
            /// itself and HOT_RECONNECTION ends up as 2007.
            /// </summary>
            private static int id = 2000;
            public static EventId DISCOVERY =               new EventId(id++, "Discovery");
            public static EventId DEVICE_FOUND =            new EventId(id++, "Device found");
            public static EventId DISCOVERED_DEVICE =       new EventId(id++, "Discovered device");
            public static EventId DISCOVERY_START =         new EventId(id++, "Discovery start");
            public static EventId DISCOVERY_END =           new EventId(id++, "Discovery end");
            public static EventId DEVICE_INIT =             new EventId(id++, "Found device init");
            public static EventId COMPOSITE =               new EventId(id++, "Composite devices");
            public static EventId HOT_RECONNECTION =        new EventId(id++, "Hot reconnection");
        }

        public static class Communication
        {
            private static int id = 3000;
            /// <summary>
            /// Moving or inserting a field renumbers every field after it, which changes ids that
            /// earlier logs already carry; SILABS currently ends up as 3008.
            /// </summary>
            public static EventId OPEN =                    new EventId(id++, "Open");
            public static EventId CLOSE =                   new EventId(id++, "Close");
            public static EventId TX =                      new EventId(id++, "TX");
            public static EventId RX =                      new EventId(id++, "RX");
            public static EventId TIMEOUT =                 new EventId(id++, "Timeout");
            public static EventId THREAD =                  new EventId(id++, "Communication thread");
            public static EventId PING =                    new EventId(id++, "Ping");
            public static EventId ACCESS_CTRL =             new EventId(id++, "Access control");
            public static EventId SILABS =                  new EventId(id++, "SiLabs USB driver");
        }


        public static class Remote
        {
            /// <summary>
            /// OPEN is 4000 and MASTER_MGR is 4005; the names OPEN and CLOSE repeat from
            /// Communication, but their numbers differ by the base.
            /// </summary>
            private static int id = 4000;
            public static EventId OPEN =                    new EventId(id++, "Open service");
            public static EventId CLOSE =                   new EventId(id++, "Close service");
            public static EventId SERVICE =                 new EventId(id++, "Service");
            public static EventId REM_DEVICE =              new EventId(id++, "Remote-ctrl device");
            public static EventId SLAVE_MGR =               new EventId(id++, "Slave Manager");
            public static EventId MASTER_MGR =              new EventId(id++, "Master Manager");
        }

        public static class FwUpdate
        {
            /// <summary>
            /// Three ids, 5000 to 5002.
            /// </summary>
            private static int id = 5000;
            public static EventId ERASE =                   new EventId(id++, "Erase");
            public static EventId WRITE =                   new EventId(id++, "Write");
            public static EventId READ =                    new EventId(id++, "Read");
        }

        public static class Devices
        {
            /// <summary>
            /// Ten fields take 6000 to 6009, and a class with more than 1000 fields would run into
            /// the next base.
            /// </summary>
            private static int id = 6000;
            public static EventId BROWSE =                  new EventId(id++, "Browse");
            public static EventId SETTINGS =                new EventId(id++, "Settings");
            public static EventId PRESET =                  new EventId(id++, "Preset");
            public static EventId CONFIG =                  new EventId(id++, "Config");
            public static EventId CONNECTION =              new EventId(id++, "Connection");
            public static EventId COMMUNICATION =           new EventId(id++, "Communication");
            public static EventId ALARM =                   new EventId(id++, "Device alarm");
            public static EventId WARNING =                 new EventId(id++, "Device warning");
            public static EventId DATA =                    new EventId(id++, "Device data");
            /// <summary>
            /// FREQ_SCAN is 6009 in the Devices range, apart from FrequencyScan's 7000 range.
            /// </summary>
            public static EventId FREQ_SCAN =               new EventId(id++, "Frequency Scan");
        }

        public static class FrequencyScan
        {
            /// <summary>
            /// INIT is 7000; the counter is left at 7001 and is read only by these initializers.
            /// </summary>
            private static int id = 7000;
            public static EventId INIT =                    new EventId(id++, "Initialization");
        }
    }
}
