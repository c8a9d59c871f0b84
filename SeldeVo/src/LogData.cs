/*
 * Holds the settings of one logging run: type, file, execution time and sampling period.
 */
using System.IO;
using System.Security.Cryptography;

namespace SeldeVo
{
    public class LogData
    {
        public LogType LogType { get; set; }
        public string File { get; set; }
        public int ExecutionTime { get; set; }
        public int SamplingPeriod { get; set; }
        public LogData()
        {
        }
    }
}
