/*
 * Declares the callback signature for events that pass a sender and SetFromPayloadEventEventArgs.
 */
using System;
using Norberio.Protocol;

namespace Norberio.Protocol
{
    public delegate void SetFromPayloadEventHandler(Object sender, SetFromPayloadEventEventArgs e);
}
