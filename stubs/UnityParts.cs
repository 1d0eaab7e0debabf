// Stand-in for the Unity engine's components and attributes (UnityEngine, UnityEngine.UI,
// UnityEngine.Events, UnityEngine.Video) and for TextMeshPro (TMPro): only the members that src/
// calls, plus the few with which the example plays the host. Nothing is rendered or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity components in memory: only Rigidbody moves anything, stepped by FrameLoop,
    /// and the rest only record the values and calls made to them.
    /// </summary>
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    /// <summary>Mass and inertia 1; no collisions and no gravity.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocity += Change(force, mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += Change(torque, mode);

        static Vector3 Change(Vector3 f, ForceMode mode) =>
            mode == ForceMode.Force || mode == ForceMode.Acceleration ? f * Time.fixedDeltaTime : f;

        internal void Move(float dt)
        {
            position += velocity * dt;
            float turn = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            // No damping: velocity and spin persist, with none of Unity's default angular drag.
            if (turn > 0f) transform.rotation = Quaternion.AngleAxis(turn, angularVelocity) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class CharacterController : Collider
    {
    }

    public class Collision
    {
        public Collision(Collider collider) { this.collider = collider; }

        public Collider collider { get; }
    }

    public class Renderer : Component
    {
        public Material material;
        public bool enabled = true;
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class AudioClip : Object
    {
        internal readonly float[] data;

        public AudioClip(string name, float[] data, int frequency)
        {
            this.name = name;
            this.data = data;
            this.frequency = frequency;
        }

        public int samples => data.Length;
        public int frequency { get; }
    }

    /// <summary>A clip plays from Play until its end or Stop; the output is the clip's samples.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioClip lastOneShot;
        float startTime = -1f;

        public bool isPlaying => startTime >= 0f && clip != null && Position < clip.samples;
        int Position => (int)((Time.time - startTime) * clip.frequency);

        public void Play() => startTime = Time.time;
        public void Stop() => startTime = -1f;
        /// <summary>
        /// Only records the clip; it is not heard in GetOutputData or isPlaying.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) => lastOneShot = oneShot;

        /// <summary>
        /// The channel is ignored, and the samples are the clip's raw data up to the play position,
        /// with no volume or mixing.
        /// </summary>
        public void GetOutputData(float[] samples, int channel)
        {
            for (int i = 0; i < samples.Length; i++)
            {
                int at = isPlaying ? Position - samples.Length + i : -1;
                samples[i] = at >= 0 ? clip.data[at] : 0f;
            }
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> values = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => values[name] = value;
        /// <summary>
        /// Stays true until SetBool clears it; in Unity a trigger resets once a transition consumes
        /// it.
        /// </summary>
        public void SetTrigger(string name) => values[name] = true;
        public bool GetBool(string name) => values.TryGetValue(name, out bool v) && v;
    }

    public class Light : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>The lines are kept, for there is no editor view to draw them in.</summary>
    public static class Gizmos
    {
        public static readonly List<(Vector3 from, Vector3 to)> lines = new List<(Vector3, Vector3)>();
        public static Color color;

        public static void DrawLine(Vector3 from, Vector3 to) => lines.Add((from, to));
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type m_Type0;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class ExecuteInEditMode : Attribute
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    using System;

    public class Slider : Behaviour
    {
        float current;

        /// <summary>Kept within the bar's range, 0 to 1.</summary>
        public float value { get => current; set => current = Math.Clamp(value, 0f, 1f); }
    }

    public class Button : Behaviour
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }
}
