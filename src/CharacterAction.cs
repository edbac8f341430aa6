/// <summary>
/// A character's pose. A script row packs it with the emotion as action * 10 + emotion, so 10 is
/// the base pose with the normal face.
/// </summary>
public enum CharacterAction
{
    None,
    Base,
    Armrest,
    Think,
    Shy,
    Motion2,
}
