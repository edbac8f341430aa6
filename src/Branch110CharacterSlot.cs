/*
 * Shows one character's icon and reports that character's index when clicked; SetData stores the
 * data and callback, then starts an icon load whose result is applied only if no newer SetData has
 * happened.
 */
using System;
using UniRx.Async;
using UnityEngine;

public class Branch110CharacterSlot : MonoBehaviour
{
    [SerializeField] private UITexture imageTexture;
    
    private CharacterData _data;

    public event Action<int> OnCharacterSelect;

    public void SetData(CharacterData characterData, Action<int> onCharacterSelect)
    {
        _data = characterData;
        // Plain assignment replaces any previous handler instead of adding another one.
        OnCharacterSelect = onCharacterSelect;
        LoadResourceAsync();
    }

    private async UniTask LoadResourceAsync()
    {
        imageTexture.mainTexture = null;
        var data = _data;
        var texture = await NovelLoader.Instance.LoadCharacterIconAsync(data.Profile);
        // A later SetData has its own load; this older one must not overwrite its icon.
        if (data == _data)
            imageTexture.mainTexture = texture;
    }

    public void OnClickBtn()
    {
        OnCharacterSelect?.Invoke(_data.Index);
    }
}
