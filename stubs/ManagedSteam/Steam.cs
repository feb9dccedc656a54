// Stands in for ManagedSteam (Steamworks wrapper): Steam, the in-process client; Update() delivers queued callbacks like Steam's run loop.
using System;
using System.Collections.Generic;

namespace ManagedSteam {
	public sealed class Steam {
		static Steam instance;
		readonly Queue<Action> callbacks = new Queue<Action>();

		public SteamApps Apps { get; private set; }
		public SteamCloud Cloud { get; private set; }
		public SteamFriends Friends { get; private set; }
		public SteamMatchmaking Matchmaking { get; private set; }
		public SteamNetworking Networking { get; private set; }
		public SteamStats Stats { get; private set; }
		public SteamUser User { get; private set; }

		Steam() {
			Apps = new SteamApps();
			Cloud = new SteamCloud();
			Friends = new SteamFriends();
			Matchmaking = new SteamMatchmaking();
			Networking = new SteamNetworking();
			Stats = new SteamStats();
			User = new SteamUser();
		}

		/// <summary>
		/// Unlike the real wrapper, which needs the Steam client running to start, this always
		/// succeeds and reaches no Steam at all.
		/// </summary>
		public static Steam Initialize() {
			if (instance == null) instance = new Steam();
			return instance;
		}

		public static Steam Instance { get { return Initialize(); } }
		public static bool IsInitialized { get { return instance != null; } }
		internal static Steam Current { get { return instance; } }

		public uint AppID { get { return SteamWorld.AppID; } }

		public void Update() {
			for (int n = callbacks.Count; n > 0 && callbacks.Count > 0; n--) callbacks.Dequeue()();
		}

		public void Shutdown() {
			callbacks.Clear();
			if (instance == this) instance = null;
		}

		public void ReleaseManagedResources() { Shutdown(); }

		internal static void Post(Action callback) {
			if (instance != null) instance.callbacks.Enqueue(callback);
		}

		internal static void Drop() {
			if (instance != null) instance.Shutdown();
		}
	}
}
