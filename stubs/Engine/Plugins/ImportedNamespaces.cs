// Stand-in for namespaces the scripts only import (MasterAudio, JsonFx, Photon, Sy.Sn): nothing from them is
// used, so each holds one empty internal placeholder to make the namespace exist.
namespace DarkTonic.MasterAudio { internal static class Placeholder { } }
namespace Pathfinding.Serialization.JsonFx { internal static class Placeholder { } }
namespace ExitGames.Client.Photon { internal static class Placeholder { } }
namespace ExitGames.Client.Photon.LoadBalancing { internal static class Placeholder { } }
namespace Sy.Sn { internal static class Placeholder { } }
