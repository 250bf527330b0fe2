/*
 * Checks the joystick, ship and compass scenes from Scenes, run frame by frame on the stub engine,
 * against expected stick values, pivot directions, haptic pulses, hand models, marker cubes, log
 * text and compass angles. The joystick tests share static fields that Grab or Scenes.Joystick
 * refill. Each builder clears the previous scene first, so no test depends on another's objects.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ScriptTests
{
    /// <summary>
    /// A match means the two points are under 0.01 apart; on failure the message shows the actual
    /// vector.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{actual}");

    /// <summary>
    /// Rebuilt by every test that uses them. xUnit runs the tests of one class one at a time by
    /// default, so they are not shared concurrently.
    /// </summary>
    static MelremexControllerForVirtualJoystick stick;
    static MelremexInputForController left, right;

    // The example's scene, with the right hand grabbing the top.
    static void Grab(bool hide = false, bool visualize = false)
    {
        (stick, left, right) = Scenes.Joystick(hide, visualize);
        // The hand is placed on the top before the press, and the press counts only after one
        // frame.
        right.transform.position = new Vector3(0, 1.5f, 0);
        Scenes.Trigger(right, true);
        Scenes.Frames(1);
    }

    /// <summary>
    /// The stick's axis in world space.
    /// </summary>
    static Vector3 PivotUp => stick.PivotObjectTransform.TransformDirection(Vector3.up);

    [Theory]
    [InlineData(0.2f, 0, 0.46f, 0)]
    [InlineData(0.02f, 0.3f, 0, 0.64f)] // the deadzone zeroes x alone
    public void GrabbedStickFollowsTheHand(float handX, float handZ, float x, float y)
    {
        Grab();
        var hand = new Vector3(handX, 1.5f, handZ);
        Scenes.Move(right, hand, 30);
        Assert.Equal(x, stick.stickValue.x, 2);
        Assert.Equal(y, stick.stickValue.y, 2);
        // The stick is expected to point from Base at (0, 1, 0) toward the hand.
        Near((hand - new Vector3(0, 1, 0)).normalized, PivotUp);
        // The pulse is 600 times the magnitude, truncated: a magnitude of 0.46 gives 276.
        Assert.Equal((ushort)(600f * stick.stickValue.magnitude), Scenes.Device(right).hapticPulse);
    }

    [Fact]
    public void HandBelowTheFloorIsLiftedAndClamped()
    {
        Grab();
        Scenes.Move(right, new Vector3(0.5f, 1, 0), 30);
        // A hand level with Base still tilts the stick only to y 0.2. (0.5, 0.2, 0) normalized is
        // about (0.928, 0.371, 0).
        Near(new Vector3(0.5f, 0.2f, 0).normalized, PivotUp);
        Assert.Equal(1, stick.stickValue.x);
    }

    [Fact]
    public void TriggerTooFarFromTheTopGrabsNothing()
    {
        (stick, left, right) = Scenes.Joystick(false, false);
        // The press is made 0.6 from the top, and the trigger stays held as the hand moves in,
        // which the stub never reports as a new touch-down.
        Scenes.Trigger(right, true);
        Scenes.Frames(3);
        Scenes.Move(right, new Vector3(0.1f, 1.5f, 0), 30);
        Assert.Equal(0, stick.stickValue.magnitude);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)] // pulled past removeFromGrabDistance, trigger still held
    public void ReleasedStickSpringsBack(bool letGo)
    {
        Grab();
        Scenes.Move(right, new Vector3(0.2f, 1.5f, 0), 30);
        if (letGo)
            Scenes.Trigger(right, false);
        else
            Scenes.Move(right, new Vector3(0.45f, 1.5f, 0), 1);
        // One second at 60 frames a second for the stick to return.
        Scenes.Frames(60);
        Near(Vector3.up, PivotUp);
        Assert.Equal(0, stick.stickValue.magnitude);
    }

    [Fact]
    public void GrabHidesTheHoldersModelAndKeepsTheStickTilt()
    {
        Grab(hide: true);
        stick.transform.localRotation = Quaternion.Euler(10, 0, 0);
        Scenes.Frames(1);
        Assert.Equal(10, stick.transform.localEulerAngles.x, 1);
        Assert.False(right.transform.Find("Model").gameObject.activeSelf);
        Assert.True(left.transform.Find("Model").gameObject.activeSelf);
        Scenes.Trigger(right, false);
        Scenes.Frames(1);
        Assert.Equal(10, stick.transform.localEulerAngles.x, 1);
        Assert.True(right.transform.Find("Model").gameObject.activeSelf);
    }

    [Fact]
    public void VisualizeModeMarksTopAndBottom()
    {
        // Console output stays redirected after the test, since it is never restored.
        var log = new StringWriter();
        Console.SetOut(log);
        Grab(visualize: true);
        Scenes.Move(right, new Vector3(0.2f, 1.5f, 0), 30);
        var cubes = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.name == "Cube").ToList();
        Assert.All(cubes, c => Assert.Null(c.GetComponent<BoxCollider>()));
        // The first cube found is expected to be the one under the stick; the scene lists objects
        // in creation order.
        Assert.Equal(cubes[0], stick.transform.Find("Cube"));
        Near(stick.topOfController, cubes[0].position);
        Near(stick.bottomOfController, cubes[1].position);
        // The same hand position as the first GrabbedStickFollowsTheHand row, which expects x
        // 0.46.
        Assert.Contains("x: 0.46", log.ToString());
    }

    [Fact]
    public void ShipRepathsToTheMovedTargetAndLogsOnce()
    {
        var log = new StringWriter();
        Console.SetOut(log);
        var (agent, target) = Scenes.Ship(3, 4);
        Scenes.Frames(60);
        Assert.Equal(target.position, agent.destination);
        target.position = new Vector3(-3, 0, 4);
        Scenes.Frames(30);
        Assert.Equal(target.position, agent.destination);
        // Exactly one matching line over 90 frames, so the message must not repeat on later
        // re-paths.
        Assert.Single(Regex.Matches(log.ToString(), @"It's moving\.\.\.\(0\.00, 0\.00, 0\.00\)\(0\.\d\d, 0\.00, 0\.\d\d\)True"));
    }

    [Fact]
    public void CompassKeepsOnlyItsYaw()
    {
        var (ship, compass) = Scenes.Compass();
        ship.rotation = Quaternion.Euler(0, 90, 0);
        Scenes.Frames(1);
        // A ship yaw of 90 degrees should leave the compass at local 270, so its forward stays
        // along world z.
        Near(new Vector3(0, 270, 0), compass.localEulerAngles);
        Near(Vector3.forward, compass.TransformDirection(Vector3.forward));
        ship.rotation = Quaternion.Euler(30, 45, 20);
        Scenes.Frames(1);
        // Compared exactly, not within a tolerance, after pitch and roll are put on the ship.
        Assert.Equal(0, compass.localEulerAngles.x);
        Assert.Equal(0, compass.localEulerAngles.z);
    }
}
