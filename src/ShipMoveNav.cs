/*
 * Makes a NavMeshAgent chase a Transform by resending its position as the destination on a timer,
 * and once logs positions sampled 0.1 seconds apart.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;

public class ShipMoveNav : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private NavMeshAgent agent;
    [SerializeField] private float updateDelay = 0.3f;
    
    public bool onStop;
    
    private void Reset()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    private void Start()
    {
        StartCoroutine("CheckMoving");
        // First call runs immediately, then every updateDelay seconds, so a moving target is
        // tracked with up to that lag.
        InvokeRepeating(nameof(FollowTarget), 0f, updateDelay);
    }

    private void FollowTarget()
    {
        agent.SetDestination(target.position);
    }

    IEnumerator CheckMoving()
    {
        Vector3 startpos = transform.position;

        yield return new WaitForSeconds(0.1f);

        Vector3 finalPos = transform.position;

        bool onMove = true;
        
        Debug.Log("It's moving..."+startpos+finalPos+onMove);
    }
}
