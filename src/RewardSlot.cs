using UnityEngine;

/// <summary>
/// One reward in the reward popup's grid: hearts, diamonds or a deco item. The heart and diamond
/// amounts are kept so the popup can fly them into the top bar.
/// </summary>
public class RewardSlot : MonoBehaviour
{
    [SerializeField] private UISprite iconSprite;
    [SerializeField] private UITexture itemTexture;
    [SerializeField] private UILabel nameLabel;

    public int heartValue = 0;
    public int daimondValue = 0;

    public void SetHeart(int value)
    {
        heartValue = value;
        SetIcon("icon_heart_2", value);
    }

    public void SetDiamond(int value)
    {
        daimondValue = value;
        SetIcon("icon_gem_2", value);
    }

    public async void SetItem(string name, string image)
    {
        nameLabel.text = name;
        iconSprite.gameObject.SetActive(false);
        itemTexture.gameObject.SetActive(true);
        itemTexture.mainTexture = await Singleton<NovelLoader>.Instance.LoadDecoImgAsync(image);
    }

    private void SetIcon(string spriteName, int value)
    {
        iconSprite.spriteName = spriteName;
        iconSprite.gameObject.SetActive(true);
        itemTexture.gameObject.SetActive(false);
        nameLabel.text = value.ToString();
    }
}
