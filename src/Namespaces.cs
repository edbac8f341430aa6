// The game's namespaces that SceneChanger imports; nothing of them is left in the scripts.
namespace Phoenix.Tranmission { }
namespace Common { }
