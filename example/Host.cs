using System.Linq;
using UnityEngine;

/// <summary>
/// The host game's part: the level, the players, and what players do to props (grabs, presses).
/// Prop behaviour is never written here.
/// </summary>
public static class Host
{
    /// <summary>An empty scene with a GameDirector in Main, a generated level and these players.</summary>
    public static PlayerAvatar[] Level(params Vector3[] players)
    {
        FrameLoop.Reset();
        new GameObject("Game Director").AddComponent<GameDirector>().currentState = GameDirector.gameState.Main;
        new GameObject("Level Generator").AddComponent<LevelGenerator>().Generated = true;
        return players.Select((at, i) => Player("Player " + (i + 1), at)).ToArray();
    }

    public static PlayerAvatar Player(string name, Vector3 at)
    {
        GameObject player = Spawn(name, at);
        player.AddComponent<Collider>();
        return player.AddComponent<PlayerAvatar>();
    }

    public static GameObject Spawn(string name, Vector3 at = default, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.transform.parent = parent;
        return go;
    }

    public static T Add<T>(string name, Vector3 at = default, Transform parent = null) where T : Component =>
        Spawn(name, at, parent).AddComponent<T>();

    public static void Grab(PhysGrabObject item, PlayerAvatar player)
    {
        PhysGrabber grabber = player.GetComponent<PhysGrabber>() ?? player.gameObject.AddComponent<PhysGrabber>();
        grabber.playerAvatar = player;
        item.playerGrabbing.Add(grabber);
        item.grabbed = true;
    }

    public static void Release(PhysGrabObject item)
    {
        item.playerGrabbing.Clear();
        item.grabbed = false;
    }

    /// <summary>A press of the item's button, held for the given frames.</summary>
    public static void Press(ItemToggle toggle, int frames = 1)
    {
        toggle.toggleImpulse = true;
        FrameLoop.Run(frames);
        toggle.toggleImpulse = false;
    }

    public static AudioClip Clip(string name, float seconds, float level = 0.5f) =>
        new AudioClip(name, Enumerable.Repeat(level, (int)(seconds * 8000)).ToArray(), 8000);

    /// <summary>A loud clip of the given length, playing from an AudioSource on the object.</summary>
    public static AudioSource PlayLoud(GameObject go, float seconds)
    {
        var source = go.AddComponent<AudioSource>();
        source.clip = Clip("Loud", seconds);
        source.Play();
        return source;
    }
}
