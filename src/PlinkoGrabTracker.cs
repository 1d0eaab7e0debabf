/*
 * Records the player who last grabbed the ball and passes every trigger the ball enters to the
 * game manager. Each frame it takes the last entry in the grabber list, so lastGrabber still names
 * the previous holder after the ball is released.
 */
using UnityEngine;

public class PlinkoGrabTracker : MonoBehaviour
{
    [Header("Grab Tracking")]
    public PlayerAvatar lastGrabber;
    public PlinkoGameManager gameManager;
    private PhysGrabObject physGrab;

    void Awake()
    {
        physGrab = GetComponent<PhysGrabObject>();
        if (gameManager == null)
            gameManager = FindObjectOfType<PlinkoGameManager>();
    }

    void Update()
    {
        if (physGrab != null && physGrab.playerGrabbing != null && physGrab.playerGrabbing.Count > 0)
        {
            PhysGrabber grabber = physGrab.playerGrabbing[physGrab.playerGrabbing.Count - 1];
            if (grabber != null && grabber.playerAvatar != null)
                lastGrabber = grabber.playerAvatar;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Any trigger counts here, and the manager filters only by drop state and by zones already
        // used.
        gameManager.OnRewardZoneTrigger(other.transform);
    }
}
