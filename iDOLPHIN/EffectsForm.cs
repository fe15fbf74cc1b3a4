/*
 * Lets the user tune eight capture settings with track bars, each tied by position to a slot of
 * the caller's int array. The constructor copies each slot into its slider. Each scroll writes the
 * new value back into that same array, so the caller sees it, and sends it to the provider or to
 * pipeline zero's colour gains. The slider order in trackBars must match the slot order the switch
 * expects.
 */
using Ralveto.Drivers.Grabbers;
using Ralveto.FrameProcessing;
using System;
using System.Windows.Forms;

namespace iDOLPHIN
{
    /// <summary>
    /// One track bar per slot of the viewer's EffectValue, starting from the slot's value. A
    /// change is applied at once, the way AWAIBADLL applied the start value, and stored back in
    /// its slot.
    /// </summary>
    public partial class EffectsForm : Form
    {
        NanEye2DNanoUSB2Provider provider;
        private int[] EffectValue;
        private TrackBar[] trackBars;

        public EffectsForm(ref NanEye2DNanoUSB2Provider provider, ref int[] effectValue)
        {
            InitializeComponent();

            this.provider = provider;
            EffectValue = effectValue;
            trackBars = new TrackBar[] { trackBarGrey, trackBarRed, trackBarGreen1, trackBarGreen2, trackBarBlue,
                                         trackBarRegister2, trackBarRegister7, trackBarRegister8 };

            // Each slot must lie in its slider's range (0 to 1023 for grey, 0 to 500 for gains, 0
            // to 3 for registers), or setting Value throws. Setting Value here raises no Scroll,
            // so nothing is sent.
            for (int i = 0; i < trackBars.Length; i++)
                trackBars[i].Value = EffectValue[i];
        }

        private void trackBar_Scroll(object sender, EventArgs e)
        {
            int slot = Array.IndexOf(trackBars, sender);
            int value = trackBars[slot].Value;
            EffectValue[slot] = value;

            switch (slot)
            {
                case 0:
                    provider.AutomaticExpControl().TargetGreyValue = value;
                    break;
                case 1:
                    // Gains are stored as percent, so a value of 150 becomes 1.5f.
                    ProcessingWrapper.pr[0].colorReconstruction.RedGain = value / 100f;
                    break;
                case 2:
                    ProcessingWrapper.pr[0].colorReconstruction.Green1Gain = value / 100f;
                    break;
                case 3:
                    ProcessingWrapper.pr[0].colorReconstruction.Green2Gain = value / 100f;
                    break;
                case 4:
                    ProcessingWrapper.pr[0].colorReconstruction.BlueGain = value / 100f;
                    break;
                case 5:
                    provider.WriteRegister(new NanEyeRegisterPayload(false, 2, true, 0, value));
                    break;
                case 6:
                    provider.WriteRegister(new NanEyeRegisterPayload(false, 7, true, 0, value));
                    break;
                case 7:
                    provider.WriteRegister(new NanEyeRegisterPayload(false, 8, true, 0, value));
                    break;
            }
        }
    }
}
