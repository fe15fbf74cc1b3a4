/*
 * Holds one register write request: the address, a sensor-register flag, the sensor id and a value
 * that can be changed later. FrameProcessingFPGA creates one of these for each byte it writes and
 * passes it to the provider's WriteRegister.
 */
using Ralveto.Drivers.Grabbers;

namespace Ralveto.Drivers.Grabbers
{
    public class RegisterPayload : IRegisterPayload
    {
        private int _address;
        private bool _isSensorRegister;
        private int _sensorID;
        private int _value;

        /// <summary>
        /// Takes its fields from the caller unchanged; only Value can be changed after
        /// construction.
        /// </summary>
        public RegisterPayload(int address, bool isSensorRegister, int sensorId, int value)
        {
            this._address = address;
            this._isSensorRegister = isSensorRegister;
            this._sensorID = sensorId;
            this._value = value;
        }

        public int Address
        {
            get
            {
                return this._address;
            }
        }

        public bool IsSensorRegister
        {
            get
            {
                return this._isSensorRegister;
            }
        }

        /// <summary>
        /// Returns 0 for every payload, whatever address it carries.
        /// </summary>
        public int Segment
        {
            get
            {
                return 0;
            }
        }

        public int SensorID
        {
            get
            {
                return this._sensorID;
            }
        }

        public int Value
        {
            get
            {
                return this._value;
            }

            set
            {
                this._value = value;
            }
        }
    }
}
