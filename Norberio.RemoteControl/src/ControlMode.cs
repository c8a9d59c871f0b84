/*
 * Defines three modes, where None is zero and so the default value.
 */
using System.ServiceModel;

namespace Norberio.RemoteControl
{
    public enum ControlMode
    {
        None,
        Monitoring,
        Control
    }
}
