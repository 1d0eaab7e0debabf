/*
 * A grabbable trap that, while held, pulls every other living player within blackHoleRange toward
 * itself by forcing them into a tumble. It runs only on the master client or in single player.
 */
using UnityEngine;

public class CursedBlackHoleOrbValuable : Trap
{
    [Header("Black Hole Settings")]
    public float blackHoleRange = 20f;
    public float pullForce = 100f;
    public override void Update()
    {
        base.Update();

        if (physGrabObject.grabbed && SemiFunc.IsMasterClientOrSingleplayer())
        {
            ApplyContinuousPull();
        }
    }

    private void ApplyContinuousPull()
    {
        Vector3 blackHolePosition = transform.position;

        foreach (PlayerAvatar player in SemiFunc.PlayerGetList())
        {
            bool isGrabbing = false;
            // Players holding the orb are skipped, so only others are drawn in.
            foreach (PhysGrabber grabber in physGrabObject.playerGrabbing)
            {
                if (grabber.playerAvatar == player)
                {
                    isGrabbing = true;
                    break;
                }
            }

            if (isGrabbing || player.isDisabled)
                continue;

            float distance = Vector3.Distance(blackHolePosition, player.transform.position);
            if (distance <= blackHoleRange)
            {
                Vector3 direction = (blackHolePosition - player.transform.position).normalized;

                player.tumble.TumbleRequest(true, false);

                // Linear falloff: at distance 5 with range 20 the factor is 0.75, giving 75 of the
                // default 100 pull, and at the edge it drops to 0.
                float forceFactor = Mathf.Clamp01(1f - (distance / blackHoleRange));
                float finalForce = pullForce * forceFactor;

                player.tumble.TumbleForce(direction * finalForce);
                // Called every frame the player stays in range, so the 0.2-second override keeps
                // being refreshed.
                player.tumble.TumbleOverrideTime(0.2f);
            }
        }
    }
}
