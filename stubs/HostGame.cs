// Stand-in for the host game's classes that src/ uses (global namespace): not the game, only the
// called members, written from src/'s calls, so the props run. Players, grabs and presses are
// played by the example, which takes the host's part.
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(PlayerTumble))]
[RequireComponent(typeof(PlayerHealth))]
[RequireComponent(typeof(PhotonView))]
public class PlayerAvatar : MonoBehaviour
{
    public bool isDisabled;
    public PlayerTumble tumble;
    public PlayerHealth playerHealth;
    public PhotonView photonView;
    public float fallDamageResetTime;

    void Awake()
    {
        tumble = GetComponent<PlayerTumble>();
        playerHealth = GetComponent<PlayerHealth>();
        photonView = GetComponent<PhotonView>();
        GameDirector.instance.PlayerList.Add(this);
    }

    public void FallDamageResetSet(float time) => fallDamageResetTime = time;
}

/// <summary>Sits on the avatar's own object, so its forces move the player.</summary>
[RequireComponent(typeof(PhysGrabObject))]
public class PlayerTumble : MonoBehaviour
{
    public bool isTumbling;
    public Rigidbody rb;
    public PhysGrabObject physGrabObject;
    public float overrideTime, impactHurtTime;
    public int impactHurtDamage;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        physGrabObject = GetComponent<PhysGrabObject>();
    }

    public void TumbleRequest(bool isTumbling, bool playerInput) => this.isTumbling = isTumbling;
    public void TumbleSet(bool isTumbling, bool playerInput) => this.isTumbling = isTumbling;
    public void TumbleForce(Vector3 force) => rb.AddForce(force, ForceMode.Impulse);
    public void TumbleTorque(Vector3 torque) => rb.AddTorque(torque, ForceMode.Impulse);
    public void TumbleOverrideTime(float time) => overrideTime = time;

    public void ImpactHurtSet(float time, int damage)
    {
        impactHurtTime = time;
        impactHurtDamage = damage;
    }
}

public class PlayerHealth : MonoBehaviour
{
    public int health = 100;

    public void Hurt(int damage, bool savingGrace, int enemyIndex = -1) => health = Math.Max(0, health - damage);
}

[RequireComponent(typeof(Rigidbody))]
public class PhysGrabObject : MonoBehaviour
{
    public bool grabbed;
    public List<PhysGrabber> playerGrabbing = new List<PhysGrabber>();
    public Rigidbody rb;

    public Vector3 centerPoint => transform.position;

    void Awake() => rb = GetComponent<Rigidbody>();

    public void Teleport(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }
}

public class PhysGrabber : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
}

public class Trap : MonoBehaviour
{
    public PhysGrabObject physGrabObject;

    public virtual void Start() => physGrabObject = GetComponent<PhysGrabObject>();

    public virtual void Update()
    {
    }
}

public static class SemiFunc
{
    public static List<PlayerAvatar> PlayerGetList() => GameDirector.instance.PlayerList;

    public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

    /// <summary>A force toward the target, less the current velocity, scaled by speed.</summary>
    public static Vector3 PhysFollowPosition(Vector3 current, Vector3 target, Vector3 velocity, float speed) =>
        (target - current) * speed - velocity;

    /// <summary>A torque (radians) toward the target rotation, less the angular velocity.</summary>
    public static Vector3 PhysFollowRotation(Transform transform, Quaternion target, Rigidbody rb, float speed)
    {
        (target * Quaternion.Inverse(transform.rotation)).ToAngleAxis(out float angle, out Vector3 axis);
        if (angle > 180f) angle -= 360f;
        return axis * (angle * Mathf.Deg2Rad * speed) - rb.angularVelocity;
    }

    /// <summary>True on the frame in which each 1/15 s of game time begins.</summary>
    public static bool FPSImpulse15() => (int)(Time.time * 15f) != (int)((Time.time - Time.deltaTime) * 15f);
}

public class GameDirector : MonoBehaviour
{
    public enum gameState { Load, Main, Outro }

    public static GameDirector instance;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();
    public gameState currentState;
    public CameraShake CameraShake = new CameraShake();
    public CameraShake CameraImpact = new CameraShake();

    void Awake() => instance = this;
}

/// <summary>Keeps the last shake; there is no camera to move.</summary>
public class CameraShake
{
    public float strength;

    public void ShakeDistance(float strength, float distanceMin, float distanceMax, Vector3 position, float time) =>
        this.strength = strength;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;

    void Awake() => Instance = this;
}

/// <summary>The host sets toggleImpulse for the frame of a press.</summary>
public class ItemToggle : MonoBehaviour
{
    public bool toggleImpulse;
}

public class HurtCollider : MonoBehaviour
{
    public Enemy enemyHost;
}

public class Enemy : MonoBehaviour
{
}

/// <summary>Whether it plays is kept; nothing is heard.</summary>
[Serializable]
public class Sound
{
    public bool isPlaying;

    public void Play(Vector3 position, float volumeMultiplier = 1f, float falloffMultiplier = 1f,
        float offscreenVolumeMultiplier = 1f, float offscreenFalloffMultiplier = 1f) => isPlaying = true;

    public void Stop() => isPlaying = false;
}

/// <summary>Blank placeholder for the VHS camera effect that VHSShaderOnItemGrab's prefab references.</summary>
public class VHSEffect : MonoBehaviour
{
}
