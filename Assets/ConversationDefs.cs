/*
 * Fixed positions for two dialogue box layouts, A and B. Layout B flips the sign of both x and y
 * for the box, and of x for the portrait, background sprite and name; text and ticker use their
 * own values.
 */
using UnityEngine;

public class ConversationDefs {
	
	
	public static Vector3 posA_BoxPos = new Vector3(-2.0f, 2.4f, -15f);
	public static Vector3 posA_PortraitPos = new Vector3(-5f, 0, 0);
	public static Vector3 posA_TextPos = new Vector3(-2.5f, 1f, 0);
	public static Vector3 posA_TickerPos = new Vector3(7.2f, -0.5f, 0);
	public static Vector3 posA_BGSpritePos = new Vector3(1.5f, 0, 0);
	public static Vector3 posA_NamePos = new Vector3(-5f, 0, 0);
	
	public static Vector3 posB_BoxPos = new Vector3(2.0f, -2.4f, -15f);
	public static Vector3 posB_PortraitPos = new Vector3(5, 0, 0);
	public static Vector3 posB_TextPos = new Vector3(-7.5f, 1f, 0);
	public static Vector3 posB_TickerPos = new Vector3(2.4f, -0.5f, 0);
	public static Vector3 posB_BGSpritePos = new Vector3(-1.5f, 0, 0);
	public static Vector3 posB_NamePos = new Vector3(5f, 0, 0);
}
