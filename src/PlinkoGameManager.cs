/*
 * Runs a plinko round for a physics ball. A drop starts when the ball falls to or below dropStart,
 * and a timeout begins with it. The drop ends when the ball comes within detectionRadius of a
 * death zone, when PlinkoGrabTracker reports a trigger, or when maxDropTime runs out. A death zone
 * hit kills the player who last grabbed the ball, and online every client runs that kill through
 * an RPC. Detection runs only on the master client or offline, and pauses for resetDelay seconds
 * after each drop ends.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlinkoGameManager : MonoBehaviourPun
{
    [Header("Ball")]
    public Rigidbody ballRb;
    public Transform dropStart;
    public float maxDropTime = 10f;
    [Header("Detection")]
    public float detectionRadius = 0.5f;
    public float resetDelay = 3f;

    [Header("Reward System")]
    public GameObject rewardPrefab;
    public Transform rewardSpawnPoint;
    public AudioSource rewardAudioSource;
    public AudioClip rewardClip;

    [Header("Zones")]
    public List<Transform> rewardZones = new List<Transform>();
    public List<Transform> deathZones = new List<Transform>();
    [Header("Death")]
    public HurtCollider playerKillCollider;
    private PlinkoGrabTracker grabTracker;
    private Coroutine dropTimeoutRoutine;

    private bool dropActive = false;
    private bool isResetting = false;

    private List<Transform> usedDeathZones = new List<Transform>();
    private List<Transform> usedRewardZones = new List<Transform>();

    void Start()
    {
        // With offline mode on, the master-client test in Update does not return early, so
        // detection still runs without a connection.
        if (!PhotonNetwork.IsConnected) PhotonNetwork.OfflineMode = true;

        if (ballRb == null)
            Debug.LogError("❌ Ball Rigidbody not assigned!");
        else
            Debug.Log("✅ Ball Rigidbody assigned: " + ballRb.name);
        // The tracker is looked up once, here, and RemoteKillRPC reads its lastGrabber.
        if (ballRb != null)
            grabTracker = ballRb.GetComponent<PlinkoGrabTracker>();
        Debug.Log($"🎯 Reward zones: {rewardZones.Count}");
        Debug.Log($"☠️ Death zones: {deathZones.Count}");
        Debug.Log("✅ Plinko setup complete.");
    }

    void Update()
    {
        if (ballRb == null)
        {
            // Turning the component off stops Update for good when no ball is assigned.
            enabled = false;
            return;
        }

        // Only one client decides hits, so a death or reward is not counted once per player.
        if (!PhotonNetwork.IsMasterClient && !PhotonNetwork.OfflineMode) return;
        if (isResetting) return;

        CheckBallDropStartY();
        if (dropActive) CheckDeathZones();
    }

    void CheckBallDropStartY()
    {
        // The !dropActive test starts the drop and its timeout only once. For example, with
        // dropStart at y 5, a ball at y 4.9 starts it.
        if (!dropActive && dropStart != null && ballRb.position.y <= dropStart.position.y)
        {
            dropActive = true;
            dropTimeoutRoutine = StartCoroutine(DropTimeoutCheck());
        }
        // Carried back above dropStart, the ball starts a new round in which every zone counts
        // again.
        else if (dropStart != null && ballRb.position.y > dropStart.position.y)
        {
            usedDeathZones.Clear();
            usedRewardZones.Clear();
        }
    }

    /// <summary>
    /// If no zone ends the drop within maxDropTime (10 s by default), it is finished anyway.
    /// </summary>
    IEnumerator DropTimeoutCheck()
    {
        yield return new WaitForSeconds(maxDropTime);
        if (dropActive) FinishDrop();
    }

    void CheckDeathZones()
    {
        for (int i = 0; i < deathZones.Count; i++)
        {
            Transform zone = deathZones[i];
            // Each death zone fires at most once a round, because zones in usedDeathZones are
            // skipped.
            if (zone == null || usedDeathZones.Contains(zone)) continue;

            // This is the straight-line distance between centres, so with a radius of 0.5 a ball
            // 0.4 from the zone's position counts as a hit.
            float distance = Vector3.Distance(ballRb.position, zone.position);
            if (distance <= detectionRadius)
            {
                usedDeathZones.Add(zone);
                Debug.Log("☠️ Death zone hit: " + zone.name);
                FinishDrop();
                // Offline the kill runs only on this machine, and online every client runs it.
                if (PhotonNetwork.OfflineMode)
                    RemoteKillRPC();
                else
                    photonView.RPC("RemoteKillRPC", RpcTarget.All);
                // Returning here lets at most one death zone act per frame.
                return;
            }
        }
    }

    public void OnRewardZoneTrigger(Transform zone)
    {
        // Reward zones also fire at most once each a round, and only while a drop is active and not
        // resetting.
        if (!dropActive || isResetting || usedRewardZones.Contains(zone)) return;

        usedRewardZones.Add(zone);
        Debug.Log("🎁 Reward zone triggered: " + zone.name);

        if (rewardAudioSource && rewardClip)
            rewardAudioSource.PlayOneShot(rewardClip);


        FinishDrop();
    }

    /// <summary>
    /// Stopping the timeout keeps a leftover coroutine from ending the next drop early.
    /// </summary>
    void FinishDrop()
    {
        dropActive = false;

        if (dropTimeoutRoutine != null)
        {
            StopCoroutine(dropTimeoutRoutine);
            dropTimeoutRoutine = null;
        }

        StartCoroutine(ResetDropAfterDelay());
    }

    /// <summary>
    /// While isResetting is true, Update skips all checks and reward triggers are ignored.
    /// </summary>
    IEnumerator ResetDropAfterDelay()
    {
        isResetting = true;
        yield return new WaitForSeconds(resetDelay);
        isResetting = false;
    }

    [PunRPC]
    private void RemoteKillRPC()
    {
        if (grabTracker?.lastGrabber?.playerHealth != null)
        {
            Debug.Log("☠️ Killing player: " + grabTracker.lastGrabber.name);
            // The damage passed equals the player's current health.
            grabTracker.lastGrabber.playerHealth.Hurt(grabTracker.lastGrabber.playerHealth.health, false, -1);
        }
    }
}
