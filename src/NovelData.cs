/*
 * Holds one script line of a novel, keyed by the inherited index. Each line carries its text,
 * speaker, assets, episode and a command with two parameters.
 */
using UnityEngine;

[System.Serializable]
public class NovelData : IndexData<int>
{
    public int Type;
    public string Name;
    public string Asset;
    public int CharacterIndex;
    // 이 대사가 실행시킬 명령
    public string Cmd;
    public string Param1;
    public string Param2;
    public int Action;
    public string MsgBox;
        
    public string Text;
    public int EpisodeIndex;
    public int GotoIndex;
    public int Group;
}
