// Stands in for ManagedSteam's namespaces until the Steam stand-in fills them.
namespace ManagedSteam.SteamTypes { public struct SteamID { } }
namespace ManagedSteam.CallbackStructures { public struct LobbyEnter { } }
