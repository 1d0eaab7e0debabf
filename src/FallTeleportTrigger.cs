/*
 * Returns the local player to teleportTarget after they fall below fallYThreshold. Update acts
 * only after the level is generated, on the master client or in single player, and in the main
 * game state. It then moves the player's tumble body, clears its velocities and resets fall
 * damage.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;

public class FallTeleportTrigger : MonoBehaviour
{
    public float fallYThreshold = -100f;
    public Transform teleportTarget;

    private PlayerAvatar localPlayer;

    void Start()
    {
        // Takes the first avatar owned by this client, or simply the first avatar when not in a
        // room. It is found once, so an avatar added later is not picked up.
        localPlayer = GameDirector.instance.PlayerList.FirstOrDefault(
            p => p.photonView.IsMine || !PhotonNetwork.InRoom);
    }

    void Update()
    {
        if (!LevelGenerator.Instance || !LevelGenerator.Instance.Generated)
        {
            return;
        }

        if (!localPlayer || !teleportTarget)
        {
            return;
        }

        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            return;
        }

        if (GameDirector.instance.currentState != GameDirector.gameState.Main)
        {
            return;
        }

        if (localPlayer.transform.position.y < fallYThreshold)
        {
            var tumble = localPlayer.tumble;
            if (tumble != null && tumble.physGrabObject != null)
            {
                tumble.TumbleSet(true, false);
                tumble.physGrabObject.Teleport(teleportTarget.position, teleportTarget.rotation);
                tumble.physGrabObject.rb.velocity = Vector3.zero;
                tumble.physGrabObject.rb.angularVelocity = Vector3.zero;
                localPlayer.FallDamageResetSet(2f);
            }
        }
    }
}
