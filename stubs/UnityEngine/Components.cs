// Stand-in for the Unity engine's built-in components (not the engine): plain physics, an animator that
// fires the clip events the host gives it, silent audio and particles, cameras.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
    }

    /// <summary>An axis-aligned box around the object's position.</summary>
    public class Collider : Behaviour
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts;

        public Transform transform { get { return gameObject.transform; } }
    }

    public static class Physics
    {
        /// <summary>
        /// Gravity is fixed in this stub, while Unity lets Physics.gravity be set.
        /// </summary>
        public static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        internal static HashSet<KeyValuePair<Collider, Collider>> contacts = new HashSet<KeyValuePair<Collider, Collider>>();

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Enabled().Where(c =>
            {
                Vector3 center = c.transform.position + c.center, closest = position;
                for (int i = 0; i < 3; i++) closest[i] = System.Math.Max(center[i] - c.size[i] / 2f, System.Math.Min(position[i], center[i] + c.size[i] / 2f));
                return (closest - position).magnitude <= radius;
            }).ToArray();
        }

        private static List<Collider> Enabled()
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Collider>()).Where(c => c.enabled).ToList();
        }

        /// <summary>Moves every body, pushes it out of what it overlaps and sends OnCollisionEnter for new contacts.</summary>
        internal static void Step(float deltaTime)
        {
            HashSet<KeyValuePair<Collider, Collider>> current = new HashSet<KeyValuePair<Collider, Collider>>();
            List<Collider> colliders = Enabled();
            foreach (Rigidbody body in Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Rigidbody>()).ToList())
            {
                if (body.destroyed || body.isKinematic) continue;
                if (body.useGravity) body.velocity += gravity * deltaTime;
                body.transform.position += body.velocity * deltaTime;
                Collider own = body.GetComponentInChildren<Collider>();
                if (own == null || !own.enabled) continue;
                foreach (Collider other in colliders)
                {
                    if (other.destroyed || !own.enabled || other.transform == own.transform) continue;
                    Vector3 a = own.transform.position + own.center, b = other.transform.position + other.center;
                    int axis = -1;
                    float depth = float.MaxValue;
                    for (int i = 0; i < 3; i++)
                    {
                        float overlap = (own.size[i] + other.size[i]) / 2f - System.Math.Abs(a[i] - b[i]);
                        if (overlap <= 0f) { axis = -1; break; }
                        if (overlap < depth) { depth = overlap; axis = i; }
                    }
                    if (axis < 0) continue;
                    Vector3 normal = Vector3.zero;
                    normal[axis] = a[axis] >= b[axis] ? 1f : -1f;
                    body.transform.position += normal * depth;
                    // Any contact that moves the body into the other box stops it completely,
                    // unlike Unity, which resolves contacts with friction and bounciness. Only
                    // OnCollisionEnter is sent here, never OnCollisionStay or OnCollisionExit as
                    // in Unity.
                    if (Vector3.Dot(body.velocity, normal) < 0f) body.velocity = Vector3.zero;
                    KeyValuePair<Collider, Collider> pair = new KeyValuePair<Collider, Collider>(own, other);
                    current.Add(pair);
                    if (contacts.Contains(pair)) continue;
                    Vector3 point = (a + b) / 2f;
                    point[axis] = b[axis] + normal[axis] * other.size[axis] / 2f;
                    Enter(own.gameObject, other.gameObject, point, normal);
                    Enter(other.gameObject, own.gameObject, point, -normal);
                }
            }
            contacts = current;
        }

        private static void Enter(GameObject target, GameObject other, Vector3 point, Vector3 normal)
        {
            Collision collision = new Collision { gameObject = other, contacts = new[] { new ContactPoint { point = point, normal = normal } } };
            foreach (MonoBehaviour script in target.components.OfType<MonoBehaviour>().ToList())
            {
                if (!script.destroyed) Engine.Send(script, "OnCollisionEnter", collision);
            }
        }
    }

    /// <summary>Stands for a controller and its clips: each parameter set fires the clip events the host gave it.</summary>
    public class Animator : Behaviour
    {
        private List<Engine.Invocation> clipEvents = new List<Engine.Invocation>();

        /// <summary>When the parameter is set, calls the method on this object's scripts after the time, as a clip event would.</summary>
        public void AddClipEvent(string parameter, float time, string method, string argument = null)
        {
            clipEvents.Add(new Engine.Invocation { parameter = parameter, due = time, method = method, argument = argument });
        }

        public void SetTrigger(string name)
        {
            foreach (Engine.Invocation clipEvent in clipEvents.Where(e => e.parameter == name))
            {
                Engine.invokes.Add(new Engine.Invocation { owner = this, parameter = name, method = clipEvent.method, argument = clipEvent.argument, due = Time.time + clipEvent.due });
            }
        }

        public void SetBool(string name, bool value)
        {
            if (value) SetTrigger(name);
            else Engine.invokes.RemoveAll(i => i.owner == this && i.parameter == name);
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, since nothing plays, unlike Unity, where it turns false
        /// when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public class ParticleSystem : Component
    {
        private float durationValue = 1f;
        public bool isPlaying { get; private set; }

        public MainModule main { get { return new MainModule(this); } }

        /// <summary>
        /// isPlaying likewise stays true until Stop, while Unity's non-looping particle system
        /// stops by itself once it has finished.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration
            {
                get { return system.durationValue; }
                set { system.durationValue = value; }
            }
        }
    }

    public class TrailRenderer : Behaviour { }

    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1
    }

    public class Camera : Behaviour
    {
        public DepthTextureMode depthTextureMode;

        public static Camera main
        {
            get { return Engine.objects.Where(o => o.activeInHierarchy && o.CompareTag("MainCamera")).SelectMany(o => o.components.OfType<Camera>()).FirstOrDefault(c => c.enabled); }
        }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public static class Gizmos
    {
        public static Color color;

        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class Handheld
    {
        /// <summary>
        /// Only logs here, while Unity vibrates the device.
        /// </summary>
        public static void Vibrate() { Debug.Log("Vibrate"); }
    }
}
