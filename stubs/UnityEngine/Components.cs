// Stand-in for the Unity engine: the built-in components the scripts use. Nothing is rendered or
// simulated; animation and audio keep their play state and time with the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        static float Aspect => (float)Screen.width / Screen.height;
        float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        // Perspective projection from the camera's transform; z is the depth along its forward axis.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(0.5f + v.x / (v.z * TanHalf * Aspect) / 2, 0.5f + v.y / (v.z * TanHalf) / 2, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var v = new Vector3((position.x * 2 - 1) * position.z * TanHalf * Aspect, (position.y * 2 - 1) * position.z * TanHalf, position.z);
            return transform.position + transform.rotation * v;
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));

        // Settings, transform and layer, as Unity's CopyFrom.
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }

    public class AnimationEvent
    {
        public string functionName;
        public float time;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
    }

    public class AnimationClip : Object
    {
        // Settable here (the stand-in has no curve data), for builders.
        public float length { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
        public WrapMode wrapMode { get; set; }
        // Its curves of objects' active state: the object at the path (from the animation's object)
        // is turned on or off when the clip passes the key's time.
        public (float time, string path, bool active)[] activeKeys { get; set; } = new (float, string, bool)[0];
    }

    public class AnimationState
    {
        internal bool playing;
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float length => clip?.length ?? 0f;
        public float time { get; set; }
        public float normalizedTime { get => length > 0 ? time / length : 0f; set => time = value * length; }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
    }

    // Legacy animation: states per clip name (a blank state of length 0 for an unknown name); a
    // playing state advances with scaled time, fires its clip's events and ends after the clip's length
    // unless it loops.
    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public AnimationCullingType cullingType { get; set; }
        public WrapMode wrapMode { get; set; }

        /// <summary>
        /// Unlike Unity, where an unknown name gives null, this indexer makes and returns a new
        /// state for it: it uses the default clip if the name matches it, and otherwise a blank
        /// clip of length 0.
        /// </summary>
        public AnimationState this[string name] => State(name);
        public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();

        AnimationState State(string name)
        {
            AnimationState s = states.Find(x => x.name == name);
            if (s is null) AddClip(clip is not null && clip.name == name ? clip : new AnimationClip { name = name }, name);
            return s ?? states[states.Count - 1];
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(x => x.name == newName);
            states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : wrapMode });
        }

        public AnimationClip GetClip(string name) => states.Find(x => x.name == name)?.clip;

        public bool Play() => clip is not null && Play(clip.name);
        /// <summary>
        /// Unity's Play returns false when it has no clip of that name. This one always returns
        /// true. An unknown name gets a blank state of length 0, which stops on the next Tick
        /// unless it loops.
        /// </summary>
        public bool Play(string animation)
        {
            AnimationState s = State(animation);
            foreach (AnimationState other in states) if (other != s) { other.playing = false; other.time = 0; }
            s.playing = true;
            return true;
        }

        public void Stop() { foreach (AnimationState s in states) { s.playing = false; s.time = 0; } }
        public void Rewind() { foreach (AnimationState s in states) s.time = 0; }
        public void Rewind(string name) => State(name).time = 0;
        /// <summary>
        /// In Unity, Sample applies the states at their current times to the object. Here the body
        /// is empty, so no keyed active states or events are applied by it.
        /// </summary>
        public void Sample() { }
        public bool isPlaying => states.Any(s => s.playing);
        public bool IsPlaying(string name) => states.Any(s => s.playing && s.name == name);

        internal override void OnEngineEnable() { if (playAutomatically && clip is not null) Play(); }

        internal override void AfterClone() =>
            states = states.Select(s => new AnimationState { name = s.name, clip = s.clip, wrapMode = s.wrapMode, speed = s.speed }).ToList();

        internal override void Tick()
        {
            foreach (AnimationState s in states.Where(x => x.playing).ToArray())
            {
                float from = s.time, to = s.time + Time.deltaTime * s.speed, length = s.length;
                if (to < length) { Fire(s, from, to); s.time = to; continue; }
                Fire(s, from, float.MaxValue);
                switch (s.wrapMode)
                {
                    case WrapMode.Loop:
                    // Unity plays PingPong backwards and forwards. Here it wraps to the start
                    // exactly like Loop.
                    case WrapMode.PingPong:
                        s.time = length > 0 ? to % length : 0;
                        Fire(s, 0, s.time);
                        break;
                    case WrapMode.ClampForever: s.time = length; break;
                    default: s.playing = false; s.time = 0; break;
                }
            }
        }

        // Sets the keyed objects' active state, and calls the event's method on this object's scripts,
        // with its parameter if the method takes one.
        void Fire(AnimationState s, float from, float to)
        {
            foreach (var (time, path, active) in s.clip.activeKeys)
                if (time >= from && time < to) transform.Find(path)?.gameObject.SetActive(active);
            foreach (AnimationEvent e in s.clip.events)
            {
                if (e.time < from || e.time >= to) continue;
                foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
                {
                    var m = Magic.Find(mb.GetType(), e.functionName, 1) ?? Magic.Find(mb.GetType(), e.functionName, 0);
                    if (m is null) continue;
                    Type p = m.GetParameters().FirstOrDefault()?.ParameterType;
                    object arg = p == typeof(AnimationEvent) ? e : p == typeof(string) ? e.stringParameter : p == typeof(float) ? e.floatParameter : p == typeof(int) ? e.intParameter : null;
                    Magic.Invoke(mb, m, arg);
                }
            }
        }
    }

    // Plays for its clip's length (in real time) unless looping; there is no sound output.
    public class AudioSource : Behaviour
    {
        float left, oneShotLeft;   // seconds left of the clip played and of one-shots
        bool playing, paused;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool isPlaying => !paused && (playing || oneShotLeft > 0);

        public void Play() { playing = true; paused = false; left = clip?.length ?? 0f; }
        public void PlayOneShot(AudioClip clip) => oneShotLeft = Math.Max(oneShotLeft, clip?.length ?? 0f);
        public void PlayOneShot(AudioClip clip, float volumeScale) => PlayOneShot(clip);
        public void Stop() { playing = paused = false; oneShotLeft = 0; }
        public void Pause() => paused = true;

        internal override void AfterClone() => Stop();
        internal override void Tick()
        {
            if (paused) return;
            oneShotLeft -= Time.unscaledDeltaTime;
            if (playing && !loop && (left -= Time.unscaledDeltaTime) <= 0) playing = false;
        }
    }

    public class ParticleSystem : Component
    {
        public struct Particle { public Vector3 velocity { get; set; } }
        Particle[] particles = new Particle[0];
        public float startLifetime { get; set; } = 5f;
        /// <summary>
        /// This time is only stored and never moves. In Unity it is the playback position and
        /// advances while the system plays.
        /// </summary>
        public float time { get; set; }
        public int particleCount => particles.Length;
        /// <summary>
        /// In Unity, Play starts emission. Here nothing is emitted, so only SetParticles and Clear
        /// change the particles.
        /// </summary>
        public void Play() { }
        public void Clear() => particles = new Particle[0];
        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Length);
            Array.Copy(particles, buffer, n);
            return n;
        }
        public void SetParticles(Particle[] buffer, int size) => particles = buffer.Take(size).ToArray();
        internal override void AfterClone() => particles = new Particle[0];
    }

    public class Renderer : Component
    {
        Material mat;
        // Each renderer's own material instance, made on first use as in Unity.
        public Material material { get => mat ??= new Material(); set => mat = value; }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class Collider : Component { }
    public class MeshCollider : Collider { }
    public class Rigidbody : Component { }

    public class Cloth : Component
    {
        public Vector3 externalAcceleration { get; set; }
        public Vector3 randomAcceleration { get; set; }
    }
}
