using System;
using Norberio.Common.Exceptions;

namespace SeldeVo.MCR42
{
    public class TopFeed
    {
        // Internal constants ------------------------------------
        public const int NAME_SIZE = 3;
        internal const int PAYLOAD_SIZE = 4;

        // Public enums ------------------------------------------
        public enum Type
        {
            None = 0,
            EL2,
            ELC,
            ECL,
            EC2,
            XYZ,
            Num,
        };

        /// <summary>
        /// Model installed.
        /// </summary>
        public Type Model { get; private set; }

        /// <summary>
        /// Model string name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Populate struct with the protocol source payload.
        /// </summary>
        /// <param name="data">The protocol payload buffer</param>
        /// <param name="index">The index where is located the structure data</param>
        /// <exception cref="MsgPayloadSizeException"></exception>
        internal void SetFromPayload(byte[] data, int index)
        {
            // Check payload data length
            if (data == null)
            {
                throw new MsgPayloadSizeException("TopFeed: null payload data.");
            }

            // Four bytes are needed: one model byte then a three-character name.
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("TopFeed: invalid payload data length.");
            }

            // Set fields
            Model = (Type)data[index];

            // Set name.
            Name = "";
            char character;
            for (int i = 0; i < NAME_SIZE; i++)
            {
                // Each byte becomes one character directly, so only single-byte codes map
                // sensibly; a zero byte ends the name early.
                character = (char)data[index + 1 + i];
                if (character == 0) break;
                Name += character.ToString();
            }
        }
        /// <summary>
        /// Only the XYZ model supports output selection; None and every other model return false.
        /// </summary>
        public bool IsOutSelectionEnabled => (Model == Type.XYZ);
    }
}
