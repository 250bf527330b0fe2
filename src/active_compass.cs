using UnityEngine;

public class active_compass : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        transform.LookAt(transform.position + Vector3.forward);
        // Keep only the yaw so the compass turns around the vertical axis.
        transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);
    }
}
