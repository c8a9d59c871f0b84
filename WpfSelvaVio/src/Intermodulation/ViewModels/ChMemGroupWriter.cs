using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ReactiveUI;
using SeldeVo;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    /// <summary>
    /// The channel memory write of DeviceControllerViewModel.DeployAssignments, apart from the view
    /// model: the assigned frequencies (Hz) into one group of the device's channel memory.
    /// </summary>
    public static class ChMemGroupWriter
    {
        /// <summary>
        /// The name of a group of the device's channel memory: at once when its header has been
        /// read, else when the device answers the header read (and on every later answer).
        /// </summary>
        public static IObservable<string> GroupName(IChMemMgr chMemMgr, int group)
        {
            return chMemMgr.ChMem.Groups[group].WhenAnyValue(g => g.IsRead, g => g.Name)
                .Where(x => x.Item1)
                .Select(x => x.Item2);
        }

        public static void WriteGroup(IChMemMgr chMemMgr, IChMemProcessor chMemProcessor, int group, string name, IList<int> frequenciesHz)
        {
            chMemProcessor.SendCmd_WriteGrHeader(gr: group, locked: false, hidden: false, name: name, descr: "Calculated frequencies");

            var validationData = chMemMgr.ChMemValidationData;
            // The placeholder frequency is the lower end of the first tuning range, or
            // MinFreqHz when no ranges are listed.
            double freqMHz = (validationData.Ranges != null && validationData.Ranges.Count > 0)
                ? DataConverter.FreqHzToMHz(validationData.Ranges[0].Min, 3)
                : DataConverter.FreqHzToMHz(validationData.MinFreqHz, 3);

            // First frequency expected to be the first one in valid range
            chMemProcessor.SendCmd_WriteCh(gr: group, ch: 0, flags: 0, freq: freqMHz);

            // Slot i takes frequenciesHz[i - 1]. Slots past the last assigned frequency are
            // written disabled at the placeholder frequency. With 16 slots and 3 frequencies,
            // slots 1-3 are enabled and slots 0 and 4-15 are disabled.
            for (int i = 1; i < chMemMgr.ChMem.ChannelsNum; i++)
            {
                byte enable = 0;
                int frqIx = i - 1;

                double mhz;

                if (frqIx < frequenciesHz.Count)
                {
                    enable = 1;
                    mhz = DataConverter.FreqHzToMHz(frequenciesHz[frqIx], 3);
                }
                else
                {
                    enable = 0;
                    mhz    = freqMHz;
                }           

                chMemProcessor.SendCmd_WriteCh(gr: group, ch: i, flags: enable, freq: mhz);
            }
        }
    }
}
