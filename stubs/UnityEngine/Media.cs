// Stand-in for the Unity engine: animation and audio as plain state (which clip, playing or not, time, volume)
// and particle emitters that keep what they emitted. No sound card, no skinning.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AnimationClip : Object
	{
		public float length = 1;
		public float frameRate = 30;
		public WrapMode wrapMode;
	}

	public class AnimationState
	{
		public AnimationClip clip;
		public string name;
		public float time, speed = 1, weight;
		public bool enabled;
		public WrapMode wrapMode;
		public float length { get { return clip != null ? clip.length : 0; } }
		public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
	}

	/// <summary>Clips by name; the playing ones advance their time each frame and stop at the end unless they loop.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		public AnimationClip[] clips = new AnimationClip[0];
		[NonSerialized] List<AnimationState> _states;
		List<AnimationState> States
		{
			get
			{
				if (_states != null) return _states;
				_states = new List<AnimationState>();
				if (clip != null) AddClip(clip, clip.name);
				foreach (AnimationClip c in clips) if (c != null && this[c.name] == null) AddClip(c, c.name);
				return _states;
			}
		}
		public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }
		public void AddClip(AnimationClip c, string name)
		{
			AnimationState s = States.Find(x => x.name == name);
			if (s == null) States.Add(s = new AnimationState { name = name });
			s.clip = c; s.wrapMode = c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode;
		}
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }
		public int GetClipCount() { return States.Count; }
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(PlayMode m) { return Play(); }
		public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
		/// <summary>
		/// The play mode is ignored and every other state is disabled, whereas in Unity
		/// StopSameLayer stops only the states on the same layer.
		/// </summary>
		public bool Play(string name, PlayMode m)
		{
			AnimationState s = this[name];
			if (s == null) return false;
			foreach (AnimationState o in States) if (o != s) o.enabled = false;
			if (!s.enabled) s.time = s.speed < 0 ? s.length : 0;
			s.enabled = true; s.weight = 1;
			return true;
		}
		/// <summary>
		/// Both CrossFade overloads switch to the clip at once with no blend, unlike Unity, where
		/// CrossFade fades the new clip in over the given time.
		/// </summary>
		public void CrossFade(string name) { Play(name); }
		public void CrossFade(string name, float t) { Play(name); }
		public void Stop() { foreach (AnimationState s in States) { s.enabled = false; s.time = 0; } }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
		public void Rewind() { foreach (AnimationState s in States) s.time = 0; }
		/// <summary>
		/// Does nothing in this stub, whereas Unity applies the current animation state to the
		/// object's transforms.
		/// </summary>
		public void Sample() { }
		public bool isPlaying { get { return States.Exists(s => s.enabled); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }
		public IEnumerator GetEnumerator() { return States.GetEnumerator(); }
		internal void Step(float dt)
		{
			foreach (AnimationState s in States)
			{
				if (!s.enabled) continue;
				s.time += dt * s.speed;
				WrapMode w = s.wrapMode;
				if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) continue;
				if (s.length > 0 && (s.time >= s.length || s.time < 0 && s.speed < 0)) { s.enabled = false; s.time = Mathf.Clamp(s.time, 0, s.length); }
			}
		}
	}

	public class AudioClip : Object
	{
		public float length;
		public int frequency = 44100, channels = 1;
		/// <summary>A clip of a length in seconds (no samples: there is no sound card).</summary>
		public static AudioClip Create(string name, float length) { AudioClip c = new AudioClip(); c.name = name; c.length = length; return c; }
		public int samples { get { return (int)(length * frequency); } }
	}

	public static class AudioListener
	{
		public static float volume = 1;
		public static bool pause;
	}

	/// <summary>What plays: the clip, its time and volume; one-shots are kept in a list.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, pitch = 1;
		public bool loop, mute, playOnAwake = true;
		[NonSerialized] bool _playing;
		[NonSerialized] float _time;
		[NonSerialized] public List<KeyValuePair<AudioClip, float>> oneShots = new List<KeyValuePair<AudioClip, float>>();
		public bool isPlaying { get { return _playing; } }
		public float time { get { return _time; } set { _time = value; } }
		public void Play() { if (clip == null) return; _playing = true; _time = 0; }
		/// <summary>
		/// The delay is ignored and play starts at once, unlike Unity, which holds the start back
		/// by that delay.
		/// </summary>
		public void Play(ulong delay) { Play(); }
		public void Stop() { _playing = false; _time = 0; }
		public void Pause() { _playing = false; }
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1); }
		public void PlayOneShot(AudioClip c, float volumeScale) { if (c != null) { oneShots.Add(new KeyValuePair<AudioClip, float>(c, volumeScale)); _shotEnds.Add(Time.time + c.length); } }
		[NonSerialized] List<float> _shotEnds = new List<float>();
		/// <summary>The one-shots still sounding.</summary>
		public List<AudioClip> playingOneShots
		{
			get { List<AudioClip> l = new List<AudioClip>(); for (int i = 0; i < _shotEnds.Count; i++) if (_shotEnds[i] > Time.time) l.Add(oneShots[i].Key); return l; }
		}
		internal void Step(float dt)
		{
			if (!_playing || clip == null) return;
			_time += dt * pitch;
			if (_time >= clip.length) { if (loop && clip.length > 0) _time %= clip.length; else { _playing = false; _time = 0; } }
		}
	}

	public struct Particle { public Vector3 position, velocity; public float size, energy; public Color color; }

	/// <summary>Keeps the particles it was asked to emit.</summary>
	public class ParticleEmitter : Component
	{
		public bool emit = true, enabled = true;
		public float minSize, maxSize, minEnergy, maxEnergy;
		[NonSerialized] public List<Particle> particles = new List<Particle>();
		public int particleCount { get { return particles.Count; } }
		public void Emit() { Emit(1); }
		public void Emit(int n) { for (int i = 0; i < n; i++) Emit(transform.position, Vector3.zero, maxSize, maxEnergy, Color.white); }
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color)
		{
			particles.Add(new Particle { position = pos, velocity = velocity, size = size, energy = energy, color = color });
		}
		public void ClearParticles() { particles.Clear(); }
	}
}
