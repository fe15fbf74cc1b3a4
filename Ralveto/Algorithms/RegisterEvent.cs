/*
 * Carries one 32-bit register address and value to WriteRegister handlers, with no status to
 * report back.
 */
using System;

namespace Ralveto.Algorithms
{
    public class RegisterEvent : EventArgs
    {
        public RegisterEvent(uint add, uint val)
        {
            this.Address = add;
            this.Value = val;
        }

        public uint Address { get; set; }
        public uint Value { get; set; }
    }
}
