using UnityEngine;
using Photon.Pun;

public class LowGravityValuable : MonoBehaviour
{
    private bool gravitySet = false;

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

        // Physics.gravity is global for the scene, so this affects every rigidbody and stays in
        // effect after this object is gone.
        Physics.gravity = new Vector3(0f, -1.2f, 0f);
        gravitySet = true;

        Debug.Log("[LowGravityValuable] Gravity set to low space mode.");
    }
}
