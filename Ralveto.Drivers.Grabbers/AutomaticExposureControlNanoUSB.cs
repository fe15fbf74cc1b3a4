using System;
using Ralveto.Algorithms;

namespace Ralveto.Drivers.Grabbers
{
    /// <summary>
    /// Joins a hardware exposure controller to the board: its register writes go to
    /// BravaTix.WriteRegister as FPGA writes of the controller's sensor.
    /// </summary>
    internal class AutomaticExposureControlNanoUSB
    {
        /// <summary>
        /// Base address of the exposure block in the FPGA; each sensor's block sits 0x1000000
        /// above the one before.
        /// </summary>
        internal const uint BaseAddress = 0x00100000;

        public AutomaticExposureControlHardware aec;
        private BravaTix board;

        public AutomaticExposureControlNanoUSB(AutomaticExposureControlHardware aec, BravaTix board)
        {
            this.aec = aec;
            this.board = board;
            aec.WriteRegister += new EventHandler<RegisterEvent>(aec_WriteRegister);
            aec.SetAutomaticExpControl(BaseAddress, board);
        }

        private void aec_WriteRegister(object sender, RegisterEvent e)
        {
            board.WriteRegister(new RegisterPayload((int)e.Address, false, aec.SensorId, (int)e.Value));
        }
    }
}
