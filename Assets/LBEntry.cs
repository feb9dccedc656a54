/*
 * Shows one leaderboard row by writing the rank, player name and score as text into three tk2d
 * labels.
 */
using System.Collections.Generic;
using UnityEngine;

public class LBEntry : MonoBehaviour {
	public tk2dTextMesh lblRank;
	public tk2dTextMesh lblName;
	public tk2dTextMesh lblScore;

	public void SetData(int rank, string playerName, int score, List<int> details) {
		lblRank.text = rank.ToString();
		lblName.text = playerName;
		lblScore.text = score.ToString();
	}
}
