/*
 * Carries one byte-wide register write to a WriteRegister handler, which reports success through
 * Status (false until set).
 */
using System;

namespace Ralveto.Algorithms
{
    public class RegisterAutoIlluminationLedEvent : EventArgs
    {


        public RegisterAutoIlluminationLedEvent(uint add, byte val)
        {
            this.Address = add;
            this.Value = val;
        }

        public uint Address { get; set; }
        public byte Value { get; set; }

        public bool Status { get; set; }
    }
}
