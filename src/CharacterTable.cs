/*
 * Declares the character table over CharacterData rows keyed by int, naming getCharacterList as
 * its fetch API.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CharacterTable : Table<CharacterTable, CharacterData, int>
{
    protected override string GetFetchApi()
    {
        return "getCharacterList";
    }
}
