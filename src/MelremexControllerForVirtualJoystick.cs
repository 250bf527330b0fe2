/*
 * Drives a grabbable VR joystick and turns its tilt into a two-axis stick value. Each LateUpdate
 * refreshes the tracked controllers, detects a grab or release, tilts the pivot toward the
 * grabbing controller's tip, reads the deflection as a clamped -1..1 value with a deadzone, and
 * pulses haptics on the holder. The grab state (isGrabbed, newTop, grabbedBy) is set in
 * UpdateGrabDetection and cleared in UpdateTransforms. UpdateTransforms runs before
 * UpdateStickValues, so the stick value reflects this frame's tilt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using HutongGames.PlayMaker;
using Rewired;

public class MelremexControllerForVirtualJoystick : MonoBehaviour
{
    [Header("Flags")]
    [Tooltip("Updates to show a cube primative at the top and bottom of the joystick.")]
    public bool testVisualizeMode;
    [Tooltip("Toggles an update to hide the controller model while the joystick is grabbed")]
    public bool hideControllersOnGrab = false;

    [Header("Fields")]
    [Tooltip("Distance from top point for trigger to grab the joystick")]
    public float grabDistance = 0.18f;
    [Tooltip("Distance from top point for the controller to disengage the grab, even while holding trigger")]
    public float removeFromGrabDistance = 0.2f;
    [Tooltip("Distance from pivot transform UP to null back to 0")]
    public float deadzone = 0.075f;
    [Tooltip("Max radius in 0 - 1 where 1 is 90 degrees from pivot transform UP")]
    public float maxRadius = 0.8f;

    [Header("Required Components")]
    [Tooltip("Transform of the upper most point of the joystick where the user needs to grab")]
    public Transform TopOfControllerTransform;
    [Tooltip("Transform of the lower most point of the joystick where the user can grab\n(DEFAULT: will be this object)")]
    public Transform BottomOfControllerTransform;
    [Tooltip("Transform of the pivot object for the joystick")]
    public Transform PivotObjectTransform;



    private IList<MelremexInputForController> controllers;
    private MelremexInputForController grabbedBy;

    /// <summary>
    /// Built from the pivot's world height in Start, so its distance is that height;
    /// UpdateTransforms reuses it as the world y when repositioning the pivot.
    /// </summary>
    private Plane barPlane;
    /// <summary>
    /// The pivot's rest rotation. It supplies the reference axes and is the target the stick eases
    /// back to when released.
    /// </summary>
    private Quaternion initialLocalRotation;
    private Quaternion rotationOffset;
    private Vector3 initialParentLocalPos;
    /// <summary>
    /// The point the stick top should aim at. It is null whenever nothing holds the stick.
    /// </summary>
    private Vector3? newTop;
    private bool isGrabbed;

    private GameObject primativeTop;
    private GameObject primativeBottom;

    private Vector2 _stickValue = new Vector2();

    #region Public Fields

    public Vector3 topOfController
    {
        get
        {
            return TopOfControllerTransform.position;
        }
    }
    public Vector3 bottomOfController
    {
        get
        {
            if(BottomOfControllerTransform != null)
                return BottomOfControllerTransform.position;
            else
                return transform.position;
        }
    }

    public Vector2 stickValue
    {
        get
        {
            return _stickValue;
        }
    }

    #endregion

    #region Unity Lifecycle

    void Start()
    {
        barPlane = new Plane(Vector3.up, PivotObjectTransform.position.y);
        initialParentLocalPos = PivotObjectTransform.localPosition;
        initialLocalRotation = PivotObjectTransform.localRotation;

        if(testVisualizeMode)
        {
            AwakeTesting();
        }
    }

    void LateUpdate()
    {
        UpdateInputs();

        UpdateGrabDetection();

        UpdateTransforms();

        UpdateStickValues();

        UpdateHaptics();

        if(testVisualizeMode)
        {
            UpdateTesting();
        }
    }

    #endregion

    #region PRIVATE METHODS


    /// <summary>
    /// Searches again when there is no list yet or fewer than two non-null, active controllers
    /// remain.
    /// </summary>
    private void UpdateInputs()
    {
        if(controllers == null || controllers.Where(x => x != null && x.gameObject.activeSelf).Count() < 2)
            controllers = MelremexInputForController.FindControllers();
    }

    private void UpdateGrabDetection()
    {
        // The break in each branch stops at the first matching controller, so one controller at
        // most grabs or holds the stick per frame.
        foreach(MelremexInputForController c in controllers)
        {
            var distance = Vector3.Distance(c.topOfController, topOfController);

            var trackedObject = c.GetComponent<SteamVR_TrackedObject>();
            var device = SteamVR_Controller.Input((int)trackedObject.index);

            // A new grab needs the trigger touch to begin this frame within grabDistance of the
            // stick top.
            if(distance <= grabDistance && device.GetTouchDown(SteamVR_Controller.ButtonMask.Trigger))
            {
                isGrabbed = true;
                newTop = c.topOfController;
                grabbedBy = c;
                if (hideControllersOnGrab)
                {
                    if(c.transform.Find("Model").gameObject.activeSelf)
                        c.transform.Find("Model").gameObject.SetActive(false);
                }
                break;
            }

            // A held grab only needs the trigger kept down, and the same controller may drift out
            // to removeFromGrabDistance (0.2 against 0.18 for grabbing). The slightly larger
            // radius lets it wander without dropping the stick.
            if(grabbedBy == c && isGrabbed && distance <= removeFromGrabDistance && device.GetTouch(SteamVR_Controller.ButtonMask.Trigger))
            {
                newTop = c.topOfController;
                if (hideControllersOnGrab)
                {
                    if (c.transform.Find("Model").gameObject.activeSelf)
                        c.transform.Find("Model").gameObject.SetActive(false);
                }
                break;
            }
        }
    }

    private void UpdateTransforms()
    {
        // The grab ends when the holder moves past removeFromGrabDistance or lets go of the
        // trigger. Its hidden model is shown again before grabbedBy is cleared.
        if(!AreAnyControllersGrabbing())
        {
            if (hideControllersOnGrab && grabbedBy != null)
                grabbedBy.transform.Find("Model").gameObject.SetActive(true);
            isGrabbed = false;
            newTop = null;
            grabbedBy = null;
        }

        // Briefly restores the rest rotation so the axes below are measured in the rest frame, not
        // the current tilt.
        var cached = PivotObjectTransform.localRotation;
        PivotObjectTransform.localRotation = initialLocalRotation;

        var up = PivotObjectTransform.TransformDirection(Vector3.up);
        var fwd = PivotObjectTransform.TransformDirection(Vector3.forward);
        var right = PivotObjectTransform.TransformDirection(Vector3.right);

        if (isGrabbed && newTop != null)
        {
            var cachedPos = PivotObjectTransform.localPosition;

            // Keeps the target at least (1 - maxRadius) above the pivot along the rest up axis.
            // With maxRadius 0.8, a target 0.1 above is lifted to its projection plus 0.2 along
            // up, which limits how far the stick can lean.
            if(MelremexMathUtilities.SignedDistancePlanePoint(up, PivotObjectTransform.position, (Vector3)newTop) < (1f - maxRadius))
            {
                newTop = MelremexMathUtilities.ProjectPointOnPlane(up, PivotObjectTransform.position, (Vector3)newTop) + ((1f - maxRadius) * up);
            }
            // Tilts the pivot so its up axis points from the pivot at the target.
            PivotObjectTransform.up = (((Vector3)newTop) - PivotObjectTransform.position).normalized;
            transform.localRotation = Quaternion.Euler(transform.localEulerAngles.x, 180, transform.localEulerAngles.z);

            // Moves the pivot under the bottom point at the rest height. The next line then keeps
            // the local x and y that were cached before this step and restores the initial local
            // z.
            PivotObjectTransform.position = new Vector3(bottomOfController.x, barPlane.distance, bottomOfController.z);

            PivotObjectTransform.localPosition = new Vector3(cachedPos.x, cachedPos.y, initialParentLocalPos.z);
        }
        else
        {
            PivotObjectTransform.localRotation = cached;

            transform.localRotation = Quaternion.Euler(transform.localEulerAngles.x, 0, transform.localEulerAngles.z);
            // Eases back toward rest by a factor of deltaTime times 8, about 0.13 per frame at 60
            // fps.
            PivotObjectTransform.localRotation = Quaternion.Slerp(PivotObjectTransform.localRotation, initialLocalRotation, Time.deltaTime * 8f);
        }
    }

    /// <summary>
    /// Projects the stick top onto the rest plane through the pivot and measures its signed offset
    /// along the rest right axis (x) and forward axis (y). Each offset is divided by the stick
    /// length times maxRadius. For a 0.5 length and 0.8 radius the divisor is 0.4, so a 0.2 offset
    /// gives 0.5. Each result is clamped to -1..1.
    /// </summary>
    private void UpdateStickValues()
    {
        var cached = PivotObjectTransform.localRotation;
        PivotObjectTransform.localRotation = initialLocalRotation;

        var up = PivotObjectTransform.TransformDirection(Vector3.up);
        var fwd = PivotObjectTransform.TransformDirection(Vector3.forward);
        var right = PivotObjectTransform.TransformDirection(Vector3.right);

        PivotObjectTransform.localRotation = cached;


        var topOnPlane = MelremexMathUtilities.ProjectPointOnPlane(up, PivotObjectTransform.position, topOfController);

        _stickValue = new Vector2(Mathf.Clamp(MelremexMathUtilities.SignedDistancePlanePoint(right, PivotObjectTransform.position, topOnPlane) / (Vector3.Distance(topOfController, PivotObjectTransform.position) * maxRadius), -1, 1),
                                  Mathf.Clamp(MelremexMathUtilities.SignedDistancePlanePoint(fwd, PivotObjectTransform.position, topOnPlane) / (Vector3.Distance(topOfController, PivotObjectTransform.position) * maxRadius), -1, 1));

        // The deadzone applies to each axis on its own: a component under 0.075 in size becomes 0
        // while the other is kept.
        if(Mathf.Abs(_stickValue.x) < deadzone)
        {
            _stickValue = new Vector2(0, _stickValue.y);
        }
        if (Mathf.Abs(_stickValue.y) < deadzone)
        {
            _stickValue = new Vector2(_stickValue.x, 0);
        }
    }

    private void UpdateHaptics()
    {
        // The strength scales with deflection. Both axes at full give a magnitude of about 1.414,
        // or about 848.
        if (grabbedBy != null)
            grabbedBy.AddHaptics((ushort)(600f * stickValue.magnitude));
    }

    private bool AreAnyControllersGrabbing()
    {
        // True only for the controller in grabbedBy that is still within removeFromGrabDistance
        // with the trigger held. The result is false whenever grabbedBy is null.
        return controllers.Where(x => {
            float distance = Vector3.Distance(x.topOfController, topOfController);

            var trackedObject = x.GetComponent<SteamVR_TrackedObject>();
            var device = SteamVR_Controller.Input((int)trackedObject.index);

            if (distance > removeFromGrabDistance || !device.GetTouch(SteamVR_Controller.ButtonMask.Trigger) || grabbedBy != x)
            {
                return false;
            }

            return true;
        }).Any();
    }


    private void UpdateTesting()
    {
        // Keeps the debug cubes on the current top and bottom points.
        primativeTop.transform.position = topOfController;
        primativeBottom.transform.position = bottomOfController;

        // Logs only when the combined magnitude reaches the deadzone, so a single axis can still
        // read zero here.
        if(stickValue.magnitude >= this.deadzone)
            Debug.Log("x: " + stickValue.x + ", y: " +  stickValue.y);
    }

    /// <summary>
    /// Makes two 0.05 cubes without colliders, parents them to this object while keeping their
    /// world placement, and aligns them with its rotation.
    /// </summary>
    private void AwakeTesting()
    {
        primativeTop = GameObject.CreatePrimitive(PrimitiveType.Cube);
        primativeBottom = GameObject.CreatePrimitive(PrimitiveType.Cube);

        Destroy(primativeTop.GetComponent<BoxCollider>());
        Destroy(primativeBottom.GetComponent<BoxCollider>());

        primativeTop.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
        primativeBottom.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);

        primativeTop.transform.SetParent(transform, true);
        primativeBottom.transform.SetParent(transform, true);
        primativeTop.transform.rotation = transform.rotation;
        primativeBottom.transform.rotation = transform.rotation;

        primativeTop.transform.position = topOfController;
        primativeBottom.transform.position = bottomOfController;
    }

    #endregion
}
