// Stands in for ManagedSteam's namespaces until the Steam stand-in fills them.
namespace ManagedSteam.SteamTypes { }
namespace ManagedSteam.CallbackStructures { }
