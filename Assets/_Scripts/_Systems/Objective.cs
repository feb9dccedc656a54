/*
 * Tracks numeric progress toward a target; Increment clamps progress at the target, and
 * ObjectiveComplete reports true once progress reaches it.
 */
using UnityEngine;

public class Objective {
	public EObjectiveType ObjectiveType;
	public float Target;
	public float Progress;

	public bool ObjectiveComplete {
		get { return Progress >= Target; }
	}

	public Objective( EObjectiveType type, float target ) {
		ObjectiveType = type;
		Target = target;
	}

	public void Increment( int delta ) {
		// Clamping keeps Progress from passing Target. With Target 5, Progress 4 and delta 3,
		// Progress becomes 5, not 7.
		Progress = Mathf.Min( Progress + delta, Target );
	}
}
