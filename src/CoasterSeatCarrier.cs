using UnityEngine;

/// <summary>
/// Latches the first living player who comes within grabDistance of the seat and holds them there
/// with spring forces each physics step.
/// </summary>
public class CoasterSeatCarrier : MonoBehaviour
{
    [Header("Grab & Follow Settings")]
    [Tooltip("How close the player must be to latch on")]
    public float grabDistance = 1f;
    [Tooltip("Spring stiffness for position follow")]
    public float positionStiffness = 10f;
    [Tooltip("Spring stiffness for rotation follow")]
    public float rotationStiffness = 0.2f;
    [Tooltip("Child under the cart where the player sits (must be parented)")]
    public Transform seatPoint;

    private PlayerAvatar playerTarget;

    void FixedUpdate()
    {
        // A latched player who dies lets go of the seat, which can then take someone else.
        if (playerTarget != null && playerTarget.isDisabled) playerTarget = null;

        // 1) Look for a player within reach if none yet
        if (playerTarget == null)
        {
            // Takes the first match in list order, not the nearest.
            foreach (var p in SemiFunc.PlayerGetList())
            {
                if (p.isDisabled) continue;
                if (Vector3.Distance(seatPoint.position, p.transform.position) <= grabDistance)
                {
                    playerTarget = p;
                    break;
                }
            }
        }

        // 2) If we’ve latched on, drive them by applying physics forces
        if (playerTarget != null && !playerTarget.isDisabled)
        {
            Rigidbody rb = playerTarget.tumble.rb;

            // make sure they’re in “tumble” mode so they obey our forces
            if (!playerTarget.tumble.isTumbling)
                playerTarget.tumble.TumbleRequest(true, false);
            // Refreshed every step so tumble mode never lapses while carried.
            playerTarget.tumble.TumbleOverrideTime(1f);
            // Keeps fall damage from triggering when the seat moves fast or drops.
            playerTarget.FallDamageResetSet(0.1f);

            // --- POSITION ---
            // Drive toward the seatPoint world position
            Vector3 posForce = SemiFunc.PhysFollowPosition(
                playerTarget.tumble.transform.position,
                seatPoint.position,
                rb.velocity,
                positionStiffness
            );
            // Stiffness is applied twice: inside PhysFollowPosition and again as the impulse
            // scale.
            rb.AddForce(posForce * (positionStiffness * Time.fixedDeltaTime), ForceMode.Impulse);

            // --- ORIENTATION ---
            // Drive toward the seatPoint world rotation
            Vector3 tqForce = SemiFunc.PhysFollowRotation(
                playerTarget.tumble.transform,
                seatPoint.rotation,
                rb,
                rotationStiffness
            );
            rb.AddTorque(tqForce * Time.fixedDeltaTime, ForceMode.Impulse);
        }
    }
}
