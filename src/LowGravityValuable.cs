using UnityEngine;
using Photon.Pun;

public class LowGravityValuable : MonoBehaviour
{
    private bool gravitySet = false;
    private static int lowGravityCount = 0;
    private static Vector3 normalGravity;

    private PhotonView photonView;

    void Start()
    {
        photonView = GetComponent<PhotonView>();

        if (SemiFunc.IsMasterClientOrSingleplayer())
        {
            ApplyLowGravity();
        }
    }

    private void ApplyLowGravity()
    {
        if (gravitySet) return;

        // Physics.gravity is global for the scene, so this affects every rigidbody until the last
        // such valuable is gone.
        if (lowGravityCount++ == 0) normalGravity = Physics.gravity;
        Physics.gravity = new Vector3(0f, -1.2f, 0f);
        gravitySet = true;

        Debug.Log("[LowGravityValuable] Gravity set to low space mode.");
    }

    void OnDestroy()
    {
        // Destroyed, or unloaded with its level: the last one puts back the gravity found before.
        if (gravitySet && --lowGravityCount == 0) Physics.gravity = normalGravity;
    }
}
