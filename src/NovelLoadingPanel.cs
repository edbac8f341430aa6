/*
 * Drives a loading screen shown first for a novel and then for a character episode. SetNovelData
 * shows the first content block, tints the color widgets and awaits title and background textures
 * fetched together from the NovelLoader singleton. SetCharacterData then fills the episode title,
 * character name and a random loading line, and shows the second block only when the character's
 * background loaded. Both loaders share bgTexture and clear it before loading, while
 * ViewerSceneWait hides both blocks and SetProgress stands apart.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UniRx.Async;
using UnityEngine.Rendering;

public class NovelLoadingPanel : MonoBehaviour
{
    [SerializeField] GameObject content1;
    [SerializeField] UITexture titleTexture;

    [SerializeField] GameObject content2;
    [SerializeField] UILabel titleLabel;
    [SerializeField] UILabel charNameLabel;
    [SerializeField] UILabel charDescLabel;
    [SerializeField] UILabel charTextLabel;
    [SerializeField] UISprite charBgSprite;
    [SerializeField] UITexture bgTexture;

    [SerializeField] UILabel progressLabel;
    [SerializeField] UILabel progressPercLabel;
    [SerializeField] UIWidget[] colorWidgets;
    [SerializeField] UISlider slider;

    NovelListData novelListData;
    CharacterData characterData;

    void Start()
    {

    }

    public async UniTask<bool> SetNovelData(NovelListData data)
    {
        // The panel and first block become visible before any await, so they show while the
        // textures are still loading.
        gameObject.SetActive(true);
        content1.SetActive(true);
        content2.SetActive(false);
        novelListData = data;
        if (data != null)
        {
            Color color;
            // A missing or unparsable color leaves the widgets with whatever color they had
            // before.
            if (ColorUtility.TryParseHtmlString(data.Color, out color))
            {
                for (int i = 0; i < colorWidgets.Length; i++)
                {
                    colorWidgets[i].color = color;
                }
            }
        }

        return await LoadNovelResourcesAsync();
    }

    async UniTask<bool> LoadNovelResourcesAsync()
    {
        // Clearing first keeps a previous novel's textures from showing when a load returns null.
        titleTexture.mainTexture = null;
        bgTexture.mainTexture = null;
        var titleTask = Singleton<NovelLoader>.Instance.LoadTitle(novelListData);
        var bgTask = Singleton<NovelLoader>.Instance.LoadTitleBg(novelListData);
        // The two loads run concurrently; result[0] is the title and result[1] the background,
        // following argument order.
        var result = await UniTask.WhenAll(titleTask, bgTask);
        if (result[0] != null)
        {
            titleTexture.mainTexture = result[0];
            titleTexture.gameObject.SetActive(true);
        }
        if (result[1] != null)
        {
            bgTexture.mainTexture = result[1];
            bgTexture.gameObject.SetActive(true);
        }
        return true;
    }

    public void ViewerSceneWait()
    {
        if (content1.activeSelf) content1.SetActive(false);
        if (content2.activeSelf) content2.SetActive(false);
        bgTexture.mainTexture = null;
    }

    public async UniTask<bool> SetCharacterData(CharacterData characterData, EpisodeData episodeData)
    {
        this.characterData = characterData;

        if (episodeData != null)
        {
            // An Episode type gives, for example, "EPISODE 3. Name"; any other type gets the
            // secret format without an index.
            if (episodeData.Type == (int) EpisodeType.Episode)
            {
                titleLabel.text = string.Format("EPISODE {0}. {1}", episodeData.Index, episodeData.Name);
            }
            else
            {
                titleLabel.text = string.Format("SECRET EPISODE. {0}", episodeData.Name);
            }
        }

        if (characterData != null)
        {
            // The name comes from the user's novel record for the current novel index when one
            // exists, otherwise from the character data. It is last name then first name, with no
            // separator.
            var novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), true);
            if (novel != null)
            {
                charNameLabel.text = LocaleTable.GetString("loading_tmi", new object[] { novel.GetCharacterLastName(characterData.Index) + novel.GetCharacterFirstName(characterData.Index) });
            }
            else
            {
                charNameLabel.text = LocaleTable.GetString("loading_tmi", new object[] { characterData.LastName + characterData.FirstName });
            }
            string[] loadingTexts = new string[] { characterData.LoadingText1, characterData.LoadingText2, characterData.LoadingText3, characterData.LoadingText4 };
            // Integer Random.Range excludes its upper bound, so it picks index 0 to 3, one of the
            // four texts.
            charDescLabel.text = loadingTexts[UnityEngine.Random.Range(0, loadingTexts.Length)];

            Color color;
            if (ColorUtility.TryParseHtmlString(characterData.Color, out color))
            {
                for (int i = 0; i < colorWidgets.Length; i++)
                {
                    colorWidgets[i].color = color;
                }
            }
            if (characterData.LoadingColor != null)
            {
                Color loadingColor;
                if (ColorUtility.TryParseHtmlString(characterData.LoadingColor, out loadingColor))
                {
                    charBgSprite.color = loadingColor;
                    // The name label's effect color follows the background sprite color.
                    charNameLabel.effectColor = loadingColor;
                }
            }

        }

        var result = await LoadCharacterResourcesAsync();
        // The second block stays hidden without a character or background texture, yet true is
        // still returned.
        if (result) content2.SetActive(true);
        return true;
    }

    async UniTask<bool> LoadCharacterResourcesAsync()
    {
        // This runs before the null check, so even a missing character leaves no stale background.
        bgTexture.mainTexture = null;
        if (characterData == null)
        {
            return false;
        }
        var result = await Singleton<NovelLoader>.Instance.LoadNovelLoadingBGAsync(characterData.LoadingImage);
        if (result != null)
        {
            bgTexture.mainTexture = result;
            bgTexture.gameObject.SetActive(true);
        }
        else
        {
            return false;
        }

        return true;
    }

    public void SetProgress(int perc)
    {
        // Only values above 100 are clamped: 150 gives slider 1.0 and "100%", and 45 gives 0.45
        // and "45%".
        if (perc > 100) { perc = 100; }
        slider.value = (float)perc / 100;
        progressPercLabel.text = perc + "%";
    }
}
