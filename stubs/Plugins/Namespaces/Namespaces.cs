// Stand-ins for namespaces the game imports but takes no type from (Valteren.Game, GAE, HexTiling):
// one internal placeholder each, so the `using` directives resolve.
namespace Valteren.Game { internal static class Placeholder { } }
namespace GAE { internal static class Placeholder { } }
namespace HexTiling { internal static class Placeholder { } }
