// Stands in for Steamworks.NET (namespace Steamworks): only its namespace; two legacy scripts import it and use no type from it.
namespace Steamworks {
	public static class SteamAPI { }
}
