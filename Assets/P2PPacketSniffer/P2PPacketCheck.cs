/*
 * Polls Steam peer-to-peer networking on channel 0 once per frame and raises an event with the
 * sender, payload and channel for each packet read. Start caches the Steam instance and starts the
 * polling coroutine, and the CheckForPackets property switches polling off or starts it again.
 */
using System.Collections;
using System.Collections.Generic;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;

namespace P2PPacketSniffer
{
	public class P2PPacketCheck : MonoBehaviour
	{
		private void Start()
		{
			steamSDK = ManagedSteam.Steam.Instance;
			bCheckingPackets = true;
			StartCoroutine(BeginCheck());
		}

		public bool CheckForPackets
		{
			get
			{
				return bCheckingPackets;
			}
			set
			{
				bCheckingPackets = value;
				if (bCheckingPackets)
				{
					StartCoroutine(BeginCheck());
				}
				else
				{
					StopCoroutine("BeginCheck");
				}
			}
		}

		public event P2PPacketReceived OnP2PPacketReceived;

		private IEnumerator BeginCheck()
		{
			while (bCheckingPackets)
			{
				// Only channel 0 is checked, and the reported MsgSize sizes the buffer for the
				// read below.
				NetworkingIsP2PPacketAvailableResult networkingIsP2PPacketAvailableResult = steamSDK.Networking.IsP2PPacketAvailable(0);
				if (networkingIsP2PPacketAvailableResult.Result)
				{
					byte[] packet = new byte[networkingIsP2PPacketAvailableResult.MsgSize];
					NetworkingReadP2PPacketResult networkingReadP2PPacketResult = steamSDK.Networking.ReadP2PPacket(packet, 0);
					P2PPacketReceived handler = OnP2PPacketReceived;
					if (handler != null)
					{
						handler(networkingReadP2PPacketResult.SteamIDRemote, packet, 0);
					}
				}
				// Yielding once per pass means at most one packet is read per frame.
				yield return 0;
			}
		}

		/// <summary>
		/// BeginCheck's loop tests this flag each frame, so clearing it ends polling.
		/// </summary>
		private bool bCheckingPackets;

		private Steam steamSDK;

		public delegate void P2PPacketReceived(SteamID sender, byte[] message, int channel);
	}
}
