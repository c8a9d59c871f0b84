/*
 * Runs a single Ember+ provider and tracks which devices have published their element trees into
 * it. StartServer creates the provider on Port. AttachDevice then asks each device to build its
 * tree under an increasing index and stores the returned subscription data, while DetachDevice or
 * a device's detach event removes that tree again. Values flow both ways: UpdateParameter pushes
 * device values into matching parameters, and the static write callback finds the device and
 * channel that own a remotely written parameter and forwards the value there. The provider and
 * device map are guarded by _lock, and StopServer detaches every device before disposing the
 * provider.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using EmberPlusProviderClassLib;
using EmberPlusProviderClassLib.Model;
using EmberPlusProviderClassLib.Model.Matrix;
using EmberPlusProviderClassLib.Model.Parameters;
using Norberio.Common;
using SeldeVo;

namespace Norberio.EmberPlusServer
{
    using Log = Norberio.Common.Log;

    public class EmberPlusServer : IEmberPlusDeviceProvider
    {
        #region Singleton
        /// <summary>
        /// Created once when the type loads; the private constructor leaves Instance as the only
        /// way to reach the server.
        /// </summary>
        static readonly EmberPlusServer _server = new EmberPlusServer();
        public static EmberPlusServer Instance { get { return _server; } }
        #endregion

        #region Variables
        /// <summary>
        /// Guards _provider, _devices and _index; C# locks are reentrant, so code holding it can
        /// still call IsRunning and DetachDevice.
        /// </summary>
        object _lock = new object();
        /// <summary>
        /// Next index handed to ExecuteAttachToProvider; StartServer resets it to 0, so a new
        /// provider numbers its devices from 0 again.
        /// </summary>
        int _index = 0;
        /// <summary>
        /// Maps each attached device to the subscription data its attach call returned; a device
        /// counts as attached exactly when it is a key here.
        /// </summary>
        Dictionary<IEmberPlusDevice, DeviceSubscriptionData> _devices = new Dictionary<IEmberPlusDevice, DeviceSubscriptionData>();
        EmberPlusProvider _provider = null;
        #endregion

        #region Properties
        /// <summary>
        /// Read only when StartServer creates the provider, so a change takes effect at the next
        /// start.
        /// </summary>
        public int Port { get; set; } = 9000;
        public bool IsRunning { get { bool r; lock (_lock) { r = _provider != null; } return r; } }
        public int AttachedDevicesCount { get { return _devices.Count; } }
        #endregion

        #region Constructor
        private EmberPlusServer()
        {

        }
        #endregion

        #region Destructor
        #endregion

        #region Methods
        public void StartServer()
        {
            lock (_lock)
            {
                // A second call while running does nothing and keeps the existing provider and its
                // devices.
                if (_provider == null)
                {
                    _provider = new EmberPlusProvider(Port, "Norberio Manager Ember+ Provider", "Norberio Manager", _remoteWriteCallback);
                    _index = 0;

                    Log.Trace("Ember+ provider started.");
                }
            }
        }
        public void StopServer()
        {
            lock (_lock)
            {
                if (_provider != null)
                {
                    // Iterates over a copy because DetachDevice removes entries from _devices
                    // during the loop.
                    foreach (var d in _devices.Keys.ToList())
                    {
                        DetachDevice(d);
                    }

                    _provider.Dispose();
                    _provider = null;
                    _devices.Clear();

                    Log.Trace("Ember+ provider stopped.");
                }
            }
        }

        public void AttachDevice(IEmberPlusDevice device)
        {
            lock (_lock)
            {
                // Without a provider the attach is skipped silently; nothing is queued for a later
                // start.
                if (!IsRunning)
                    return;

                if (IsDeviceAttached(device))
                {
                    Log.Trace($"Device [{((WDevice)device).DeviceModel} - {((WDevice)device).Serial.Value}] to Ember+ server already attached.");
                    return;
                }

                try
                {
                    Log.Trace($"Starts attaching device [{((WDevice)device).DeviceModel} - {((WDevice)device).Serial.Value}] Ember+ server...");

                    // _index++ is evaluated before the call, so the index is used up even if
                    // attaching throws; in that case nothing is added and no handler is
                    // subscribed.
                    _devices.Add(device, device.ExecuteAttachToProvider(_provider, _index++, CreateIdentifier));
                    device.EmberPlusDetachRequired += OnDeviceEmberPlusDetachRequired;

                    Log.Trace($"Device [{((WDevice)device).DeviceModel} - {((WDevice)device).Serial.Value}] attached to Ember+ server.");
                }
                catch (Exception e)
                {
                    Log.TraceException(e, $"Attach device [{((WDevice)device).DeviceModel} - {((WDevice)device).Serial.Value}] to Ember+ server failed.");
                }
            }
        }
        public void DetachDevice(IEmberPlusDevice device)
        {
            lock (_lock)
            {
                if (!IsRunning)
                    return;

                if (IsDeviceAttached(device))
                {
                    try
                    {
                        // A failure while removing the tree is ignored, and the finally block
                        // still forgets the device so it can be attached again.
                        _provider.ProviderRoot.RemoveChild(_devices[device].Root);

                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        _devices.Remove(device);
                    }
                }
            }
        }

        private void OnDeviceEmberPlusDetachRequired(object sender, EventArgs e)
        {
            // Acts only when the event's sender is itself the device.
            if (sender is IEmberPlusDevice device)
            {
                DetachDevice(device);
            }
        }

        public bool IsDeviceAttached(IEmberPlusDevice device)
        {
            return _devices.ContainsKey(device);
        }
        /// <summary>
        /// Silently ignores unknown devices, channels, names and parameters that are not a
        /// Parameter&lt;T&gt;, so T must match the parameter's value type; exceptions from SetValue
        /// are logged, not thrown.
        /// </summary>
        public void UpdateParameter<T>(IEmberPlusDevice device, int channel, string name, T value)
        {
            if (IsDeviceAttached(device))
            {
                var data = _devices[device];
                if (data == null)
                    return;

                try
                {
                    if (data.Children.ContainsKey(channel))
                    {
                        if (data.Children[channel].ContainsKey(name))
                        {
                            if (data.Children[channel][name] is Parameter<T> p)
                            {
                                // A streamed parameter is only updated while it is subscribed.
                                if (p.StreamIdentifier >= 0)
                                {
                                    if (!p.IsSubscribed)
                                        return;
                                }

                                p.SetValue(value);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.TraceException(e, "Error occurred updating Ember+ parameter.");
                }
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Creates Identifiers for Ember+ tree.
        /// </summary>
        /// <param name="root">Main device root identifier.</param>
        /// <param name="id">Main device Index of the server.</param>
        /// <param name="name">Name of the child element.</param>
        /// <param name="ch">Channel number, pass -1 to avoid adding channel number</param>
        static string CreateIdentifier(string root, int id, string name, int ch = -1)
        {
            // For root "dev", id 3, name "gain" and ch 12 this gives "dev_003_gain_012"; with ch
            // -1 it gives "dev_003_gain".
            if (ch >= 0)
                return String.Format("{0}_{1:D03}_{2}_{3:D03}", root, id, name, ch);
            else
                return String.Format("{0}_{1:D03}_{2}", root, id, name);                
        }
        #endregion





        /// <summary>
        /// Passed to the provider as its remote write handler; the work runs on a pool task so the
        /// provider's call returns at once, and the device map is copied under the lock before it
        /// is searched.
        /// </summary>
        static Action<ParameterBase, object> _remoteWriteCallback = new Action<ParameterBase, object>((p, v) =>
        {
            Task.Run(()=> 
            {
                
                if (p is Element e)
                {
                    // Forwards a remotely written value to the device that owns the parameter.
                    List<KeyValuePair<IEmberPlusDevice, DeviceSubscriptionData>> devices;
                    lock (Instance._lock) { devices = Instance._devices.ToList(); }
                    foreach (var d in devices)
                    {
                        int i = 0;
                        // i is the position of the channel dictionary in enumeration order, and
                        // that position, not the dictionary key, is sent as the channel.
                        foreach (var ch in d.Value.Children.Values)
                        {
                            // Finds the entry holding the written parameter; when nothing matches,
                            // the default pair has a null key and the channel is skipped.
                            var element = ch.FirstOrDefault(k => k.Value == e);
                            if (element.Key != null && element.Value != null)
                            {
                                try
                                {
                                    // Converts the value to the type that matches the parameter
                                    // kind; other kinds send nothing but still end the search.
                                    if (p is BooleanParameter)
                                        d.Key.UpdateOnDevice<bool>(i, element.Key, Convert.ToBoolean(v));
                                    else if (p is IntegerParameter)
                                        d.Key.UpdateOnDevice<long>(i, element.Key, Convert.ToInt64(v));
                                    else if (p is RealParameter)
                                        d.Key.UpdateOnDevice<Double>(i, element.Key, Convert.ToDouble(v));
                                    else if (p is StringParameter)
                                        d.Key.UpdateOnDevice<string>(i, element.Key, Convert.ToString(v));

                                    // Stops at the first match for this device; a conversion or
                                    // device error also ends the search without logging, and later
                                    // devices are still checked.
                                    break;
                                }
                                catch { break; }
                            }

                            i++;
                        }
                    }
                }
            });
        }); 
    }
}
