/*
 * Map from a uint key to a Parameter; it adds nothing to Dictionary.
 */
using System.Collections.Generic;

namespace Brarolio.Core.DataList
{
  public class Parameters : Dictionary<uint, Parameter>
  {
    public Parameters() : base() { }
  }
}
