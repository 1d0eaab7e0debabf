/*
 * A grabbable trap that, while nobody holds it, picks the nearest living player within
 * detectionRange and pushes itself toward them. On the master client or in single player, it also
 * knocks any player it hits into a tumble away from itself.
 */
using UnityEngine;

public class ChasingSkullValuable : Trap
{
    [Header("Chase Settings")]
    public float forceStrength = 50f;
    public float maxSpeed = 15f;
    public float detectionRange = 30f;
    public float playerKnockbackForce = 25f;

    [Header("Physics")]
    public Rigidbody rb;

    private PlayerAvatar targetPlayer;

    public override void Start()
    {
        base.Start();
        if (rb == null) rb = GetComponent<Rigidbody>();
    }

    public override void Update()
    {
        base.Update();

        // Chasing runs on each client, but only while the object is not held. Grabbing it drops
        // the target, so a new nearest player is chosen on release.
        if (!physGrabObject.grabbed)
        {
            FindPlayerTarget();
            ChaseTarget();
        }
        else
        {
            targetPlayer = null; // Reset target if grabbed
        }
    }

    private void FindPlayerTarget()
    {
        // A kept target is followed even after moving beyond detectionRange; the range applies
        // only when choosing a new target.
        if (targetPlayer != null && !targetPlayer.isDisabled) return; // Keep same target until they're gone or dead

        float closestDistance = detectionRange;
        PlayerAvatar closestPlayer = null;

        foreach (var player in SemiFunc.PlayerGetList())
        {
            if (player.isDisabled) continue;

            float distance = Vector3.Distance(transform.position, player.transform.position);
            // The comparison is strict, so a player exactly at detectionRange is not picked.
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestPlayer = player;
            }
        }

        targetPlayer = closestPlayer;
    }

    private void ChaseTarget()
    {
        if (targetPlayer == null || targetPlayer.isDisabled) return;

        Vector3 direction = (targetPlayer.transform.position - transform.position).normalized;
        // Speed is checked before the push, so it can pass maxSpeed by at most one step. With
        // forceStrength 50 at 60 fps, each step adds about 0.83 m/s.
        if (rb.velocity.magnitude < maxSpeed)
        {
            rb.AddForce(direction * forceStrength * Time.deltaTime, ForceMode.VelocityChange);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Knockback is applied by one side only, so a hit is not repeated on every client.
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;

        PlayerAvatar player = collision.collider.GetComponentInParent<PlayerAvatar>();
        if (player != null && !player.isDisabled)
        {
            player.tumble.TumbleRequest(true, false);
            Vector3 knockbackDir = (player.transform.position - transform.position).normalized;
            player.tumble.TumbleForce(knockbackDir * playerKnockbackForce);
            player.tumble.TumbleOverrideTime(1.5f);
        }
    }
}
