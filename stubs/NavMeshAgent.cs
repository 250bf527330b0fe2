// Stand-in for the Unity engine's NavMeshAgent, with no path-finding: each frame it moves straight
// toward its destination at its speed, and stops there.
namespace UnityEngine.AI;

public class NavMeshAgent : MonoBehaviour
{
    public float speed = 3.5f;
    public Vector3 destination;
    bool hasDestination;

    public bool SetDestination(Vector3 target)
    {
        destination = target;
        return hasDestination = true;
    }

    void Update()
    {
        if (!hasDestination)
            return;
        var to = destination - transform.position;
        var step = speed * Time.deltaTime;
        transform.position = to.magnitude <= step ? destination : transform.position + step * to.normalized;
    }
}
