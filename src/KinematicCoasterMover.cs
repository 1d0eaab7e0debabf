/*
 * Moves an object along numbered waypoints at a fixed speed without physics. Awake collects the
 * waypoints under waypointRoot, orders them and snaps the object to the first one. Update waits
 * startDelay seconds at the starting rotation, then steps toward the current waypoint while
 * turning to face it. At the end of the list, AdvanceIndex either restarts the wait at waypoint 0
 * or disables the component.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using System.Linq;

[RequireComponent(typeof(Collider))]
public class KinematicCoasterMover : MonoBehaviour
{
    [Header("Waypoints & Timing")]
    public Transform waypointRoot;
    public float speed = 5f;
    public float startDelay = 10f;
    public bool loop = true;
    public float rotationSpeed = 5f;

    [Header("Mesh Import Rotation Correction (tweak in Inspector)")]
    public Vector3 meshEulerOffset = new Vector3(-90f, 180f, -0.085f);

    private Transform[] waypoints;
    private int idx = 0;
    private float delayTimer;
    private bool started;
    private Quaternion originalRotation;
    private Quaternion meshOffsetQuat;

    private static readonly Regex regex = new Regex(@"Waypoint_(\d+)$");

    void Awake()
    {
        originalRotation = transform.rotation;

        // Waypoints are sorted by the parsed number, so Waypoint_10 follows Waypoint_9. A name
        // with trailing text fails the end-anchored match, and equal numbers keep their hierarchy
        // order.
        waypoints = waypointRoot
            .GetComponentsInChildren<Transform>(true)
            .Where(t => regex.IsMatch(t.name))
            .Select(t => new { t, i = int.Parse(regex.Match(t.name).Groups[1].Value) })
            .OrderBy(x => x.i)
            .Select(x => x.t)
            .ToArray();

        meshOffsetQuat = Quaternion.Euler(meshEulerOffset);

        idx = 0;
        delayTimer = startDelay;
        started = false;

        if (waypoints.Length > 0)
            transform.position = waypoints[0].position;
    }

    void Update()
    {
        if (waypoints == null || waypoints.Length == 0) return;

        if (!started)
        {
            delayTimer -= Time.deltaTime;
            // The rotation is pinned during the wait because the equality check below uses it to
            // detect the first moving frame.
            transform.rotation = originalRotation;
            if (delayTimer <= 0f)
                started = true;
            return;
        }

        // An exact match with originalRotation marks a fresh start at waypoint 0, so the object
        // snaps to face the first segment instead of easing toward it.
        if (idx == 0 && transform.rotation == originalRotation && waypoints.Length > 1)
        {
            Vector3 forward = (waypoints[1].position - waypoints[0].position).normalized;
            transform.rotation = Quaternion.LookRotation(forward, Vector3.up) * meshOffsetQuat;
        }

        Vector3 target = waypoints[idx].position;
        Vector3 toTarget = target - transform.position;
        float stepDist = speed * Time.deltaTime;

        // When the remaining distance fits in one step, the object lands exactly on the waypoint
        // and never overshoots. For example, a speed of 5 at 0.02 s gives a step of 0.1.
        if (toTarget.magnitude <= stepDist)
        {
            transform.position = target;
            AdvanceIndex();
            return;
        }

        transform.position += toTarget.normalized * stepDist;
        Quaternion desired = Quaternion.LookRotation(toTarget.normalized, Vector3.up) * meshOffsetQuat;
        // The Slerp eases the object a fraction of the way toward its heading each frame. The mesh
        // offset is applied after LookRotation to correct the model's own axes.
        transform.rotation = Quaternion.Slerp(transform.rotation, desired, rotationSpeed * Time.deltaTime);
    }

    void AdvanceIndex()
    {
        idx++;
        if (idx >= waypoints.Length)
        {
            if (loop)
            {
                idx = 0;
                delayTimer = startDelay;
                started = false;
                transform.rotation = originalRotation;
            }
            else
            {
                enabled = false;
            }
        }
    }

    void OnDrawGizmos()
    {
        if (waypointRoot == null) return;

        var pts = waypointRoot.GetComponentsInChildren<Transform>(true)
            .Where(t => regex.IsMatch(t.name))
            .Select(t => new { p = t.position, i = int.Parse(regex.Match(t.name).Groups[1].Value) })
            .OrderBy(x => x.i)
            .Select(x => x.p)
            .ToArray();

        Gizmos.color = Color.cyan;
        for (int i = 0; i + 1 < pts.Length; i++)
            Gizmos.DrawLine(pts[i], pts[i + 1]);
    }
}
