/*
 * Every frame, on the master client or in singleplayer only, each enabled player within blockRange
 * gets a horizontal velocity change pushing them away from this object.
 */
using UnityEngine;

public class PlayerWallBlocker : Trap
{
    [Header("Push Settings")]
    public float blockRange = 2f;
    public float pushForce = 30f;

    public override void Update()
    {
        base.Update();

        if (SemiFunc.IsMasterClientOrSingleplayer())
        {
            PushBackNearbyPlayers();
        }
    }

    void PushBackNearbyPlayers()
    {
        foreach (PlayerAvatar player in SemiFunc.PlayerGetList())
        {
            if (player.isDisabled)
                continue;

            float distance = Vector3.Distance(transform.position, player.transform.position);
            if (distance <= blockRange)
            {
                // Direction from door to player
                Vector3 dir = (player.transform.position - transform.position).normalized;
                // Zeroing y after normalizing shortens the vector when the player is above or
                // below. A player straight overhead gets no push.
                dir.y = 0f; // Optional: Prevents vertical blast

                var rb = player.tumble.rb;
                // Scaled per frame, so 30 adds about 30 m/s per second spent in range.
                rb.AddForce(dir * pushForce * Time.deltaTime, ForceMode.VelocityChange);
            }
        }
    }
}
