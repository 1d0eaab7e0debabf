/*
 * Drives a physics object that wanders on its own and latches onto a player who comes near its
 * seat, then flings them. Only the master client or single player runs FixedUpdate. Each step it
 * either carries the latched player until latchTimer reaches latchDuration, or it wanders toward a
 * random point renewed every wanderInterval. While wandering, it looks for a player within
 * grabDistance of seatPoint once regrabTimer has run out. Carrying and wandering both steer
 * rigidbodies with the same follow-position and follow-rotation helpers.
 */
using UnityEngine;

public class CursedRollerValuable : MonoBehaviour
{
    [Header("Patrol Settings")]
    public float moveForce = 15f;
    public float rotationForce = 5f;
    public float wanderInterval = 5f;
    public float wanderRadius = 10f;

    [Header("Coaster Settings")]
    public Transform seatPoint;
    public float grabDistance = 1f;
    public float positionStiffness = 10f;
    public float rotationStiffness = 0.2f;
    public float latchDuration = 5f;
    public float tossForce = 30f;

    public float regrabCooldown = 5f;

    private PlayerAvatar playerTarget = null;
    private Rigidbody rb;

    private float wanderTimer = 0f;
    private Vector3 randomWanderTarget;
    private float latchTimer = 0f;
    private float regrabTimer = 0f;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        SetRandomWanderTarget();
    }

    void FixedUpdate()
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            return;
        }

        // After a toss, regrabTimer starts at regrabCooldown and blocks new latches until it
        // reaches zero. For example, a 5 second cooldown with a 0.02 s step lasts 250 steps.
        if (regrabTimer > 0f)
        {
            regrabTimer -= Time.fixedDeltaTime;
        }

        if (playerTarget == null && regrabTimer <= 0f)
        {
            // Players are checked in list order, and the first enabled one within grabDistance of
            // the seat is taken, so at most one player is carried at a time.
            foreach (var player in SemiFunc.PlayerGetList())
            {
                if (player.isDisabled)
                {
                    continue;
                }

                if (Vector3.Distance(seatPoint.position, player.transform.position) <= grabDistance)
                {
                    playerTarget = player;
                    latchTimer = 0f;
                    break;
                }
            }
        }

        if (playerTarget != null)
        {
            CarryPlayer();
            latchTimer += Time.fixedDeltaTime;

            // TossPlayer still reads playerTarget, so the target is cleared only after it runs.
            // The new wander target is then picked around where the roller now stands.
            if (latchTimer >= latchDuration)
            {
                TossPlayer();
                playerTarget = null;
                latchTimer = 0f;
                regrabTimer = regrabCooldown;
                SetRandomWanderTarget();
            }
        }
        else
        {
            wanderTimer += Time.fixedDeltaTime;
            if (wanderTimer >= wanderInterval)
            {
                wanderTimer = 0f;
                SetRandomWanderTarget();
            }

            MoveToWanderTarget();
        }
    }

    private void CarryPlayer()
    {
        var playerRb = playerTarget.tumble.rb;

        // Tumbling is requested only when it is not already active, but the override time and
        // fall-damage reset are renewed on every carry step.
        if (!playerTarget.tumble.isTumbling)
        {
            playerTarget.tumble.TumbleRequest(true, false);
        }

        playerTarget.tumble.TumbleOverrideTime(1f);
        playerTarget.FallDamageResetSet(0.1f);

        Vector3 forceToApply = SemiFunc.PhysFollowPosition(playerTarget.tumble.transform.position, seatPoint.position, playerRb.velocity, positionStiffness);
        // positionStiffness is used twice, once inside the helper and again here together with
        // fixedDeltaTime, and the result is added as an impulse every physics step.
        playerRb.AddForce(forceToApply * (positionStiffness * Time.fixedDeltaTime), ForceMode.Impulse);

        Vector3 torqueToApply = SemiFunc.PhysFollowRotation(playerTarget.tumble.transform, seatPoint.rotation, playerRb, rotationStiffness);
        playerRb.AddTorque(torqueToApply * Time.fixedDeltaTime, ForceMode.Impulse);
    }

    private void TossPlayer()
    {
        // The toss points from the roller's centre out through the player. If both sat at the same
        // point, the normalized vector would be zero and no push would be given.
        Vector3 tossDirection = (playerTarget.transform.position - transform.position).normalized;

        playerTarget.tumble.TumbleRequest(true, false);
        playerTarget.tumble.TumbleForce(tossDirection * tossForce);
        playerTarget.tumble.TumbleOverrideTime(1f);
    }

    private void SetRandomWanderTarget()
    {
        // Picks a point in a flat circle of wanderRadius at the current height. For example,
        // radius 10 and a sample of (0.3, -0.5) gives an offset of (3, 0, -5).
        Vector2 randomCircle = Random.insideUnitCircle * wanderRadius;
        randomWanderTarget = transform.position + new Vector3(randomCircle.x, 0f, randomCircle.y);
    }

    private void MoveToWanderTarget()
    {
        Vector3 forceToApply = SemiFunc.PhysFollowPosition(rb.position, randomWanderTarget, rb.velocity, moveForce);
        rb.AddForce(forceToApply * (moveForce * Time.fixedDeltaTime), ForceMode.Impulse);

        // Facing uses the offset from the roller's current position, so the aim shifts as the
        // roller moves toward the fixed target.
        Vector3 torqueToApply = SemiFunc.PhysFollowRotation(rb.transform, Quaternion.LookRotation(randomWanderTarget - transform.position), rb, rotationForce);
        rb.AddTorque(torqueToApply * Time.fixedDeltaTime, ForceMode.Impulse);
    }
}
