/*
 * Drives a rigidbody toward the nearest living player within followDistance and turns it to face
 * them. It also sets the body upright after it has stayed tilted too long. All of this runs in
 * FixedUpdate, only on the master client or in single player, and the target is chosen again every
 * physics step.
 */
using Photon.Pun;
using UnityEngine;

public class CursedFollowCat : MonoBehaviourPun
{
    public float followDistance = 50f;
    public float moveForce = 20f;
    public float rotationForce = 5f;
    public float toppleAngleThreshold = 45f;
    public float resetAfterSeconds = 5f;

    private PlayerAvatar playerTarget;
    private Rigidbody rb;
    private float toppleTimer = 0f;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;

        AcquirePlayerTarget();
        if (playerTarget != null && !playerTarget.isDisabled)
        {
            FollowPlayer();
        }
        CheckForTopple();
    }

    private void AcquirePlayerTarget()
    {
        // Starting at followDistance means only players within it can be chosen; using <= lets a
        // player exactly at the limit count.
        float closestDistance = followDistance;
        // Cleared every step, so the cat drops its target as soon as nobody is in range.
        playerTarget = null;

        foreach (var player in SemiFunc.PlayerGetList())
        {
            if (player.isDisabled) continue;

            float distance = Vector3.Distance(transform.position, player.transform.position);
            if (distance <= closestDistance)
            {
                closestDistance = distance;
                playerTarget = player;
            }
        }
    }

    private void FollowPlayer()
    {
        Vector3 targetPosition = playerTarget.transform.position;

        Vector3 posForce = SemiFunc.PhysFollowPosition(rb.position, targetPosition, rb.velocity, moveForce);
        // The impulse is scaled by moveForce and the physics step; moveForce 20 with a 0.02 s step
        // multiplies the follow vector by 0.4.
        rb.AddForce(posForce * (moveForce * Time.fixedDeltaTime), ForceMode.Impulse);

        Vector3 tqForce = SemiFunc.PhysFollowRotation(
            rb.transform,
            Quaternion.LookRotation(targetPosition - transform.position),
            rb,
            rotationForce
        );
        rb.AddTorque(tqForce * Time.fixedDeltaTime, ForceMode.Impulse);
    }

    private void CheckForTopple()
    {
        // The angle between the local up and world up: 0 is upright and 90 is lying on its side.
        float tiltAngle = Vector3.Angle(transform.up, Vector3.up);

        // Only continuous tilt counts: any step back under the threshold restarts the 5-second
        // count.
        if (tiltAngle > toppleAngleThreshold)
        {
            toppleTimer += Time.fixedDeltaTime;
            if (toppleTimer >= resetAfterSeconds)
            {
                ResetUpright();
                toppleTimer = 0f;
            }
        }
        else
        {
            toppleTimer = 0f;
        }
    }

    private void ResetUpright()
    {
        // Keeps only the yaw, so the cat stands upright facing the same way. Clearing its motion
        // stops it from tipping straight back over.
        transform.rotation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
        rb.angularVelocity = Vector3.zero;
        rb.velocity = Vector3.zero;
    }
}
