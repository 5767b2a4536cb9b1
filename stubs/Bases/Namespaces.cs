// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: namespaces the module imports
// without using a type of them; each holds one internal marker so the import resolves.
namespace TaleWorlds.DotNet { internal static class NamespaceMarker { } }
namespace TaleWorlds.CampaignSystem.Select { internal static class NamespaceMarker { } }
namespace TaleWorlds.CampaignSystem.Map { internal static class NamespaceMarker { } }
namespace TaleWorlds.CampaignSystem.Overlay { internal static class NamespaceMarker { } }
namespace TaleWorlds.CampaignSystem.ComponentInterfaces { internal static class NamespaceMarker { } }
namespace TaleWorlds.CampaignSystem.ViewModelCollection.GameMenu.Recruitment { internal static class NamespaceMarker { } }
namespace TaleWorlds.SaveSystem.Load { internal static class NamespaceMarker { } }
namespace TaleWorlds.Core.ImageIdentifiers { internal static class NamespaceMarker { } }
namespace SandBox.View.Missions { internal static class NamespaceMarker { } }
