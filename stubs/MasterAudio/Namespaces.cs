// Stands in for MasterAudio's namespace until the MasterAudio stand-in fills it.
namespace DarkTonic.MasterAudio { public class MasterAudio { } }
