// Stands in for 2D Toolkit (tk2d) sprites: tk2dBaseSprite, tk2dSprite, tk2dClippedSprite, tk2dSpriteCollectionData, tk2dSpriteDefinition, tk2dCamera. Keeps what is set; draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition {
	public string name;
}

public class tk2dSpriteCollectionData : MonoBehaviour {
	static readonly List<tk2dSpriteDefinition> _shared = new List<tk2dSpriteDefinition> { new tk2dSpriteDefinition { name = "" } };
	public List<tk2dSpriteDefinition> spriteDefinitions;
	public Material[] materials;

	void Awake() {
		if (materials == null) materials = new Material[] { new Material(Shader.Find("tk2d/BlendVertexColor")) };
	}

	public int GetSpriteIdByName(string name) {
		List<tk2dSpriteDefinition> defs = spriteDefinitions ?? _shared;
		int id = defs.FindIndex(d => d.name == name);
		if (id >= 0) return id;
		// Unknown names are added here; tk2d's lookup returns a default id instead.
		defs.Add(new tk2dSpriteDefinition { name = name });
		return defs.Count - 1;
	}

	public tk2dSpriteDefinition Definition(int id) {
		List<tk2dSpriteDefinition> defs = spriteDefinitions ?? _shared;
		return id >= 0 && id < defs.Count ? defs[id] : null;
	}

	public static int SharedId(string name) {
		int id = _shared.FindIndex(d => d.name == name);
		if (id >= 0) return id;
		_shared.Add(new tk2dSpriteDefinition { name = name });
		return _shared.Count - 1;
	}

	public static tk2dSpriteDefinition SharedDefinition(int id) {
		return id >= 0 && id < _shared.Count ? _shared[id] : null;
	}
}

[RequireComponent(typeof(Renderer))]
public class tk2dBaseSprite : MonoBehaviour {
	public tk2dSpriteCollectionData Collection;
	public int spriteId;
	public Color color = Color.white;
	public int buildCount;

	public tk2dSpriteDefinition CurrentSprite {
		get { return Collection != null ? Collection.Definition(spriteId) : tk2dSpriteCollectionData.SharedDefinition(spriteId); }
	}

	public string spriteName {
		get { tk2dSpriteDefinition d = CurrentSprite; return d != null ? d.name : null; }
	}

	public int GetSpriteIdByName(string name) {
		return Collection != null ? Collection.GetSpriteIdByName(name) : tk2dSpriteCollectionData.SharedId(name);
	}

	public void SetSprite(int newSpriteId) {
		spriteId = newSpriteId;
		ForceBuild();
	}

	public void SetSprite(string spriteName) {
		SetSprite(GetSpriteIdByName(spriteName));
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, string spriteName) {
		Collection = newCollection;
		SetSprite(spriteName);
	}

	/// <summary>
	/// Only counts calls; tk2d rebuilds the sprite mesh here.
	/// </summary>
	public void ForceBuild() {
		buildCount++;
	}
}

public class tk2dSprite : tk2dBaseSprite {
}

public class tk2dClippedSprite : tk2dBaseSprite {
	public Rect ClipRect = new Rect(0f, 0f, 1f, 1f);
}

public class tk2dCamera : MonoBehaviour {
	public float ZoomFactor = 1f;
}
