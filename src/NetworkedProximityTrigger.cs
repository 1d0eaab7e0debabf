/*
 * Each physics step, the first enabled player found within triggerDistance becomes the target and
 * sets off an activation that plays the video, optionally starts audio, enables objects and fires
 * an animator trigger. After deactivateAfterSeconds the activation ends and that playback and
 * those objects are turned off. Both changes go out as buffered RPCs to every client when
 * connected or offline, otherwise they run locally. The isActive, hasTriggered, timer and
 * playerTarget fields carry the state between steps and RPCs.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.Video;

public class NetworkedProximityTrigger : MonoBehaviourPun
{
    [Header("Trigger Settings")]
    public float triggerDistance = 2f;
    public float deactivateAfterSeconds = 49f;
    public bool retriggerable = false;

    [Header("Actions")]
    public VideoPlayer videoPlayer;
    public AudioSource externalAudioSource; // Optional: assign the game's audio here
    public GameObject[] objectsToToggle;    // Optional: toggle other GameObjects

    [Header("Audio Control")]
    public bool startAudioOnActivate = false;
    public bool stopAudioOnDeactivate = false;

    [Header("Animator Settings")]
    public Animator targetAnimator;
    public string triggerParameterName = "Activate";

    private bool isActive = false;
    private bool hasTriggered = false;

    private float timer = 0f;
    private PlayerAvatar playerTarget;

    void FixedUpdate()
    {
        // After one full activate and deactivate cycle, the piece stays idle for good unless it
        // is retriggerable.
        if (hasTriggered) return;

        // Find nearby player
        if (playerTarget == null)
        {
            foreach (var p in SemiFunc.PlayerGetList())
            {
                if (p.isDisabled) continue;

                // Distance is measured in 3D, and the first player in list order that is in range
                // wins.
                if (Vector3.Distance(transform.position, p.transform.position) <= triggerDistance)
                {
                    playerTarget = p;
                    break;
                }
            }
        }

        // Once chosen, the target is not checked for distance again, so walking away does not end
        // the activation early.
        if (playerTarget != null && !playerTarget.isDisabled)
        {
            if (!isActive)
            {
                TriggerActivate();
            }
            else
            {
                // The timer only advances while the target stays enabled. At a 0.02 s fixed step,
                // 49 seconds takes about 2450 steps.
                timer += Time.fixedDeltaTime;
                if (timer >= deactivateAfterSeconds)
                {
                    TriggerDeactivate();
                }
            }
        }
    }

    void TriggerActivate()
    {
        // Offline mode still goes through the RPC path. The direct local call only happens when
        // neither condition holds.
        if (PhotonNetwork.IsConnectedAndReady || PhotonNetwork.OfflineMode)
            photonView.RPC("ActivateTrigger", RpcTarget.AllBuffered);
        else
            ActivateTrigger();
    }

    void TriggerDeactivate()
    {
        if (PhotonNetwork.IsConnectedAndReady || PhotonNetwork.OfflineMode)
            photonView.RPC("DeactivateTrigger", RpcTarget.AllBuffered);
        else
            DeactivateTrigger();
    }

    [PunRPC]
    void ActivateTrigger()
    {
        // Every client runs FixedUpdate, so several may send this activation. This guard turns
        // repeats and buffered replays into no-ops.
        if (isActive) return;

        isActive = true;
        timer = 0f;

        // Video
        if (videoPlayer != null)
            videoPlayer.Play();

        // Audio
        if (startAudioOnActivate && externalAudioSource != null && !externalAudioSource.isPlaying)
            externalAudioSource.Play();

        // Objects
        foreach (var obj in objectsToToggle)
            if (obj != null) obj.SetActive(true);

        // Animator
        if (targetAnimator != null && !string.IsNullOrEmpty(triggerParameterName))
        {
            targetAnimator.SetTrigger(triggerParameterName);
        }
    }

    [PunRPC]
    void DeactivateTrigger()
    {
        if (!isActive) return;

        isActive = false;
        // Set on every client that receives the deactivation, not only on the one that sent it.
        hasTriggered = !retriggerable;
        // Clearing the target makes a retriggerable piece search for a player again.
        playerTarget = null;

        // Video
        if (videoPlayer != null)
            videoPlayer.Stop();

        // Audio
        if (stopAudioOnDeactivate && externalAudioSource != null)
            externalAudioSource.Stop();

        // Objects
        foreach (var obj in objectsToToggle)
            if (obj != null) obj.SetActive(false);
    }
}
