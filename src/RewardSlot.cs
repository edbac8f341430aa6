using UnityEngine;

/// <summary>
/// One reward in the reward popup's grid: hearts, diamonds, or a story's item with its name and
/// picture. The heart and diamond amounts stay readable for the flight into the top bar.
/// </summary>
public class RewardSlot : MonoBehaviour
{
    [SerializeField] private UISprite iconSprite;
    [SerializeField] private UITexture itemTexture;
    [SerializeField] private UILabel valueLabel;

    public int heartValue;
    public int daimondValue;

    public void SetHeart(int value)
    {
        heartValue = value;
        SetGoods("icon_heart_2", value);
    }

    public void SetDiamond(int value)
    {
        daimondValue = value;
        SetGoods("icon_gem_2", value);
    }

    private void SetGoods(string spriteName, int value)
    {
        itemTexture.gameObject.SetActive(false);
        iconSprite.spriteName = spriteName;
        valueLabel.text = value.ToString();
    }

    /// <summary>
    /// The picture comes from the deco images of the story whose item table is loaded.
    /// </summary>
    public async void SetItem(string name, string image)
    {
        iconSprite.gameObject.SetActive(false);
        valueLabel.text = name;
        itemTexture.mainTexture = await Singleton<NovelLoader>.Instance.LoadDecoImgAsync(image);
    }
}
