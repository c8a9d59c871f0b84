using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldeVo
{
    /// <summary>
    /// Represents a single sample of walk test data.
    /// </summary>
    /// <remarks>
    /// This class represents a single data point in a walk test.  It includes
    /// RSSI, noise and battery levels for a single receiver unit.
    /// </remarks>
    public class WalkTestDataItem
    {
        #region RssiA
        /// <summary>
        /// Channel RSSI report for link-A, which is set as upper diversity
        /// on a diversity receiver unit.
        /// </summary>
        public int RssiA { get; set; }
        #endregion
        #region RssiB
        /// <summary>
        /// Channel RSSI report for link-B, which is set as lower diversity
        /// on a diversity receiver unit.
        /// </summary>
        public int RssiB { get; set; }
        #endregion
        #region ChannelNoiseA
        /// <summary>
        /// Channel noise report for link-A, which is set as upper diversity
        /// on a diversity receiver unit.
        /// </summary>
        public int ChannelNoiseA { get; set; }
        #endregion
        #region ChannelNoiseB
        /// <summary>
        /// Channel noise report for link-B, which is set as lower diversity
        /// on a diversity receiver unit.
        /// </summary>
        public int ChannelNoiseB { get; set; }
        #endregion
        #region ChannelMarginA
        /// <summary>
        /// Channel margin for link-A, the upper diversity link on a diversity receiver unit. It is
        /// stored as reported, with no range check.
        /// </summary>
        public int ChannelMarginA { get; set; }
        #endregion
        #region ChannelMarginB
        /// <summary>
        /// Channel margin for link-B, the lower diversity link on a diversity receiver unit. It is
        /// stored as reported, with no range check.
        /// </summary>
        public int ChannelMarginB { get; set; }
        #endregion
        #region BatteryLevel
        /// <summary>
        /// Battery level on the receiver unit
        /// </summary>
        public int BatteryLevel { get; set; }
        #endregion

        #region SubCarrier
        /// <summary>
        /// Sub-carrier flag from the receiver unit, stored as reported.
        /// </summary>
        public bool SubCarrier { get; set; }
        #endregion

        #region AudioDevRms
        /// <summary>
        /// RMS deviation of the audio input
        /// </summary>
        public int AudioDevRms { get; set; }
        #endregion
        #region AudioDevPeak
        /// <summary>
        /// Peak deviation of the audio input
        /// </summary>
        public int AudioDevPeak { get; set; }
        #endregion
    }

    /// <summary>
    /// A list of Norberio walk test data items.
    /// </summary>
    public class WalkTestData : List<WalkTestDataItem>
    {
    }

    /// <summary>
    /// Sample data received event argument payload.
    /// </summary>
    public class SampleDataReceivedArgument
    {
        #region Device
        /// <summary>
        /// Device that generated the event.
        /// </summary>
        public IWalkTestDevice Device { get; private set; }
        #endregion
        #region Channel
        /// <summary>
        /// Channel that generated the event.
        /// </summary>
        /// <remarks>
        /// This is the actual channel within the device that generated the event.
        /// </remarks>
        public IWalkTestChannel Channel { get; private set; }
        #endregion
        #region Data
        /// <summary>
        /// Sample data received from the device.
        /// </summary>
        public WalkTestDataItem Data { get; internal set; }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleDataReceivedArgument"/> class.
        /// </summary>
        /// <param name="device">Device that generated the event.</param>
        /// <param name="channel">Channel that generated the event.</param>
        public SampleDataReceivedArgument(IWalkTestDevice device, IWalkTestChannel channel)
        {
            // Device and channel are fixed once the argument is built, while Data has an internal
            // setter so the sample can be attached after construction within this assembly.
            Device = device;
            Channel = channel;
        }
    }

    /// <summary>
    /// Event argument for an activity event.
    /// </summary>
    public class ActivityEventArgs : EventArgs
    {
        /// <summary>
        /// The fields are set only in the constructors and exposed through read-only properties, so
        /// an instance never changes after it is raised.
        /// </summary>
        private int _percentage;
        private string _msg;
        /// <summary>
        /// Reports progress only, with an empty message.
        /// </summary>
        public ActivityEventArgs(int percentage)
        {
            _percentage = percentage;
            // The message is never null here, so handlers can read Message without a null check
            // even when only a percentage was given.
            _msg = "";
        }
        public ActivityEventArgs(string msg)
        {
            _msg = msg;
            // A percentage of -1 marks a message-only event; handlers should test for it before
            // treating Percentage as progress.
            _percentage = -1;
        }
        /// <summary>
        /// Carries both progress and text; the percentage is stored as given, with no range check.
        /// </summary>
        public ActivityEventArgs(int percentage, string msg)
        {
            _percentage = percentage;
            _msg = msg;
        }
        public int Percentage
        {
            get { return _percentage; }
        }
        public string Message
        {
            get { return _msg; }
        }
    }
    /// <summary>
    /// Event arguments for the LogMsgRecvdEvent.
    /// </summary>
    public class LogMsgEventArgs : EventArgs
    {
        /// <summary>
        /// The message and level are fixed at construction; the message is stored as given and may
        /// be null.
        /// </summary>
        private string _msg;
        private LogLevel _level;
        /// <summary>
        /// Initialize a new instance of the <see cref="LogMsgEventArgs"/> class.
        /// </summary>
        /// <param name="msg">Log message.</param>
        /// <param name="level">Log level, e.g. Info or Warning.</param>
        public LogMsgEventArgs(string msg, LogLevel level)
        {
            _msg = msg;
            _level = level;
        }
        /// <summary>
        /// The log message.
        /// </summary>
        public string Message
        {
            get { return _msg; }
        }
        /// <summary>
        /// Log severity level.
        /// </summary>
        public LogLevel Level
        {
            get { return _level; }
        }
    }
    /// <summary>
    /// Event arguments for the ActivityDoneEvent.
    /// </summary>
    public class ActivityDoneEventArgs : EventArgs
    {
        /// <summary>
        /// The result code and message are fixed at construction; the message is stored as given
        /// and may be null.
        /// </summary>
        private ActivityResultCode _result;
        private string _message;
        public ActivityDoneEventArgs(ActivityResultCode result, string message)
        {
            _result = result;
            _message = message;
        }
        public ActivityResultCode Result
        {
            get { return _result; }
        }
        public string Message
        {
            get { return _message; }
        }
    }
}
