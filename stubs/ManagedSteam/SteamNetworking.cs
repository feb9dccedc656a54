// Stands in for ManagedSteam (Steamworks wrapper): Steam.Networking, P2P packets through the in-process SteamWorld's per-user queues.
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam {
	public sealed class SteamNetworking {
		public event CallbackEvent<P2PSessionRequest> P2PSessionRequest;

		/// <summary>
		/// sendType is ignored and packets arrive at once, while Steam uses it for reliability and
		/// buffering.
		/// </summary>
		public bool SendP2PPacket(SteamID remote, byte[] data, int size, P2PSend sendType, int channel = 0) {
			if (remote == SteamID.Invalid || size < 0 || size > data.Length) return false;
			byte[] body = new byte[size];
			System.Array.Copy(data, body, size);
			SteamWorld.sessions.Add(remote);
			SteamWorld.SendP2P(SteamWorld.LocalUser, remote, body, channel);
			return true;
		}

		public NetworkingIsP2PPacketAvailableResult IsP2PPacketAvailable(int channel) {
			P2PPacket packet = SteamWorld.PeekP2P(SteamWorld.LocalUser, channel);
			return new NetworkingIsP2PPacketAvailableResult { Result = packet != null, MsgSize = packet == null ? 0u : (uint)packet.Data.Length };
		}

		public NetworkingReadP2PPacketResult ReadP2PPacket(byte[] data, int channel) {
			P2PPacket packet = SteamWorld.PeekP2P(SteamWorld.LocalUser, channel);
			if (packet == null) return new NetworkingReadP2PPacketResult();
			SteamWorld.RemoveP2P(packet);
			int n = System.Math.Min(data.Length, packet.Data.Length);
			System.Array.Copy(packet.Data, data, n);
			return new NetworkingReadP2PPacketResult { Result = true, MsgSize = (uint)n, SteamIDRemote = packet.From };
		}

		public bool CloseP2PSessionWithUser(SteamID remote) { return SteamWorld.sessions.Remove(remote); }

		internal void PostSessionRequest(P2PSessionRequest value) {
			Steam.Post(() => { if (P2PSessionRequest != null) P2PSessionRequest(value); });
		}
	}
}
