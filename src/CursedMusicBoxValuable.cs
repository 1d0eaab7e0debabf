/*
 * Makes a grabbable trap spin and knock over whoever holds it. On the master client or in single
 * player, Update checks the grab state each frame. While the box is held, it starts the music,
 * light and sparks and tumbles each grabbing player on a shared timer. On release, it stops those
 * effects. The animator's hold flag follows the same grab state on every client, and soundPlaying
 * keeps Play from being called again each frame.
 */
using UnityEngine;

public class CursedMusicBoxValuable : Trap
{
    [Header("Spin Settings")]
    public float spinForce = 50f;
    public float tumbleForce = 15f;
    public float spinInterval = 0.2f;

    [Header("Audio")]
    public Sound cursedMusicSound;

    [Header("Visual Effects")]
    public ParticleSystem curseSparks;
    public Light curseLight;

    [Header("Animator")]
    public Animator cursedAnimator;
    public string holdBoolParameter = "IsHeld";

    [Header("Camera Shake")]
    public float cameraShakeTime = 0.2f;
    public float cameraShakeStrength = 3f;
    public Vector2 cameraShakeBounds = new Vector2(1.5f, 5f);

    private float spinTimer = 0f;
    private bool soundPlaying = false;
    private Rigidbody rb;

    public override void Start()
    {
        base.Start();
        rb = GetComponent<Rigidbody>();

        // The light is switched on only by ActivateCurseEffects and switched off again by
        // StopCurseEffects.
        if (curseLight != null)
            curseLight.enabled = false; // Hide light initially
    }

    public override void Update()
    {
        base.Update();

        // Only the master client or single player runs the curse, while HandleGrabAnimation below
        // runs on every client.
        if (SemiFunc.IsMasterClientOrSingleplayer())
        {
            CheckForGrabTumble();
        }

        HandleGrabAnimation();
    }

    private void CheckForGrabTumble()
    {
        // The curse is skipped on frames where FPSImpulse15 is true; the effects stop only once the
        // box is let go.
        if (!SemiFunc.FPSImpulse15() && physGrabObject.grabbed)
        {
            ActivateCurseEffects();

            foreach (var grabber in physGrabObject.playerGrabbing)
            {
               SpinAndTumblePlayer(grabber.playerAvatar);
            }
        }
        else if (!physGrabObject.grabbed)
        {
            StopCurseEffects();
        }
    }

    private void ActivateCurseEffects()
    {
        if (!soundPlaying)
        {
            cursedMusicSound.Play(physGrabObject.centerPoint, 1f, 1f, 1f, 1f);
            soundPlaying = true;
        }

        if (curseLight != null)
            curseLight.enabled = true; // Show light

        if (curseSparks != null && !curseSparks.isPlaying)
            curseSparks.Play();
    }

    private void StopCurseEffects()
    {
        if (soundPlaying)
        {
            cursedMusicSound.Stop();
            soundPlaying = false;
        }

        if (curseLight != null)
            curseLight.enabled = false; // Hide light

        if (curseSparks != null && curseSparks.isPlaying)
            curseSparks.Stop();
    }

    private void SpinAndTumblePlayer(PlayerAvatar player)
{
	// spinTimer is one field shared by all grabbers, so with two grabbers it grows twice per
	// frame, and only the player whose call crosses spinInterval is tumbled before the reset. For
	// example, a spinInterval of 0.2 at 60 fps fires about every 12 frames for a single grabber.
	spinTimer += Time.deltaTime;
	
	if (spinTimer >= spinInterval)
	{
		spinTimer = 0f;
		player.tumble.TumbleRequest(true, false);
		player.tumble.TumbleForce(player.transform.forward * tumbleForce);
		player.tumble.TumbleTorque(Vector3.up * spinForce);
		player.tumble.TumbleOverrideTime(2f);
		player.tumble.ImpactHurtSet(1f, 5);
		GameDirector.instance.CameraShake.ShakeDistance(cameraShakeStrength, 3f, 8f, transform.position, cameraShakeTime);
		// The second shake takes its two range values from cameraShakeBounds, where the first uses
		// a fixed 3 and 8, and both are centred on the box.
		GameDirector.instance.CameraImpact.ShakeDistance(cameraShakeStrength, cameraShakeBounds.x, cameraShakeBounds.y, transform.position, cameraShakeTime);
	}
}

    private void HandleGrabAnimation()
    {
        // With no animator assigned, the hold flag is skipped.
        if (cursedAnimator == null) return;

        cursedAnimator.SetBool(holdBoolParameter, physGrabObject.grabbed);
    }
}
