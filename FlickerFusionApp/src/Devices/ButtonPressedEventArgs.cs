/*
 * Immutable event data for one device button press: the decoded button and the flash rate decoded
 * from that same message.
 */
using System;

namespace FlickerFusionApp.Devices
{
    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(ButtonPressEnum buttonPressed, double flickerRate)
        {
            ButtonPressed = buttonPressed;
            FlickerRate = flickerRate;
        }

        public ButtonPressEnum ButtonPressed { get; }

        public double FlickerRate { get; }
    }
}
