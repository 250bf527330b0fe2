// Stand-in for the SteamVR plug-in's tracked hand controllers, a device: SetTouch presses and lets go
// of a button, as a hand would.
using System.Collections.Generic;
using UnityEngine;

public class SteamVR_TrackedObject : MonoBehaviour
{
    public int index;
}

public static class SteamVR_Controller
{
    public static class ButtonMask
    {
        public const ulong Trigger = 1ul << 33;
    }

    internal static readonly Dictionary<int, Device> devices = new();

    public static Device Input(int deviceIndex) =>
        devices.TryGetValue(deviceIndex, out var device) ? device : devices[deviceIndex] = new Device();

    public class Device
    {
        ulong touched, pressed;
        int pressFrame, pulseFrame;
        ushort pulse;

        // Held from the next frame on; a new press is a touch down in that frame alone.
        public void SetTouch(ulong buttonMask, bool held)
        {
            pressed = held ? buttonMask & ~touched : 0;
            pressFrame = Engine.frame + 1;
            touched = held ? touched | buttonMask : touched & ~buttonMask;
        }

        public bool GetTouch(ulong buttonMask) => (touched & buttonMask) != 0;

        public bool GetTouchDown(ulong buttonMask) => (pressed & buttonMask) != 0 && pressFrame == Engine.frame;

        public void TriggerHapticPulse(ushort durationMicroSec)
        {
            pulse = durationMicroSec;
            pulseFrame = Engine.frame;
        }

        // This frame's pulse, or 0.
        public ushort hapticPulse => pulseFrame == Engine.frame ? pulse : (ushort)0;
    }
}
