/*
 * Shows one character's name, a color-tinted affection slider and an icon, and reports clicks with
 * the character's index. SetData stores the data that the icon load and the click handler read
 * later, so it must run before either of them.
 */
using UnityEngine;
using UniRx.Async;
using System;

public class CharIconSlot : MonoBehaviour
{
    [SerializeField]
    private UILabel nameLabel;
    [SerializeField]
    private UITexture imageTexture;
    [SerializeField]
    private GameObject alertObj;
    [SerializeField]
    private UISlider loveSlider;

    private CharacterData data;
    public delegate void OnButtonClick(int index);
    public OnButtonClick onClick;

    public void SetData(CharacterData characterData)
    {
        data = characterData;

        nameLabel.text = characterData.FirstName;

        Color color;
        // If Color is not a valid HTML color string, the slider keeps its previous tint.
        if (ColorUtility.TryParseHtmlString(data.Color, out color))
        {
            loveSlider.foregroundWidget.color = color;
        }
        // With LoveMax 100 and Index 2, love is 30; with LoveStart 0 the slider shows 0.3. If
        // LoveMax does not exceed LoveStart, the slider keeps its old value.
        float love = (characterData.LoveMax * (characterData.Index + 1)) * 0.1f;
        if (characterData.LoveMax - characterData.LoveStart > 0)
        {
            loveSlider.value = love / (characterData.LoveMax - characterData.LoveStart);
        }

        // This call is not awaited, so SetData returns before the icon has loaded.
        LoadResourceAsync();
    }

    private async UniTask LoadResourceAsync()
    {
        // Clearing first keeps a reused slot from showing the previous character's icon while the
        // new one loads.
        imageTexture.mainTexture = null;

        var texture = await Singleton<NovelLoader>.Instance.LoadCharacterIconAsync(data.Profile);
        imageTexture.mainTexture = texture;
    }

    public void OnIconClick()
    {
        onClick?.Invoke(data.Index);
    }
}
