// Namespaces that DecoPanel, EpisodeEndPopup, CharacterManager and SceneChanger import and take nothing from.
namespace P2LobbyDefine { }
namespace NovelEngine { }
namespace GameDBData { }
namespace Phoenix.Tranmission { }
namespace Common { }
