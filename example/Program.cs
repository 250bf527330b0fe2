/*
 * Runs one of three scenes on the stub engine, chosen by the first argument, and prints their
 * state at set frames. Any other argument pattern prints the usage text and returns 1. The
 * joystick scene presses and releases the right controller's trigger and moves the controller. It
 * reports the stick value, the grabber read by reflection, the pivot's up direction, the haptic
 * pulse and which hand models are active. The ship scene moves a target after one second, the
 * compass scene sets ship yaws, and Scenes builds each scene while Frames advances time at 60
 * frames a second.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;

// float.Parse uses the current culture, so the decimal separator the arguments need follows the
// machine's locale.
float Arg(int i) => float.Parse(args[i]);

// FirstOrDefault gives null with no arguments, which matches no case. Each when-guard checks the
// argument count, so for example "ship 1" also reaches the usage text.
switch (args.FirstOrDefault())
{
    case "joystick" when args.Length >= 4:
        // Contains scans every argument, so hide and visualize count wherever they appear.
        var (stick, left, right) = Scenes.Joystick(args.Contains("hide"), args.Contains("visualize"));
        // grabbedBy is a private field read by reflection; "nothing" is printed when it is null or
        // not a Component.
        void Report(string step) => Console.WriteLine($"{step}: stick ({stick.stickValue.x:F2}, {stick.stickValue.y:F2}), grabbed by "
            + ((Scenes.Field(stick, "grabbedBy").GetValue(stick) as Component)?.gameObject.name ?? "nothing")
            + $", pivot up {stick.PivotObjectTransform.TransformDirection(Vector3.up)}, haptic pulse {Scenes.Device(right).hapticPulse}"
            + $", models active: left {left.transform.Find("Model").gameObject.activeSelf}, right {right.transform.Find("Model").gameObject.activeSelf}");
        // The top sits at (0, 1.5, 0): Base at y 1 plus Top's local 0.5. The right hand starts at
        // (0.6, 1.5, 0), 0.6 away.
        Scenes.Trigger(right, true);
        Scenes.Frames(3);
        Report("1. trigger 0.6 from the top");
        // Released first because SetTouch records a touch-down only for buttons not already
        // touched.
        Scenes.Trigger(right, false);
        right.transform.position = new Vector3(0, 1.5f, 0);
        Scenes.Trigger(right, true);
        // SetTouch's press counts in the next frame, since RunFrame increments Engine.frame before
        // scripts run, so one frame must pass.
        Scenes.Frames(1);
        Report("2. trigger at the top");
        // 30 frames is half a second at 60 frames a second.
        Scenes.Move(right, new Vector3(Arg(1), Arg(2), Arg(3)), 30);
        Report("3. held, moved");
        Scenes.Trigger(right, false);
        Scenes.Frames(60);
        Report("4. let go, 60 frames later");
        return 0;
    case "ship" when args.Length == 3:
        var (agent, target) = Scenes.Ship(Arg(1), Arg(2));
        // Two seconds of frames. Lines print at frames 2, 20, 38, 56, 74, 92 and 110, and frame /
        // 60f gives seconds, for example 20 gives 0.33.
        for (int frame = 1; frame <= 120; frame++)
        {
            // One second in, the target jumps to its mirror image across x = 0.
            if (frame == 61)
                target.position = new Vector3(-Arg(1), 0, Arg(2));
            Scenes.Frames(1);
            // A frame after each 0.3 s re-path.
            if (frame % 18 == 2)
                Console.WriteLine($"{frame / 60f:F2} s: destination {agent.destination}, ship at {agent.transform.position}");
        }
        return 0;
    case "compass" when args.Length >= 2:
        var (ship, compass) = Scenes.Compass();
        // Each yaw replaces the ship's whole rotation rather than adding to the last one. A
        // non-numeric yaw throws.
        foreach (var yaw in args.Skip(1).Select(float.Parse))
        {
            ship.rotation = Quaternion.Euler(0, yaw, 0);
            Scenes.Frames(1);
            Console.WriteLine($"yaw {yaw}: local {compass.localEulerAngles}, world forward {compass.TransformDirection(Vector3.forward)}");
        }
        return 0;
}
Console.WriteLine("usage: joystick X Y Z [hide] [visualize] | ship TX TZ | compass YAW [YAW ...]");
return 1;

/// <summary>
/// Each scene builder first calls LoadEmptyScene, which clears every GameObject and every SteamVR
/// device from the previous scene.
/// </summary>
public static class Scenes
{
    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Engine.RunFrame(1f / 60);
    }

    /// <summary>
    /// With worldPositionStays false, the localPosition set next is relative to the parent, or is
    /// the world position when the parent is null.
    /// </summary>
    static Transform Child(string name, Transform parent, Vector3 localPosition = default)
    {
        var child = new GameObject(name).transform;
        child.SetParent(parent, false);
        child.localPosition = localPosition;
        return child;
    }

    /// <summary>
    /// Gets only non-public instance fields. It returns null when none matches, so the following
    /// GetValue or SetValue throws.
    /// </summary>
    public static FieldInfo Field(object component, string name) =>
        component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);

    public static (MelremexControllerForVirtualJoystick stick, MelremexInputForController left, MelremexInputForController right) Joystick(bool hide, bool visualize)
    {
        Engine.LoadEmptyScene();
        // Stick hangs under Pivot, so rotating Pivot tilts the stick about Base's origin at (0, 1,
        // 0).
        var pivot = Child("Pivot", Child("Base", null, new Vector3(0, 1, 0)));
        var stick = Child("Stick", pivot).gameObject.AddComponent<MelremexControllerForVirtualJoystick>();
        stick.PivotObjectTransform = pivot;
        stick.TopOfControllerTransform = Child("Top", stick.transform, new Vector3(0, 0.5f, 0));
        stick.hideControllersOnGrab = hide;
        stick.testVisualizeMode = visualize;
        // The left hand uses device 1 and the right hand device 2, so their trigger states and
        // pulses stay separate.
        return (stick, Controller("Controller (left)", new Vector3(-0.6f, 1, 0), 1), Controller("Controller (right)", new Vector3(0.6f, 1.5f, 0), 2));
    }

    static MelremexInputForController Controller(string name, Vector3 position, int index)
    {
        var controller = Child(name, null, position).gameObject;
        // This index is what Device and Trigger pass to SteamVR_Controller.Input to reach the same
        // Device object.
        controller.AddComponent<SteamVR_TrackedObject>().index = index;
        // Report and the tests look this child up by the name Model.
        Child("Model", controller.transform);
        return controller.AddComponent<MelremexInputForController>();
    }

    public static SteamVR_Controller.Device Device(MelremexInputForController hand) =>
        SteamVR_Controller.Input(hand.GetComponent<SteamVR_TrackedObject>().index);

    public static void Trigger(MelremexInputForController hand, bool held) =>
        Device(hand).SetTouch(SteamVR_Controller.ButtonMask.Trigger, held);

    /// <summary>
    /// Each frame goes i / frames of the way from the start, so the hand lands exactly on to at the
    /// last frame; 30 frames from x 0 to 0.2 step about 0.0067 per frame.
    /// </summary>
    public static void Move(MelremexInputForController hand, Vector3 to, int frames)
    {
        var from = hand.transform.position;
        for (int i = 1; i <= frames; i++)
        {
            hand.transform.position = from + ((float)i / frames) * (to - from);
            Frames(1);
        }
    }

    public static (NavMeshAgent agent, Transform target) Ship(float targetX, float targetZ)
    {
        Engine.LoadEmptyScene();
        var ship = new GameObject("Ship");
        var agent = ship.AddComponent<NavMeshAgent>();
        var target = Child("Target", null, new Vector3(targetX, 0, targetZ));
        // As the engine's serializer sets a private [SerializeField] field.
        var move = ship.AddComponent<ShipMoveNav>();
        // Set before any RunFrame, so the field already holds the target when the engine first
        // calls Start.
        Field(move, "target").SetValue(move, target);
        return (agent, target);
    }

    public static (Transform ship, Transform compass) Compass()
    {
        Engine.LoadEmptyScene();
        var ship = new GameObject("Ship").transform;
        // As a child of the ship, the compass's localEulerAngles are measured relative to the
        // ship's rotation.
        var compass = Child("Compass", ship);
        compass.gameObject.AddComponent<active_compass>();
        return (ship, compass);
    }
}
