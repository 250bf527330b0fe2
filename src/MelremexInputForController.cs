using System.Collections.Generic;
using UnityEngine;

// Sits on each hand controller beside its SteamVR_TrackedObject.
public class MelremexInputForController : MonoBehaviour
{
    // The grabbing point in world space.
    public Vector3 topOfController
    {
        get
        {
            return transform.position;
        }
    }

    // The active controllers in the scene.
    public static IList<MelremexInputForController> FindControllers()
    {
        return FindObjectsOfType<MelremexInputForController>();
    }

    public void AddHaptics(ushort microseconds)
    {
        SteamVR_Controller.Input((int)GetComponent<SteamVR_TrackedObject>().index).TriggerHapticPulse(microseconds);
    }
}
