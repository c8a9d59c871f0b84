// Stand-in written for the WpfSelvaVio project for the EmberPlusProviderClassLib library (see EmberPlusProvider.cs).

namespace EmberPlusProviderClassLib.Model.Parameters
{
    /// <summary>
    /// A parameter of the provider's tree; a streamed one has a StreamIdentifier of 0 or more.
    /// </summary>
    public abstract class ParameterBase : Element
    {
        #region Properties
        public bool IsWritable { get; }
        public int StreamIdentifier { get; set; } = -1;
        /// <summary>
        /// True while a consumer subscribes to the parameter's stream.
        /// </summary>
        public bool IsSubscribed { get; set; }
        #endregion

        #region Constructor
        protected ParameterBase(int number, Node parent, string identifier, bool isWritable)
            : base(number, parent, identifier)
        {
            IsWritable = isWritable;
        }
        #endregion
    }
}
