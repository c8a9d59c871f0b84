// Stand-in written for the WpfSelvaVio project for the EmberPlusProviderClassLib library, which no package
// registry serves. It keeps the provider's tree of nodes and parameters and hands a consumer's write to the
// provider's write callback. The Ember+ wire encoding (Glow/BER over TCP) is left out: the given port is not
// opened and nothing is sent to or read from any consumer.
using System;
using System.Linq;
using EmberPlusProviderClassLib.Model;
using EmberPlusProviderClassLib.Model.Parameters;

namespace EmberPlusProviderClassLib
{
    /// <summary>
    /// Ember+ provider: its tree starts at ProviderRoot; a consumer's write reaches the write callback.
    /// </summary>
    public class EmberPlusProvider : IDisposable
    {
        #region Variables
        readonly Action<ParameterBase, object> _remoteWriteCallback;
        #endregion

        #region Properties
        public Node ProviderRoot { get; }
        #endregion

        #region Constructor
        /// <param name="port">TCP port consumers would connect to; this stand-in opens no listener.</param>
        public EmberPlusProvider(int port, string identifier, string description, Action<ParameterBase, object> remoteWriteCallback)
        {
            _remoteWriteCallback = remoteWriteCallback;
            ProviderRoot = new Node(1, null, identifier) { Description = description };
        }
        #endregion

        #region Methods
        /// <summary>
        /// Finds an element by its identifier path below the root, identifiers joined by '/'; null when absent.
        /// </summary>
        public Element GetElement(string identifierPath)
        {
            Element e = ProviderRoot;
            foreach (var identifier in identifierPath.Split('/'))
            {
                e = (e as Node)?.Children.FirstOrDefault(c => c.Identifier == identifier);
                if (e == null)
                    return null;
            }
            return e;
        }

        /// <summary>
        /// The one entry point of a consumer's write: a writable parameter found at the path is handed with the
        /// written value to the write callback; the parameter's value changes only when the provider sets it.
        /// A write to an unknown path or a read-only parameter is dropped.
        /// </summary>
        public void WriteFromConsumer(string identifierPath, object value)
        {
            if (GetElement(identifierPath) is ParameterBase p && p.IsWritable)
                _remoteWriteCallback?.Invoke(p, value);
        }

        public void Dispose()
        {
            foreach (var child in ProviderRoot.Children)
                ProviderRoot.RemoveChild(child);
        }
        #endregion
    }
}
