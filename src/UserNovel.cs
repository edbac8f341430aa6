/*
 * Keeps one player's progress in a single novel: reading position, episode open and finish states,
 * owned items, gallery unlocks, branch choices, and each character's affection, names and equipped
 * items. A UserNovel is built with its index, seeded from character table rows by InitByTable, and
 * later refreshed from a server JSON payload by SyncWithJson. Calls that change items, equipment,
 * affection or gallery entries fire NovelEvent so that listeners can refresh, and SyncWithJson
 * fires it once after loading. UserCharacter holds one character's state, with equipped items
 * keyed by slot number.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

#region User Data Class
[Serializable]
public class UserNovel
{
    /// <summary>
    /// Not serialized and created lazily by NovelEvent. Internal callers use novelEvent?.Invoke(),
    /// so nothing is raised until some code has read NovelEvent, which creates the event.
    /// </summary>
    [NonSerialized]
    private UnityEvent novelEvent;
    public UnityEvent NovelEvent
    {
        get
        {
            if (novelEvent == null)
            {
                novelEvent = new UnityEvent();
            }
            return novelEvent;
        }
    }

    /// <summary>
    /// Set only by the constructor, and there is no setter, so the novel index stays fixed for the
    /// life of the object.
    /// </summary>
    [SerializeField]
    private int index;
    public int Index
    {
        get
        {
            return index;
        }
    }

    /// <summary>
    /// Written only by SyncWithJson, and Reset leaves it unchanged.
    /// </summary>
    [SerializeField]
    private int state;
    public int State
    {
        get
        {
            return state;
        }
        private set
        {
            state = value;
        }
    }
    /// <summary>
    /// Written by Read and SyncWithJson, and cleared to 0 by Reset.
    /// </summary>
    [SerializeField]
    private int readLine;
    public int ReadLine
    {
        get
        {
            return readLine;
        }
        private set
        {
            readLine = value;
        }
    }
    [SerializeField]
    private int readEpisode; // 읽은 에피소드
    public int ReadEpisode
    {
        get
        {
            return readEpisode;
        }
        private set
        {
            readEpisode = value;
        }
    }

    /// <summary>
    /// Only SyncWithJson writes a real value here, and Reset clears it to 0.
    /// </summary>
    [SerializeField]
    private int nextEpisode;
    public int NextEpisode
    {
        get
        {
            return nextEpisode;
        }
        private set
        {
            nextEpisode = value;
        }
    }
    [SerializeField]
    private int readEpisodeStartLine; // 읽은 에피소드 시작라인
    public int ReadEpisodeStartLine
    {
        get
        {
            return readEpisodeStartLine;
        }
        private set
        {
            readEpisodeStartLine = value;
        }
    }
    /// <summary>
    /// SetReadEpisode clears this to 0 each time a regular episode is recorded. SyncWithJson and
    /// Reset never touch it.
    /// </summary>
    [SerializeField]
    private int lastReadSecretEpisode; // 시크릿 에피소드
    public int LastReadSecretEpisode
    {
        get
        {
            return lastReadSecretEpisode;
        }
        private set
        {
            lastReadSecretEpisode = value;
        }
    }
    /// <summary>
    /// Keyed by episode index. A state of 1 means open and 2 means finished, as IsEpisodeOpen and
    /// IsEpisodeFinish test.
    /// </summary>
    [SerializeField]
    private Dictionary<int, UserEpisode> episodes;
    public Dictionary<int, UserEpisode> Episodes
    {
        get
        {
            if (episodes == null)
            {
                episodes = new Dictionary<int, UserEpisode>();
            }
            return episodes;
        }
    }
    /// <summary>
    /// Changes only when SyncWithJson parses a date, so it keeps DateTime's default value until the
    /// first successful parse.
    /// </summary>
    [SerializeField]
    private DateTime lastOpenDate;
    public DateTime LastOpenDate
    {
        get
        {
            return lastOpenDate;
        }
        private set
        {
            lastOpenDate = value;
        }
    }

    [SerializeField]
    private Dictionary<int, UserCharacter> characters;
    public Dictionary<int, UserCharacter> Characters
    {
        get
        {
            if (characters == null)
                characters = new Dictionary<int, UserCharacter>();
            return characters;
        }
    }
    /// <summary>
    /// Owned item indices. AddItem keeps the list free of duplicates, but SyncWithJson copies the
    /// server array as it is.
    /// </summary>
    [SerializeField]
    private List<int> items;
    public List<int> Items
    {
        get
        {
            if (items == null)
                items = new List<int>();
            return items;
        }
    }
    [SerializeField]
    private List<int> galleryList;
    public List<int> GalleryList
    {
        get
        {
            if (galleryList == null)
                galleryList = new List<int>();
            return galleryList;
        }
    }

    /// <summary>
    /// Maps a branch group index to the branch indices chosen in that group, in order. The last
    /// entry counts as the current choice.
    /// </summary>
    [SerializeField]
    private Dictionary<int, List<int>> selectedBranches;
    public Dictionary<int, List<int>> SelectedBranches
    {
        get
        {
            if (selectedBranches == null)
                selectedBranches = new Dictionary<int, List<int>>();
            return selectedBranches;
        }
    }
    /// <summary>
    /// Creates every collection eagerly. The lazy getters still guard against an instance whose
    /// collection fields arrive null after deserialization.
    /// </summary>
    public UserNovel(int index)
    {
        this.index = index;
        episodes = new Dictionary<int, UserEpisode>();
        items = new List<int>();
        characters = new Dictionary<int, UserCharacter>();
        galleryList = new List<int>();
        selectedBranches = new Dictionary<int, List<int>>();
    }
    /// <summary>
    /// Rows with Type above 2 are skipped. Characters.Add throws on a duplicate Index, which
    /// includes calling this twice without Reset. Each character is added first because AddLove and
    /// the name setters ignore unknown indices. Starting hair goes into slot 1 and starting wear
    /// into slot 100. AddItem can raise love further: a starting item with AbilityType 1 adds its
    /// AbilityValue on top of LoveStart.
    /// </summary>
    public void InitByTable(CharacterData[] characterDatas)
    {
        for (int i = 0; i < characterDatas.Length; i++)
        {
            CharacterData data = characterDatas[i];
            if (data.Type > 2)
                continue;
            UserCharacter character = new UserCharacter();
            Characters.Add(data.Index, character);

            if (data.LoveStart > 0)
            {
                AddLove(data.Index, data.LoveStart);
            }

            if (!string.IsNullOrEmpty(data.LastName))
            {
                SetCharacterLastName(data.Index, data.LastName);
            }

            if (!string.IsNullOrEmpty(data.FirstName))
            {
                SetCharacterFirstName(data.Index, data.FirstName);
            }

            if (data.StartHair > 0)
            {
                // Equips on the character directly, so no search for a previous holder runs and no
                // event fires.
                character.EquipItem(1, data.StartHair);
                AddItem(data.StartHair);
            }
            if (data.StartWear > 0)
            {
                character.EquipItem(100, data.StartWear);
                AddItem(data.StartWear);
            }
        }
    }
    /// <summary>
    /// Merges the payload rather than replacing everything. Each scalar field changes only when its
    /// key is present. Episodes, items, gallery and branches are cleared and rebuilt when their
    /// node exists. Characters are merged: existing entries keep any field the node omits, and
    /// missing ones are created. The event fires at the end even when the node held none of these
    /// keys.
    /// </summary>
    public void SyncWithJson(JSONNode node)
    {
        if (node == null)
            return;
        if (node["state"] != null) {
            state = (int)node["state"];
        }
        if (node["readLine"] != null) {
            readLine = (int)node["readLine"];
        }
        if (node["readEpisodeIndex"] != null) {
            readEpisode = (int)node["readEpisodeIndex"];
        }
        if (node["nextEpisodeIndex"] != null) {
            nextEpisode = (int)node["nextEpisodeIndex"];
        }
        if (node["readEpisodeStartLine"] != null) {
            readEpisodeStartLine = (int)node["readEpisodeStartLine"];
        }
        if (node["lastOpenDate"] != null) {
            string dateText = (string)node["lastOpenDate"];
            DateTime resultTime;
            // A date string that fails to parse leaves the previous lastOpenDate in place.
            if (DateTime.TryParse(dateText, out resultTime)) {
                lastOpenDate = resultTime;
            }
        }
        JSONNode episodeNode = node["episodes"];
        if (episodeNode != null)
        {
            Episodes.Clear();
            // Each key is an episode index turned into an int with AsInt, and each value holds
            // that episode's reward flag and state.
            foreach (JSONNode key in episodeNode.Keys)
            {
                string episode = (string)key;
                JSONNode data = episodeNode[episode];
                UserEpisode newData = new UserEpisode();
                newData.rewarded = (bool)data["rewared"];
                newData.state = (int)data["state"];
                Episodes.Add(key.AsInt, newData);
            }
        }
        JSONNode charactersNode = node["characters"];
        if (charactersNode != null)
        {
            foreach (JSONNode key in charactersNode.Keys)
            {
                string charKey = (string)key;
                JSONNode data = charactersNode[charKey];
                int index = key.AsInt;
                UserCharacter character = null;
                // A character the table never created is still loaded, as a new entry.
                if (!Characters.TryGetValue(index, out character))
                {
                    character = new UserCharacter();
                    Characters.Add(key.AsInt, character);
                }
                if (data["love"] != null)
                {
                    character.SetLove(data["love"].AsInt);
                }
                if (data["firstName"] != null)
                {
                    character.SetFirstName((string)data["firstName"]);
                }
                if (data["lastName"] != null)
                {
                    character.SetLastName((string)data["lastName"]);
                }
                JSONNode equippedNode = data["equippedItems"];
                if (equippedNode != null)
                {
                    // The slot map is rebuilt from scratch. Entries whose item index is 0 or less,
                    // or whose slot key is not an integer, are dropped, so an empty slot is absent
                    // rather than stored as 0.
                    character.EquippedItems.Clear();
                    foreach (System.Collections.Generic.KeyValuePair<string, JSONNode> pair in equippedNode)
                    {
                        int itemIndex = pair.Value;
                        if (itemIndex > 0) {
                            int slot;
                            if (int.TryParse(pair.Key, out slot))
                            {
                                character.EquippedItems[slot] = itemIndex;
                            }                            
                        }                        
                    }
                }
            }
        }
        JSONNode itemsNode = node["items"];
        if (itemsNode != null)
        {
            Items.Clear();
            JSONArray itemArray = itemsNode.AsArray;
            for (int i = 0; i < itemArray.Count; i++)
            {
                Items.Add(itemsNode[i].AsInt);
            }
        }
        JSONNode galleryNode = node["gallery"];
        if (galleryNode != null)
        {
            GalleryList.Clear();
            JSONArray galleryArray = galleryNode.AsArray;
            for (int i = 0; i < galleryArray.Count; i++)
            {
                GalleryList.Add(galleryNode[i].AsInt);
            }
        }

        JSONNode selectedBranchesNode = node["selectedBranches"];
        if (selectedBranchesNode != null)
        {
            SelectedBranches.Clear();
            // Groups whose key is not an integer are skipped. Every other group's list is replaced
            // with the server's order, which keeps the last element as the current choice.
            foreach (System.Collections.Generic.KeyValuePair<string, JSONNode> pair in selectedBranchesNode)
            {
                JSONNode branchNode = pair.Value;
                JSONArray branchArray = branchNode.AsArray;
                int index;
                if (int.TryParse(pair.Key, out index))
                {
                    SelectedBranches[index] = new List<int>();
                    for (int i = 0; i < branchArray.Count; i++)
                    {
                        SelectedBranches[index].Add(branchArray[i].AsInt);
                    }
                }
            }
        }

        novelEvent?.Invoke();
    }
    /// <summary>
    /// Returns null for an unknown character index, and callers check for that.
    /// </summary>
    public UserCharacter GetCharacter(int charIndex)
    {
        UserCharacter result = null;
        if (Characters.TryGetValue(charIndex, out result))
        {
            return result;
        }
        return null;
    }
    public int GetItemEquipCharacter(ItemData itemData)
    {
        return GetItemEquipCharacter(itemData.Slot, itemData.Index);
    }
    /// <summary>
    /// Returns the key of the first character, in dictionary enumeration order, whose given slot
    /// holds itemIndex, and 0 when none does. A character stored under index 0 therefore cannot be
    /// told apart from "none". Example: character 3 with slot 1 holding item 10 makes (1, 10)
    /// return 3.
    /// </summary>
    public int GetItemEquipCharacter(int slot, int itemIndex)
    {
        foreach (KeyValuePair<int, UserCharacter> pair in Characters)
        {
            int itemId;
            if (pair.Value.EquippedItems.TryGetValue(slot, out itemId))
            {
                if (itemId == itemIndex)
                {
                    return pair.Key;
                }
            }
        }
        return 0;
    }
    /// <summary>
    /// Recording a regular episode also clears the secret episode marker.
    /// </summary>
    public void SetReadEpisode(int episode)
    {
        readEpisode = episode;
        lastReadSecretEpisode = 0;
    }
    public void SetReadSecretEpisode(int episode)
    {
        lastReadSecretEpisode = episode;
    }
    /// <summary>
    /// True for state 1 or 2, so a finished episode also counts as open.
    /// </summary>
    public bool IsEpisodeOpen(int episodeIndex)
    {
        UserEpisode data;
        if (Episodes.TryGetValue(episodeIndex, out data))
        {            
            return data.state == 1 || data.state == 2;
        }
        return false;
    }
    public bool IsEpisodeFinish(int episodeIndex)
    {
        UserEpisode data;
        if (Episodes.TryGetValue(episodeIndex, out data))
        {
            return data.state == 2;
        }
        return false;
    }
    /// <summary>
    /// Does nothing when the episode already exists, so it never turns a finished episode back to
    /// open. It fires no event.
    /// </summary>
    public void OpenEpisode(int episodeIndex)
    {
        UserEpisode data;
        if (!Episodes.TryGetValue(episodeIndex, out data))
        {
            UserEpisode newData = new UserEpisode();
            newData.rewarded = false;
            newData.state = 1;
            Episodes.Add(episodeIndex, newData);
        }
    }
    public void Read(int line)
    {
        readLine = line;
    }
    public bool HasItem(int itemIndex)
    {
        return Items.IndexOf(itemIndex) >= 0;
    }
    /// <summary>
    /// Moves an item between characters. Example: item 10 sits in slot 1 on character 3, and
    /// EquipItem(5, 1, 10) removes slot 1 from character 3, sets character 5's slot 1 to 10, fires
    /// the event and returns true. When the current holder is charIndex itself, nothing is removed
    /// and the slot is simply overwritten.
    /// </summary>
    public bool EquipItem(int charIndex, int slot, int itemIndex)
    {
        int prevCharacterIndex = GetItemEquipCharacter(slot, itemIndex);
        if (prevCharacterIndex != 0)
        {
            if (charIndex != prevCharacterIndex)
            {
                UserCharacter prevCharacter = GetCharacter(prevCharacterIndex);
                if (prevCharacter != null)
                {
                    prevCharacter.UnEquipItem(slot, itemIndex);
                }
            }
        }

        UserCharacter character = GetCharacter(charIndex);
        if (character != null)
        {
            character.EquipItem(slot, itemIndex);
            novelEvent?.Invoke();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Removes the whole slot from the character, whatever item it holds.
    /// </summary>
    public bool UnEquipItem(int charIndex, int slot, int itemIndex)
    {
        UserCharacter character = GetCharacter(charIndex);
        if (character != null)
        {
            character.UnEquipItem(slot, itemIndex);
            novelEvent?.Invoke();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Item indices the ItemTable cannot find are ignored. Because of the ownership check, an
    /// AbilityType 1 item adds love only on first acquisition. Example: an item with CharacterIndex
    /// 2 and AbilityValue 5 raises character 2 by 5 once, and a second AddItem call changes nothing
    /// and fires no event.
    /// </summary>
    public void AddItem(int itemIndex)
    {
        ItemData item = Singleton<ItemTable>.Instance.Get(itemIndex);
        if (item == null)
        {            
            return;
        }        
        if (Items.IndexOf(itemIndex) < 0)
        {
            if (item.AbilityType == 1)
            {
                UserCharacter character = GetCharacter(item.CharacterIndex);
                if (character != null)
                {
                    Debug.Log($"Character {item.CharacterIndex} +Love {item.AbilityValue}");
                    character.AddLove(item.AbilityValue);
                }
            }
            Items.Add(itemIndex);
            novelEvent?.Invoke();
        }
    }
    /// <summary>
    /// Duplicate gallery indices are ignored, and the event fires only when something is added.
    /// </summary>
    public void AddGallery(int galleryIndex)
    {
        if (GalleryList.IndexOf(galleryIndex) < 0)
        {
            GalleryList.Add(galleryIndex);
            novelEvent?.Invoke();
        }
    }
    public bool HaveGallery(int galleryIndex)
    {
        return GalleryList.IndexOf(galleryIndex) >= 0;
    }
    /// <summary>
    /// Unknown characters read as 0 love.
    /// </summary>
    public int GetLove(int index)
    {
        if (Characters.ContainsKey(index))
        {
            return Characters[index].Love;
        }
        else
        {
            return 0;
        }

    }
    /// <summary>
    /// Negative values lower love, and there is no clamp. Returns false without firing the event
    /// for an unknown character.
    /// </summary>
    public bool AddLove(int index, int addLove)
    {
        if (Characters.ContainsKey(index))
        {
            Characters[index].AddLove(addLove);
            novelEvent?.Invoke();
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns "" for an unknown character. A known character with no last name set returns the
    /// field as it is.
    /// </summary>
    public string GetCharacterLastName(int index)
    {
        if (Characters.ContainsKey(index))
        {
            return Characters[index].LastName;
        }
        else
        {
            return "";
        }
    }
    /// <summary>
    /// Unknown indices are silently ignored, which InitByTable relies on adding the character
    /// first.
    /// </summary>
    public void SetCharacterLastName(int index, string name)
    {
        if (Characters.ContainsKey(index))
        {
            Characters[index].SetLastName(name);
        }
    }
    /// <summary>
    /// Returns "" for an unknown character. A known character with no first name set returns the
    /// field as it is.
    /// </summary>
    public string GetCharacterFirstName(int index)
    {
        if (Characters.ContainsKey(index))
        {
            return Characters[index].FirstName;
        }
        else
        {
            return "";
        }
    }
    public void SetCharacterFirstName(int index, string name)
    {
        if (Characters.ContainsKey(index))
        {
            Characters[index].SetFirstName(name);
        }
    }
    /// <summary>
    /// Returns the most recent choice in the group, or 0 when the group is missing or empty.
    /// Example: a group with [2, 7] returns 7.
    /// </summary>
    public int GetSelectedBranch(int groupIndex)
    {
        if (SelectedBranches.ContainsKey(groupIndex) && SelectedBranches[groupIndex].Count > 0)
        {
            return SelectedBranches[groupIndex][SelectedBranches[groupIndex].Count - 1];
        }
        else
        {
            return 0;
        }
    }
    /// <summary>
    /// True if branchIndex was chosen at any point in the group, not only as the latest choice.
    /// </summary>
    public bool GetSelectedBranch(int groupIndex, int branchIndex)
    {
        if (SelectedBranches.ContainsKey(groupIndex))
        {
            for (int i = 0; i < SelectedBranches[groupIndex].Count; i++)
            {
                if (SelectedBranches[groupIndex][i] == branchIndex) return true;
            }
            return false;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Leaves state, lastOpenDate and lastReadSecretEpisode as they are, and fires no event.
    /// Characters are cleared too, so character-based calls fail or return defaults until
    /// InitByTable or SyncWithJson fills them again.
    /// </summary>
    public void Reset()
    {
        readLine = 0;
        readEpisode = 0;
        nextEpisode = 0;
        readEpisodeStartLine = 0;
        Episodes.Clear();
        Items.Clear();
        Characters.Clear();
        GalleryList.Clear();
        SelectedBranches.Clear();
    }
}
/// <summary>
/// One character's affection, names and slot-to-item equipment map within a novel.
/// </summary>
[Serializable]
public class UserCharacter
{
    [SerializeField]
    private int love;
    public int Love
    {
        get
        {
            return love;
        }
        private set
        {
            love = value;
        }
    }
    [SerializeField]
    private string firstName;
    public string FirstName
    {
        get
        {
            return firstName;
        }
        private set
        {
            firstName = value;
        }
    }
    [SerializeField]
    private string lastName;
    public string LastName
    {
        get
        {
            return lastName;
        }
        private set
        {
            lastName = value;
        }
    }
    [SerializeField]
    private Dictionary<int, int> equippedItems;
    public Dictionary<int, int> EquippedItems
    {
        get
        {
            if (equippedItems == null)
                equippedItems = new Dictionary<int, int>();
            return equippedItems;
        }
    }
    /// <summary>
    /// Builds a new list each call, ordered the way the dictionary enumerates its values, so
    /// changes to it do not affect the character.
    /// </summary>
    public List<int> GetEquipItemList()
    {
        return EquippedItems.Values.ToList();
    }
    public void SetFirstName(string firstName)
    {
        if (!string.Equals(this.firstName, firstName))
        {
            this.firstName = firstName;
        }
    }
    public void SetLastName(string lastName)
    {
        if (!string.Equals(this.lastName, lastName))
        {
            this.lastName = lastName;
        }
    }
    public void SetLove(int love)
    {
        if (this.love != love)
        {
            this.love = love;
        }
    }
    /// <summary>
    /// Adds without any bound, so negative amounts reduce love.
    /// </summary>
    public void AddLove(int addLove)
    {
        love += addLove;
    }
    /// <summary>
    /// Replaces any item already in the slot, so a character holds at most one item per slot.
    /// </summary>
    public void EquipItem(int slot, int itemIndex)
    {
        EquippedItems[slot] = itemIndex;
    }
    /// <summary>
    /// Clears the slot whatever item it holds, and does nothing when the slot is already empty.
    /// </summary>
    public void UnEquipItem(int slot, int itemIndex)
    {
        EquippedItems.Remove(slot);
    }
}
#endregion
