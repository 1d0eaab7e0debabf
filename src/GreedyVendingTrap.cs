/*
 * Turns an item toggle into a two-press trap. The first press plays a warning sound and animation,
 * and each later press hurts every player avatar by its current health. A coroutine holds
 * recentlyPressed for cooldown seconds so one press is not counted twice.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class GreedyVendingTrap : MonoBehaviourPun
{
    private ItemToggle itemToggle;
    private bool warned = false;
    private bool recentlyPressed = false;

    public string animationTriggerName = "Warn";
    public float cooldown = 0.5f;
    public AudioClip warningClip;
    public AudioSource audioSource;
    public Animator warningAnimator;

    void Start()
    {
        itemToggle = GetComponent<ItemToggle>();
    }

    void Update()
    {
        // warned is never reset, so every accepted press after the first one punishes all players.
        if (itemToggle.toggleImpulse && !recentlyPressed)
        {
            StartCoroutine(PressCooldown());

            if (!warned)
            {
                warned = true;

                if (warningClip != null && audioSource != null)
                    audioSource.PlayOneShot(warningClip);

                if (warningAnimator != null)
                    warningAnimator.SetTrigger(animationTriggerName);

                Debug.Log("[Trap] First press - warning issued.");
            }
            else
            {
                Debug.Log("[Trap] Second press - punishing all players.");
                KillAllPlayers();
            }
        }
    }

    private IEnumerator PressCooldown()
    {
        recentlyPressed = true;
        yield return new WaitForSeconds(cooldown);
        recentlyPressed = false;
    }

    private void KillAllPlayers()
    {
        PlayerAvatar[] players = FindObjectsOfType<PlayerAvatar>();
        foreach (PlayerAvatar player in players)
        {
            if (player != null && player.playerHealth != null)
            {
                int damageSourceId = -1;
                // The damage passed in is each player's own current health, with -1 as the damage
                // source id.
                player.playerHealth.Hurt(player.playerHealth.health, false, damageSourceId);
            }
        }
    }
}
