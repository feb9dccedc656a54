// Stands in for Spine runtime (spine-csharp, spine-unity, spine-tk2d): Skeleton, Bone, AnimationState, TrackEntry, SkeletonJson, SkeletonRenderer, SkeletonAnimation, SkeletonDataAsset, SpriteCollectionAttachmentLoader. Records skins and animations set; bones have positions; draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Spine {
	public class Animation {
		public string name;
		public float duration = 1f;
	}

	public class SkeletonData {
		public string name;
		public readonly List<Animation> animations = new List<Animation>();

		/// <summary>
		/// Adds and returns a new one-second animation for an unknown name, where spine-csharp
		/// returns null.
		/// </summary>
		public Animation FindAnimation(string animationName) {
			Animation a = animations.Find(x => x.name == animationName);
			if (a == null) animations.Add(a = new Animation { name = animationName });
			return a;
		}
	}

	public class AnimationStateData {
		public SkeletonData SkeletonData;
		public AnimationStateData(SkeletonData skeletonData) { SkeletonData = skeletonData; }
	}

	public class Bone {
		public string name;
		public float x, y;
		public float worldX { get { return x; } }
		public float worldY { get { return y; } }
	}

	public class Skin {
		public string name;
		public Skin(string name) { this.name = name; }
	}

	public class Skeleton {
		public readonly SkeletonData Data;
		public Skin Skin;
		public readonly List<Bone> bones = new List<Bone>();
		public readonly List<string> skinsSet = new List<string>();
		public int setupPoseCount;

		public Skeleton(SkeletonData data) { Data = data; }

		public void SetSkin(string skinName) {
			Skin = skinName == null ? null : new Skin(skinName);
			skinsSet.Add(skinName);
		}

		/// <summary>
		/// Only counts calls here and resets nothing, unlike Spine, which restores bones and slots
		/// to the setup pose.
		/// </summary>
		public void SetToSetupPose() {
			setupPoseCount++;
		}

		/// <summary>
		/// Creates a bone at the origin for an unknown name, where spine-csharp returns null.
		/// </summary>
		public Bone FindBone(string boneName) {
			Bone b = bones.Find(x => x.name == boneName);
			if (b == null) bones.Add(b = new Bone { name = boneName });
			return b;
		}
	}

	public class TrackEntry {
		public int TrackIndex;
		public Animation Animation;
		public bool Loop;
		public float Time;
		public int loopCount;
	}

	public class AnimationState {
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		public readonly AnimationStateData Data;
		public event CompleteDelegate Complete;
		readonly List<TrackEntry> _tracks = new List<TrackEntry>();
		public readonly List<string> history = new List<string>();

		public AnimationState(AnimationStateData data) { Data = data; }

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
			while (_tracks.Count <= trackIndex) _tracks.Add(null);
			TrackEntry e = new TrackEntry { TrackIndex = trackIndex, Animation = Data.SkeletonData.FindAnimation(animationName), Loop = loop };
			_tracks[trackIndex] = e;
			history.Add(animationName);
			return e;
		}

		public void Update(float delta) {
			if (delta <= 0f) return;
			for (int i = 0; i < _tracks.Count; i++) {
				TrackEntry e = _tracks[i];
				if (e == null) continue;
				e.Time += delta;
				// A non-looping entry completes on the first Update with a positive delta,
				// whatever its duration, whereas Spine fires Complete when the animation reaches
				// its end.
				if (e.Loop ? e.Time < e.Animation.duration * (e.loopCount + 1) : e.loopCount > 0) continue;
				e.loopCount++;
				if (Complete != null) Complete(this, i, e.loopCount);
			}
		}
	}

	public class SkeletonJson {
		public readonly object attachmentLoader;
		public SkeletonJson(object attachmentLoader) { this.attachmentLoader = attachmentLoader; }
	}
}

namespace Spine.Unity {
	public class SkeletonRenderer : MonoBehaviour {
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName;
		[System.NonSerialized] public Spine.Skeleton skeleton;
		[System.NonSerialized] public bool valid;

		public bool Initialized { get { return valid; } }

		public virtual void Awake() {
			Initialize();
		}

		public virtual void Initialize() {
			Spine.SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData() : new Spine.SkeletonData();
			skeleton = new Spine.Skeleton(data);
			if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
			valid = true;
		}
	}
}

public class SkeletonAnimation : Spine.Unity.SkeletonRenderer {
	public float timeScale = 1f;
	[System.NonSerialized] public Spine.AnimationState state;

	public override void Initialize() {
		base.Initialize();
		state = new Spine.AnimationState(new Spine.AnimationStateData(skeleton.Data));
	}

	public virtual void Update() {
		if (valid) state.Update(Time.deltaTime * timeScale);
	}
}

public class SkeletonDataAsset : ScriptableObject {
	private tk2dSpriteCollectionData _spriteCollection;
	private Spine.SkeletonData _data;

	public tk2dSpriteCollectionData spriteCollection {
		get {
			if (!_spriteCollection) {
				GameObject go = new GameObject(name);
				DontDestroyOnLoad(go);
				_spriteCollection = go.AddComponent<tk2dSpriteCollectionData>();
			}
			return _spriteCollection;
		}
		set { _spriteCollection = value; }
	}

	public Spine.SkeletonData GetSkeletonData() {
		if (_data == null) _data = new Spine.SkeletonData { name = name };
		return _data;
	}
}

public class SpriteCollectionAttachmentLoader {
	public readonly tk2dSpriteCollectionData spriteCollection;
	public SpriteCollectionAttachmentLoader(tk2dSpriteCollectionData collection) { spriteCollection = collection; }
}
