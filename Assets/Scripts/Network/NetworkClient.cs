/*
 * NetworkManager subclass that declares no members of its own.
 */
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;

public class NetworkClient : NetworkManager
{
}
