/*
 * On the first frame the object is grabbed, adds a camera effect component to the "Top Camera" of
 * each player holding it. This happens once per instance.
 */
using UnityEngine;
public class VHSShaderOnItemGrab : MonoBehaviour
{
    [Header("VHS Shader")]
    public MonoBehaviour vhsShaderPrefab;

    private PhysGrabObject physGrabObject;

    private void Start()
    {
        physGrabObject = GetComponent<PhysGrabObject>();
    }

    private void Update()
    {
        // Once the effect is applied, later grabs do nothing, even by other players. A missing
        // PhysGrabObject turns the check off.
        if (effectApplied || physGrabObject == null){ return; }
        if (physGrabObject.grabbed)
        {
            // Every player holding the object in that first grabbed frame gets the effect.
            foreach (PhysGrabber grabber in physGrabObject.playerGrabbing)
            {
                if (grabber?.playerAvatar != null)
                {
                    AttachVHSShader(grabber.playerAvatar);
                }
            }
            effectApplied = true;
        }
    }

    private void AttachVHSShader(PlayerAvatar player)
    {
        // Passing true makes the search include inactive children.
        CharacterController charController = player.GetComponentInChildren<CharacterController>(true);
        if (charController == null)
        {
            Debug.LogWarning("Character Controller not found under player.");
            return;
        }

        Transform topCamera = charController.transform.Find("Top Camera");
        if (topCamera == null)
        {
            Debug.LogWarning("Top Camera not found.");
            return;
        }

        // Only the type of the assigned component is used. AddComponent creates a new instance
        // with default field values, and a camera that already has one is left as it is.
        if (topCamera.GetComponent(vhsShaderPrefab.GetType()) == null)
        {
            topCamera.gameObject.AddComponent(vhsShaderPrefab.GetType());
            Debug.Log("VHS Shader attached to Top Camera.");
        }
    }

    /// <summary>
    /// Set after the first grabbed frame and never cleared.
    /// </summary>
    private bool effectApplied = false;
}
