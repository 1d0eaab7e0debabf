/*
 * Runs a ten-frame bowling game over Photon. Only the master client or an offline session watches
 * the ball's X position, the pin tilts and a throw timer; results go to every client through
 * buffered RPCs. A throw starts when the ball passes throwStart and counts tilted pins after
 * pinZoneStart. It ends at stopPoint, after two seconds at rest, or after maxThrowTime. A delayed
 * reset then recounts the pins and sends ResetBallRPC, which records the throw, writes frame
 * labels, hides or restores pins, and after frame ten hurts every player or enables a reward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using TMPro;

public class BelririxBowlingGameManager : MonoBehaviourPun
{
    [Header("Belririx Pins")]
    public GameObject[] pins;

    [Header("Belririx Score Display")]
    public TextMeshProUGUI scoreText;
    /// <summary>
    /// One label per frame, indexed by currentFrame from 0 to 9. Null slots are skipped wherever
    /// labels are written.
    /// </summary>
    public TextMeshProUGUI[] frameScoreTexts = new TextMeshProUGUI[10];

    [Header("Ball Reset Settings")]
    public Rigidbody ballRb;
    public Transform resetPosition;
    public Transform stopPoint;
    public Transform pinZoneStart;
    public Transform throwStart;
    public HurtCollider playerKillCollider;

    [Header("Reward")]
    public GameObject rewardPrefab;
    public Transform rewardSpawnPoint;

    [Header("Pin Detection Settings")]
    public float tippedAngleThreshold = 30f;
    public float resetDelay = 3f;
    public float maxThrowTime = 10f; // Maximum time a throw can take
    public float ballStoppedThreshold = 0.05f; // Velocity threshold to consider ball stopped

    [Header("Death Mechanic")]
    public int deathScoreThreshold = 50;

    /// <summary>
    /// True for the whole post-throw delay. It pauses Update's detection and makes FinishThrow
    /// return early.
    /// </summary>
    private bool isResetting = false;
    private bool ballInPinZone = false;
    private bool throwActive = false;
    /// <summary>
    /// Seconds in a row that the ball has stayed below ballStoppedThreshold.
    /// </summary>
    private float ballStoppedTime = 0f;
    private int pinsKnockedOver = 0;
    private Coroutine throwTimeoutCoroutine;

    /// <summary>
    /// Throws so far in the game, incremented before use. An odd value marks a frame's first throw.
    /// A strike adds one extra count so the next throw is odd again.
    /// </summary>
    private int throwCount = 0;
    /// <summary>
    /// Pins scored by each throw in order, strikes included; cleared when the game ends.
    /// </summary>
    private List<int> throws = new List<int>();
    private int currentFrame = 0;

    private Dictionary<GameObject, Vector3> originalUpDirections = new Dictionary<GameObject, Vector3>();
    private Dictionary<GameObject, Vector3> originalPositions = new Dictionary<GameObject, Vector3>();
    private Dictionary<GameObject, Quaternion> originalRotations = new Dictionary<GameObject, Quaternion>();

    private void Start()
    {
        // Offline mode makes the RPC branches call their handlers locally and lets this client
        // pass the master check in Update.
        if (!PhotonNetwork.IsConnected)
        {
            PhotonNetwork.OfflineMode = true;
            Debug.Log("[Belririx Bowling] OfflineMode enabled.");
        }

        foreach (GameObject pin in pins)
        {
            originalUpDirections[pin] = pin.transform.up;
            originalPositions[pin] = pin.transform.position;
            originalRotations[pin] = pin.transform.rotation;
        }

        scoreText.text = "Pins Knocked Over: 0";

        for (int i = 0; i < frameScoreTexts.Length; i++)
            if (frameScoreTexts[i] != null)
                frameScoreTexts[i].text = $"Frame {i + 1}: ";
    }

    private void Update()
    {
        // Detection runs on the master or offline only; other clients change state only through
        // the RPC handlers.
        if ((PhotonNetwork.IsMasterClient || PhotonNetwork.OfflineMode) && !isResetting)
        {
            CheckBallPosition();

            if (throwActive && ballInPinZone)
            {
                TrackPins();
            }

            // Check if ball has stopped moving
            if (throwActive)
            {
                CheckIfBallStopped();
            }
        }
    }

    /// <summary>
    /// Check if the ball has stopped moving
    /// </summary>
    private void CheckIfBallStopped()
    {
        float ballVelocity = ballRb.velocity.magnitude;

        if (ballVelocity < ballStoppedThreshold)
        {
            // Accumulates real frame time, so at 60 fps about 120 consecutive slow frames reach
            // the 2-second mark.
            ballStoppedTime += Time.deltaTime;

            // If ball has been stopped for 2 seconds, finish the throw
            if (ballStoppedTime >= 2f)
            {
                Debug.Log("[Belririx Bowling] Ball stopped moving - finishing throw");
                FinishThrow();
            }
        }
        else
        {
            ballStoppedTime = 0f; // Reset timer if ball is moving
        }
    }

    private void CheckBallPosition()
    {
        // Lane progress is measured along world X; throwStart, pinZoneStart and stopPoint must
        // increase along X in that order.
        float ballX = ballRb.transform.position.x;
        float throwX = throwStart.position.x;
        float pinX = pinZoneStart.position.x;
        float stopX = stopPoint.position.x;

        // Check if throw is starting
        if (!throwActive && ballX >= throwX)
        {
            throwActive = true;
            ballStoppedTime = 0f;
            Debug.Log("[Belririx Bowling] Ball passed throw start - throw started");

            // Start timeout coroutine
            if (throwTimeoutCoroutine != null)
                StopCoroutine(throwTimeoutCoroutine);
            // Any earlier timer is stopped first so only one timeout can finish this throw.
            throwTimeoutCoroutine = StartCoroutine(ThrowTimeoutCheck());
        }

        // Check if ball is in pin zone
        if (throwActive && !ballInPinZone && ballX >= pinX)
        {
            ballInPinZone = true;
            Debug.Log("[Belririx Bowling] Ball entered pin zone");
        }

        // Check if ball reached stop point
        if (throwActive && ballX >= stopX)
        {
            Debug.Log("[Belririx Bowling] Ball reached stop point - finishing throw");
            // The three checks run in the same frame, so reaching the stop point ends a throw
            // whether or not it entered the pin zone.
            FinishThrow();
        }
    }

    /// <summary>
    /// Timeout coroutine to ensure throws don't hang forever
    /// </summary>
    private IEnumerator ThrowTimeoutCheck()
    {
        yield return new WaitForSeconds(maxThrowTime);

        // throwActive is checked again because the throw may have ended during the wait.
        if (throwActive)
        {
            Debug.Log("[Belririx Bowling] Throw timed out - auto finishing");
            FinishThrow();
        }
    }

    /// <summary>
    /// Centralized throw finishing logic
    /// </summary>
    private void FinishThrow()
    {
        if (isResetting) return; // Prevent multiple calls

        throwActive = false;
        ballInPinZone = false;

        // Stop timeout coroutine
        if (throwTimeoutCoroutine != null)
        {
            StopCoroutine(throwTimeoutCoroutine);
            throwTimeoutCoroutine = null;
        }

        Debug.Log($"[Belririx Bowling] Throw finished with final score: {pinsKnockedOver}");
        // ResetBallAfterDelay sets isResetting before its first yield, so the flag is already true
        // when StartCoroutine returns.
        StartCoroutine(ResetBallAfterDelay());
    }

    private void TrackPins()
    {
        int knocked = 0;

        foreach (GameObject pin in pins)
        {
            Renderer r = pin.GetComponent<Renderer>();
            // Pins with a disabled renderer were hidden after the frame's first throw and are not
            // counted again. The second throw scores only newly tipped pins: if 7 fall first and 2
            // more fall next, the second throw records 2.
            if (r != null && r.enabled && IsPinKnockedOver(pin))
                knocked++;
        }

        // Only a change in the count is sent, not one message per frame.
        if (knocked != pinsKnockedOver)
        {
            pinsKnockedOver = knocked;

            // AllBuffered keeps the call in the room so players who join later replay it.
            if (PhotonNetwork.OfflineMode) UpdateScoreRPC(pinsKnockedOver);
            else photonView.RPC(nameof(UpdateScoreRPC), RpcTarget.AllBuffered, pinsKnockedOver);
        }
    }

    private bool IsPinKnockedOver(GameObject pin)
    {
        // A pin missing from the start-up snapshot never counts as knocked.
        if (!originalUpDirections.ContainsKey(pin)) return false;

        Vector3 originalUp = originalUpDirections[pin];
        // Vector3.Angle returns 0 to 180 degrees, so with threshold 30 a pin leaning 31 degrees
        // counts even if it is not lying flat.
        float tiltAngle = Vector3.Angle(originalUp, pin.transform.up);

        return tiltAngle > tippedAngleThreshold;
    }

    private IEnumerator ResetBallAfterDelay()
    {
        isResetting = true;

        // Update pauses tracking during this wait, so pins still falling are counted after it.
        yield return new WaitForSeconds(resetDelay);
        // throwActive is already false here, so UpdateScoreRPC leaves the label alone, but
        // pinsKnockedOver still gets the settled count.
        TrackPins();

        // Capture the pin count BEFORE any other logic
        int finalScore = pinsKnockedOver;
        Debug.Log($"[Belririx Bowling] Captured final score: {finalScore}");

        if (PhotonNetwork.OfflineMode)
            ResetBallRPC(finalScore);
        else
            photonView.RPC(nameof(ResetBallRPC), RpcTarget.AllBuffered, finalScore);
        // A finished game's resets leave the room's buffer, so a player who joins later does not
        // replay its end.
        if (throwCount == 0 && !PhotonNetwork.OfflineMode)
            PhotonNetwork.RemoveBufferedRPCs(photonView.ViewID, nameof(ResetBallRPC));

        isResetting = false;
    }

    [PunRPC]
    private void UpdateScoreRPC(int score)
    {
        // Only update live score display while the ball is in the pin zone
        if (throwActive && ballInPinZone)
        {
            scoreText.text = "Pins Knocked Over: " + score;
        }
    }

    [PunRPC]
    private void ResetBallRPC(int finalThrowScore)
    {
        // Every client runs this, so each one advances the throw list, counters, labels and pins
        // from the same sequence of scores.
        throws.Add(finalThrowScore);
        throwCount++;

        if (currentFrame < 10 && frameScoreTexts[currentFrame] != null)
        {
            // throwCount was just incremented, so odd means a first throw; after a frame of two
            // throws, throwCount 3 is the first throw of frame 2.
            if (throwCount % 2 == 1)
            {
                // First throw of frame
                if (finalThrowScore == 10)
                {
                    frameScoreTexts[currentFrame].text = $"Frame {currentFrame + 1}: STRIKE (10)";
                    // The extra count stands in for the skipped second throw: after a strike in
                    // frame 1 the count goes from 1 to 2, and the next throw makes it 3, a first
                    // throw.
                    throwCount++;
                    currentFrame++;
                    ResetPins();
                    Debug.Log("[Belririx Bowling] Strike! Moving to next frame.");
                }
                else
                {
                    // Display only single throw score
                    frameScoreTexts[currentFrame].text = $"Frame {currentFrame + 1}: {finalThrowScore}";

                    // Hide knocked pins for second throw
                    HideKnockedPins();
                    Debug.Log($"[Belririx Bowling] First throw: {finalThrowScore} pins. Hiding knocked pins for second throw.");
                }
            }
            else
            {
                // Second throw of frame — show combo here
                int firstThrow = throws[throws.Count - 2];
                int secondThrow = finalThrowScore;
                int total = firstThrow + secondThrow;

                // total is the pins knocked over across both throws, since hidden pins are not
                // counted on the second; 6 then 4 shows "6 / SPARE".
                if (total == 10)
                {
                    frameScoreTexts[currentFrame].text = $"Frame {currentFrame + 1}: {firstThrow} / SPARE";
                    Debug.Log($"[Belririx Bowling] Spare achieved!");
                }
                else
                {
                    frameScoreTexts[currentFrame].text = $"Frame {currentFrame + 1}: {firstThrow} / {secondThrow}";
                    Debug.Log($"[Belririx Bowling] Frame complete: {firstThrow} + {secondThrow} = {total}");
                }

                ResetPins();
                currentFrame++;
            }
        }

        // Reached right after the tenth frame's strike or second throw; the game state is then
        // cleared for a new game.
        if (currentFrame >= 10)
        {
            // A plain sum of pins per throw with no strike or spare bonus, so 5 pins in every
            // frame totals 50 and meets the default threshold.
            int totalScore = CalculateTotalScore();
            Debug.Log($"[Belririx Bowling] Game complete! Total score: {totalScore}");

            if (totalScore < deathScoreThreshold)
            {
                Debug.Log($"[Belririx Bowling] Score {totalScore} below threshold {deathScoreThreshold} - triggering player death!");
                TriggerPlayerDeath();
            }
            else
            {
                Debug.Log($"[Belririx Bowling] Score {totalScore} meets threshold - rewarding players!");
                SpawnRewardPrefab();
            }

            currentFrame = 0;
            throwCount = 0;
            throws.Clear();

            for (int i = 0; i < frameScoreTexts.Length; i++)
                if (frameScoreTexts[i] != null)
                    frameScoreTexts[i].text = $"Frame {i + 1}: ";

            ResetPins();
        }

        // Reset ball
        ballRb.velocity = Vector3.zero;
        ballRb.angularVelocity = Vector3.zero;
        // The ball is kinematic only around the teleport and dynamic again afterwards, so it can
        // be thrown again.
        ballRb.isKinematic = true;
        ballRb.transform.position = resetPosition.position;
        ballRb.transform.rotation = resetPosition.rotation;
        ballRb.isKinematic = false;

        pinsKnockedOver = 0;
        scoreText.text = "Pins Knocked Over: 0";

        Debug.Log($"[Belririx Bowling] Ball reset complete. Frame: {currentFrame + 1}, Throw: {(throwCount % 2) + 1}");
    }

    private void SpawnRewardPrefab()
    {
        if (rewardPrefab != null)
        {
            // The reward is an existing networked object that is found by its PhotonView ID and
            // activated, not instantiated.
            PhotonView rewardPV = rewardPrefab.GetComponent<PhotonView>();
            if (rewardPV != null)
            {
                // Wake the prefab on all clients
                photonView.RPC(nameof(EnableRewardRPC), RpcTarget.AllBuffered, rewardPV.ViewID);
                Debug.Log("[Belririx Bowling] Sent RPC to enable reward object.");
            }
            else
            {
                Debug.LogWarning("[Belririx Bowling] Reward prefab is missing PhotonView.");
            }
        }
        else
        {
            Debug.LogWarning("[Belririx Bowling] Reward prefab not assigned.");
        }
    }

    [PunRPC]
    private void EnableRewardRPC(int viewID)
    {
        PhotonView rewardPV = PhotonView.Find(viewID);
        if (rewardPV != null && rewardPV.gameObject != null)
        {
            rewardPV.gameObject.SetActive(true);
            Debug.Log("[Belririx Bowling] Reward activated across all clients.");
        }
        else
        {
            Debug.LogWarning("[Belririx Bowling] Could not find reward PhotonView by ViewID.");
        }
    }

    /// <summary>
    /// Restores every pin to its Start snapshot, clears its motion and shows again any pin hidden
    /// after a first throw.
    /// </summary>
    private void ResetPins()
    {
        foreach (GameObject pin in pins)
        {
            pin.transform.position = originalPositions[pin];
            pin.transform.rotation = originalRotations[pin];

            var rb = pin.GetComponent<Rigidbody>();
            if (rb)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            // Re-enable visibility and collision
            Renderer rend = pin.GetComponent<Renderer>();
            Collider col = pin.GetComponent<Collider>();
            if (rend) rend.enabled = true;
            if (col) col.enabled = true;
        }

        pinsKnockedOver = 0;
        Debug.Log("[Belririx Bowling] All pins reset and re-enabled");
    }

    /// <summary>
    /// Hides pins that have already been knocked over for the second throw
    /// </summary>
    private void HideKnockedPins()
    {
        int hiddenCount = 0;

        foreach (GameObject pin in pins)
        {
            // Uses the same tilt test as scoring, without the renderer check, so pins that are
            // already hidden stay hidden.
            if (IsPinKnockedOver(pin))
            {
                Renderer r = pin.GetComponent<Renderer>();
                Collider c = pin.GetComponent<Collider>();

                // Hide the pin by disabling renderer and collider
                if (r) r.enabled = false;
                if (c) c.enabled = false;

                hiddenCount++;
            }
        }

        Debug.Log($"[Belririx Bowling] Hidden {hiddenCount} knocked pins for second throw");
    }

    private int CalculateTotalScore()
    {
        int total = 0;
        foreach (int t in throws)
        {
            total += t;
        }
        return total;
    }

    private void TriggerPlayerDeath()
    {
        // The HurtCollider is used only for the enemyHost check below; without it, no player is
        // hurt.
        if (playerKillCollider == null)
        {
            Debug.LogError("[Belririx Bowling] No HurtCollider assigned for player death!");
            return;
        }

        // Get all players in the scene
        PlayerAvatar[] players = FindObjectsOfType<PlayerAvatar>();

        foreach (PlayerAvatar player in players)
        {
            if (player != null)
            {
                // Kill the player using their health component
                if (player.playerHealth != null)
                {
                    Debug.Log($"[Belririx Bowling] Killing player: {player.name}");

                    // Enemy ID 0 if the HurtCollider has an enemy host, otherwise -1
                    int enemyID = playerKillCollider.enemyHost != null ? 0 : -1;
                    // Passes the player's current health as the amount of damage.
                    player.playerHealth.Hurt(player.playerHealth.health, false, enemyID);
                }
            }
        }
    }
}
