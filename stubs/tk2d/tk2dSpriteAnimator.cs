// Stands in for 2D Toolkit (tk2d) sprite animation: tk2dSpriteAnimator, tk2dSpriteAnimation, tk2dSpriteAnimationClip. Keeps the clip played and its play state (frames are not stepped); draws nothing.
using System;
using UnityEngine;

public class tk2dSpriteAnimationClip {
	public string name;
}

public class tk2dSpriteAnimation : MonoBehaviour {
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public int GetClipIdByName(string name) {
		return Array.FindIndex(clips, c => c.name == name);
	}
}

public class tk2dSpriteAnimator : MonoBehaviour {
	public tk2dSpriteAnimation Library;
	public tk2dSpriteAnimationClip DefaultClip;
	public tk2dSpriteAnimationClip CurrentClip;
	public bool Playing;
	public bool Paused;

	public int GetClipIdByName(string name) {
		return Library != null ? Library.GetClipIdByName(name) : -1;
	}

	public void Play() {
		Play(CurrentClip ?? DefaultClip ?? (Library != null && Library.clips.Length > 0 ? Library.clips[0] : null));
	}

	public void Play(string name) {
		int id = GetClipIdByName(name);
		Play(id >= 0 ? Library.clips[id] : new tk2dSpriteAnimationClip { name = name });
	}

	public void Play(tk2dSpriteAnimationClip clip) {
		if (clip == null) return;
		CurrentClip = clip;
		Playing = true;
		Paused = false;
	}

	public void Stop() {
		Playing = false;
		Paused = false;
	}

	public void Pause() {
		Paused = true;
	}

	public void Resume() {
		Paused = false;
	}
}
