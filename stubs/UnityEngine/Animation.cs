// Stand-in for Unity's animation and audio assets (Animator, AnimatorOverrideController, AnimationClip, Avatar, AudioClip): plain data, nothing plays.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1;

		/// <summary>
		/// Play and Update do nothing here, while in Unity they switch the state and advance the
		/// animation.
		/// </summary>
		public void Play(string stateName, int layer, float normalizedTime) { }
		public void Update(float deltaTime) { }
	}

	public class RuntimeAnimatorController : Object
	{
	}

	public sealed class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> _clips = new Dictionary<string, AnimationClip>();
		public RuntimeAnimatorController runtimeAnimatorController;

		public AnimationClip this[string name]
		{
			get { AnimationClip c; return _clips.TryGetValue(name, out c) ? c : null; }
			set { _clips[name] = value; }
		}
	}

	public sealed class AnimationClip : Object
	{
	}

	public class Avatar : Object
	{
	}

	public sealed class AudioClip : Object
	{
	}
}
