/*
 * Event data holding one Gpio_Pin, set in the constructor and exposed read-only.
 */
using System;

namespace BraneRio
{
    public class GpioStatusEventArgs : EventArgs
    {
        public Gpio_Pin Gpio_Pin { get { return _Pin; } }
        private Gpio_Pin _Pin = null;

        public GpioStatusEventArgs(Gpio_Pin pin)
        {
            _Pin = pin;
        }
    }
}
