/*
 * Keeps one antenna's view of the device parameters. InitializeParameters keeps only the entries
 * whose Index equals this antenna's Index, keyed by ID, and subscribes to four of them so that
 * their PropertyChanged events are decoded into Name, IsOn, Booster and RF. ReadBoosterVI asks the
 * Proc passed at construction to read four measurement parameters. Both depend on
 * InitializeParameters having run, since UserParameters starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Norberio.Common;
using SeldeVo.Extensions;
using Norberio.Protocol;
using Norberio.Transport;
using Brarolio.Core.DataList;

namespace SeldeVo.MRK16
{
    public class Antenna : Channel
    {
        private Proc _proc = null;
        private Parameter _name = null;
        private Parameter _on = null;
        private Parameter _rf = null;
        private Parameter _booster = null;

        public int Index { get; private set; }                                 //!< Index number of this antenna
        public Name Name { get; private set; }                                     //!< Name of this antenna
        public bool IsOn { get; private set; }                                 //!< True if this antenna is on
        public RF RF { get; private set; }
        public Booster Booster { get; private set; }
        public Parameters UserParameters { get; private set; }

        public Antenna (Proc proc, int index, byte ad, WDevice.Endianness endianness)
            : base (ad, endianness)
        {
            _proc = proc;
            Index = index;
            Name = new Name(12);
            UserParameters = new Parameters();
        }

        /// <summary>
        /// Clearing first makes a repeat call start from an empty set; e.g. with Index 2, only
        /// parameters reporting Index 2 are kept.
        /// </summary>
        internal void InitializeParameters(IEnumerable<KeyValuePair<uint, Parameter>> parameters)
        {
            UserParameters.Clear();
            foreach (var r in parameters)
            {
                if (r.Value.Index == Index)
                {
                    UserParameters.Add((uint)r.Value.ID, r.Value);
                }
            }

            // All four IDs must be among the kept parameters, because a handler is attached to
            // each found Parameter just below.
            _name = UserParameters.FirstOrDefault(x => x.Value.ID == (int)DataId.UserBasic.UserId.ANTENNA_NAME).Value;
            _on = UserParameters.FirstOrDefault(x => x.Value.ID == (int)DataId.UserBasic.UserId.ANTENNA_ON).Value;
            _booster = UserParameters.FirstOrDefault(x => x.Value.ID == (int)DataId.UserBasic.UserId.BOOSTER).Value;
            _rf = UserParameters.FirstOrDefault(x => x.Value.ID == (int)DataId.UserBasic.UserId.RF).Value;

            _name.PropertyChanged += UserBasicParameter_PropertyChanged;
            _on.PropertyChanged += UserBasicParameter_PropertyChanged;
            _booster.PropertyChanged += UserBasicParameter_PropertyChanged;
            _rf.PropertyChanged += UserBasicParameter_PropertyChanged;
        }

        /// <summary>
        /// The typed properties change only here, so they keep their initial values until a tracked
        /// parameter raises PropertyChanged after subscription.
        /// </summary>
        private void UserBasicParameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Parameter r)
            {
                switch (r.ID)
                {
                    case (int)DataId.UserBasic.UserId.ANTENNA_NAME:
                        Name.Value = r.GetStringValue();
                        break;

                    case (int)DataId.UserBasic.UserId.ANTENNA_ON:
                        // Any nonzero reading counts as on, e.g. 1 or 0.5; only exactly 0 is off.
                        IsOn = r.GetDoubleValue() == 0 ? false : true;
                        break;

                    case (int)DataId.UserBasic.UserId.BOOSTER:
                        // Converting the double to the enum truncates toward zero, so 2.7 gives
                        // enum value 2; RF below is converted the same way.
                        Booster = (Booster)r.GetDoubleValue();
                        break;
                    case (int)DataId.UserBasic.UserId.RF:
                        RF = (RF)r.GetDoubleValue();
                        break;
                }
            }
        }

        /// <summary>
        /// Sends four read commands in order: voltage A, voltage B, current A, current B. Each
        /// indexer lookup needs that ID loaded for this antenna.
        /// </summary>
        public void ReadBoosterVI()
        {
            _proc.SendCmd_DataListReadData(UserParameters[(uint)DataId.UserBasic.UserId.V_MEAS_A]);
            _proc.SendCmd_DataListReadData(UserParameters[(uint)DataId.UserBasic.UserId.V_MEAS_B]);
            _proc.SendCmd_DataListReadData(UserParameters[(uint)DataId.UserBasic.UserId.I_MEAS_A]);
            _proc.SendCmd_DataListReadData(UserParameters[(uint)DataId.UserBasic.UserId.I_MEAS_B]);
        }
    }
}
