/*
 * Hands received NETv21 messages to the inherited read handling only while running and when the
 * header is group 1, command 0.
 */
using Norberio.Protocol;

namespace SeldeVo
{
  public class Netv21MemoryReader : MemoryReader {

    public Netv21MemoryReader(Processor processor, int deviceBufferSize)
            : base(processor, deviceBufferSize) { }

    public bool RxMsg(NETv21Msg msg) {
      bool success = false;

      // Any other message, or a stopped reader, returns false and leaves the payload unread.
      if (IsRunning && msg.Header.Group == 1 && msg.Header.Command == 0) {
        HandleRxRead(msg.Payload);
        success = true;
      }

      return success;
    }
  }
}
