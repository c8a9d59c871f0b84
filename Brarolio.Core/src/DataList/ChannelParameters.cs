/*
 * Map from a uint key to a Parameters collection; it adds nothing to Dictionary.
 */
using System.Collections.Generic;

namespace Brarolio.Core.DataList
{
  public class ChannelParameters : Dictionary<uint, Parameters>
  {
    public ChannelParameters() : base() { }
  }
}
