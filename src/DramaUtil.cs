/// <summary>
/// Script text helpers of the viewer.
/// </summary>
public static class DramaUtil
{
    /// <summary>
    /// Puts the player's names of the novel's characters into a script text: {LastName_N} and
    /// {FirstName_N} stand for character N's names as the player keeps them (chosen or the
    /// table's). Without the player's novel the text stays as written.
    /// </summary>
    public static string CharacterNameConversion(UserNovel novel, string text)
    {
        if (novel == null || string.IsNullOrEmpty(text))
            return text;

        foreach (var character in novel.Characters)
        {
            text = text.Replace("{LastName_" + character.Key + "}", character.Value.LastName);
            text = text.Replace("{FirstName_" + character.Key + "}", character.Value.FirstName);
        }
        return text;
    }
}
