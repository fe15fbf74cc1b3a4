/*
 * Carries one register write as data: target address, value and sensor, plus an all-devices flag
 * that overrides the sensor ID, while Segment is always 0.
 */
namespace Ralveto.Drivers.Grabbers
{
    public class NanEyeRegisterPayload : IRegisterPayload
    {
        int _address;
        /// <summary>
        /// Stored and returned exactly as passed; the payload itself does not act on it.
        /// </summary>
        bool _isSensorRegister;
        int _sensorID;
        int _value;
        bool _allDevices;

        public NanEyeRegisterPayload(bool allDevices, int address, bool isSensorRegister, int sensorId, int value)
        {
            _allDevices = allDevices;
            _address = address;
            _isSensorRegister = isSensorRegister;
            _sensorID = sensorId;
            _value = value;
        }

        public int Address
        {
            get { return _address; }
        }

        public bool IsSensorRegister
        {
            get { return _isSensorRegister; }
        }

        public int Segment
        {
            get { return 0; }
        }

        public int SensorID
        {
            get
            {
                // With allDevices set, the sensor ID is 8 whatever ID was passed in; a receiver
                // that indexes per-sensor lists with it needs nine entries.
                if (_allDevices)
                    return 8;
                else
                    return _sensorID;
            }
        }

        /// <summary>
        /// The only settable member, so a payload can be reused for a new value at the same address
        /// and sensor.
        /// </summary>
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
    }
}
