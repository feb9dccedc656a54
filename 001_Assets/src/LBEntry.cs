using System.Collections.Generic;
using UnityEngine;

public class LBEntry : MonoBehaviour {
	public tk2dTextMesh lblRank;
	public tk2dTextMesh lblName;
	public tk2dTextMesh lblScore;

	void Awake() {
		if (lblRank == null) lblRank = AddLabel("lblRank", -2.5f);
		if (lblName == null) lblName = AddLabel("lblName", -1.5f);
		if (lblScore == null) lblScore = AddLabel("lblScore", 2.5f);
	}

	tk2dTextMesh AddLabel(string labelName, float x) {
		GameObject go = new GameObject(labelName);
		go.transform.parent = transform;
		go.transform.localPosition = new Vector3(x, 0f, 0f);
		return go.AddComponent<tk2dTextMesh>();
	}

	public void SetData(int rank, string playerName, int score, List<int> details) {
		lblRank.text = rank.ToString();
		lblName.text = playerName;
		lblScore.text = score.ToString();
	}
}
