/*
 * Generic MonoBehaviour base; its Start, Awake and Update do nothing.
 */
using UnityEngine;

public abstract class NetworkBehaviour<T> : MonoBehaviour
{
	protected NetworkBehaviour()
	{
	}

	private void Start()
	{
	}

	private void Awake()
	{
	}

	private void Update()
	{
	}
}
