/*
 * Reassembles protocol frames from a byte stream that may arrive in pieces. Decode runs bytes
 * through a three-state machine (address, command, data) whose buffer, index and state persist
 * between calls, so a frame split across reads is finished on a later call. Decode returns as soon
 * as one frame completes and moves start past the byte that ended it, so callers call again with
 * the same start until it reaches size; a frame still open at the end yields null.
 */
namespace Norberio.Protocol
{
    public class MRKOldPkt
    {
        private enum Status
        {
            Address,
            Command,
            Data,
        }

        private Status _decStatus;
        private int _rxIdx;
        private byte[] _rxData;

        private MRKOldMsg.Cmd _cmd = MRKOldMsg.Cmd.NULL;
        private int _dataSize = 0;

        public MRKOldPkt()
        {
            _rxData = new byte[MRKOldMsg.MAX_MSG_SIZE];
            ResetRx();
        }

        private void ResetRx()
        {
            _decStatus = Status.Address;
            _rxIdx = 0;
        }

        /// <summary>
        /// Three or more buffered bytes make a full frame and one byte is a lone status reply; two
        /// bytes form neither, so the partial frame is dropped and null is returned.
        /// </summary>
        private MRKOldMsg CreateMsg(bool isResp)
        {
            MRKOldMsg msg = null;

            if (_rxIdx >= MRKOldMsg.MIN_MSG_SIZE)
            {
                msg = MRKOldMsg.CreateFromSream(_rxData, _rxIdx, isResp);
            }
            else if (_rxIdx == 1)
            {//is ACK, NACK, EOT
                msg = MRKOldMsg.CreateFromSream(_rxData, _rxIdx, isResp);
            }
            else
            {//drop stream
                ResetRx();
            }
            return msg;
        }

        /// <summary>
        /// Once a frame completes, endStream goes false and the next pass breaks before reading, so
        /// start ends just past the completing byte: with size 10 and a frame ending at index 4,
        /// start becomes 5.
        /// </summary>
        public MRKOldMsg Decode(byte[] data, int size, ref int start)
        {
            byte inByte;
            bool endStream = true;
            MRKOldMsg msg = null;

            int i = start;

            for (; i < size; i++)
            {
                if (!endStream)
                    break;

                inByte = data[i];

                switch (_decStatus)
                {
                    case Status.Address:
                        // Only ASCII digits '0' to '9' open a frame; ACK and NACK become one-byte
                        // replies, and any other byte is skipped while waiting for an address.
                        if (inByte >= 0x30 && inByte <= 0x39)
                        {
                            _rxData[_rxIdx] = inByte;	/* Set data in the buffer             */
                            _rxIdx += 1;            	/* Increment Receive buffer index     */
                            _decStatus = Status.Command;
                        }
                        //ack or nack
                        else if (inByte == (byte)MRKOldMsg.MsgStatus.NACK || inByte == (byte)MRKOldMsg.MsgStatus.ACK)
                        {
                            _rxData[_rxIdx] = inByte;	/* Set data in the buffer             */
                            _rxIdx += 1;            	/* Increment Receive buffer index     */
                            msg = CreateMsg(true);
                        }
                        
                        break;

                    case Status.Command:
                        _rxData[_rxIdx] = inByte;	/* Set data in the buffer             */
                        _rxIdx += 1;            	/* Increment Receive buffer index     */

						_decStatus = Status.Data;
						_cmd = (MRKOldMsg.Cmd)inByte;
						_decStatus = Status.Data;
						// _dataSize counts only the bytes after the command, and the end rules
						// below test it.
						_dataSize = 0;
                        break;

                    case Status.Data:
                        // Frames that fill the buffer are discarded, so the buffer index stays
                        // within range.
                        if(_rxIdx >= _rxData.Length)
                        {
                            ResetRx();
							break;
                        }

                        //store byte
                        _rxData[_rxIdx] = inByte;	/* Set data in the buffer             */
						_rxIdx += 1;            	/* Increment Receive buffer index     */
						_dataSize += 1;
						
						switch (_cmd)
						{
							case MRKOldMsg.Cmd.RUN_RD:
								// RUN_RD data comes as 2 leading bytes then 7-byte groups, so EOT
								// closes the frame only at data positions 2, 9, 16 and so on; an
								// 0x04 byte elsewhere is kept as data.
								if (inByte == (byte)MRKOldMsg.MsgStatus.EOT && (_dataSize - 2) % 7 == 0)
								{
									msg = CreateMsg(false);
								}
								break;

							case MRKOldMsg.Cmd.RUN_WR:
								if (_dataSize == 0)
								{//check ACK
									if ((inByte & (byte)MRKOldMsg.MsgStatus.EOT) != 0)
										msg = CreateMsg(false);
								}
								else
								{
									// RUN_WR frames close on EOT at data positions 3, 11, 19 and
									// so on.
									if ((_dataSize - 3) % 8 == 0 && inByte == (byte)MRKOldMsg.MsgStatus.EOT)
									{
										msg = CreateMsg(true);
									}
								}
								break;

							case MRKOldMsg.Cmd.READ_RD:
								// READ_RD ends only when the seventh data byte is EOT.
								if (_dataSize == 7 && inByte == (byte)MRKOldMsg.MsgStatus.EOT)
									msg = CreateMsg(true);
								break;

							default:
								// Other commands end at the first EOT, ACK or NACK after the
								// command, so their payload cannot carry those values.
								switch ((MRKOldMsg.MsgStatus)inByte)
								{
									case MRKOldMsg.MsgStatus.EOT:
									case MRKOldMsg.MsgStatus.ACK:
										msg = CreateMsg(true);
										break;
									case MRKOldMsg.MsgStatus.NACK:
										msg = CreateMsg(true);
										break;

									default:
										break;
								}
								break;
						}
                        break;

                    default:
                        break;

                }
                //msg created, stop search
                if (msg != null)
                {
                    endStream = false;
                    // Clearing the state lets the next call begin by looking for an address byte.
                    ResetRx();
                }

            }

            start = i;

            return msg;
        }

    }
}
