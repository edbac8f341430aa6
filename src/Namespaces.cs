// Namespaces that DecoPanel, EpisodeEndPopup and CharacterManager import and take nothing from.
namespace P2LobbyDefine { }
namespace NovelEngine { }
namespace GameDBData { }
