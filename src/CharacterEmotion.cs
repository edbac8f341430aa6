/// <summary>
/// A character's face, the last digit of a packed action (CharacterAction).
/// </summary>
public enum CharacterEmotion
{
    Nor,
    Smile,
    Sad,
    Angry,
    Panic,
    Shy,
}
