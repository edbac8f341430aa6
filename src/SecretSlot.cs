/*
 * Shows one secret episode in a list and lets the player start or buy it. SetData stores the
 * episode, fills labels, looks up a reward item, calls UpdateState and tints the widgets.
 * UpdateState picks exactly one of start, buy or lock to show, based on ownership, release date
 * and a prerequisite episode. LoadResourcesAsync must run after SetData, as it reads the stored
 * episode and item. The button handlers pass the episode index to delegates the owner assigns.
 */
using System;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class SecretSlot : MonoBehaviour
{
	[SerializeField] private UILabel epiLabel;
	[SerializeField] private GameObject startObj = null;
	[SerializeField] private GameObject buyObj = null;
	[SerializeField] private GameObject lockObj = null;
	[SerializeField] private UILabel diaLabel;
	[SerializeField] private UILabel lockLabel;
	[SerializeField] private UISprite lockSprite;
	[SerializeField] private UILabel lockButtonLabel;
	[SerializeField] private UILabel descLabel;
	[SerializeField] private UILabel comingSoonLabel;

	[SerializeField] private GameObject rewardObj;
	[SerializeField] private UITexture rewardImage;
	[SerializeField] private UILabel rewardLabel;

	[SerializeField] private UITexture epiImage = null;
	[SerializeField] private UIWidget[] colorWidgets = null;

	private EpisodeData episodeData;
	private ItemData itemData;
	public delegate void OnButtonClick(int episodeIndex);
	public OnButtonClick onStart;
	public OnButtonClick onBuy;
	[HideInInspector]
	public bool isComingSoon;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void SetData(EpisodeData data)
	{
		episodeData = data;
		// The slot's object is renamed to the episode index, e.g. "7".
		gameObject.name = data.Index.ToString();
		epiLabel.text = data.Name;
		descLabel.text = data.Text;

		// The reward row appears only for a positive item index that the item table resolves.
		if(data.ItemReward > 0)
		{
			itemData = Singleton<ItemTable>.Instance.Get(data.ItemReward);
			if(itemData != null)
			{
				rewardLabel.text = itemData.Name;
				rewardObj.SetActive(true);
			}
			else
			{
				rewardObj.SetActive(false);
			}
		}
		else
		{
			rewardObj.SetActive(false);
		}

		UpdateState();

		if (ColorUtility.TryParseHtmlString(data.Color, out var color))
		{
			for (int i = 0; i < colorWidgets.Length; ++i)
			{
				colorWidgets[i].color = color;
			}
		}
	}

	public void UpdateState()
	{
		bool bOpen = Singleton<UserManager>.Instance.IsEpisodeOpen(Singleton<NovelLoader>.Instance.GetNovelIndex(), episodeData.Index);
		// A release date in the past gives a negative span and so is never coming soon.
		isComingSoon = (episodeData.ReleaseDateTime - DateTime.Now).TotalDays >= 36500; // 100년 이상

		// An owned episode, or the openSecret test switch, shows only the start button.
		if (bOpen || (bool)TestVars.openSecret)
		{
			startObj.SetActive(true);
			buyObj.SetActive(false);
			lockObj.SetActive(false);
		}
		else
		{
			startObj.SetActive(false);
			diaLabel.text = episodeData.OpenDiamond.ToString();
			if (isComingSoon)
			{
				comingSoonLabel.text = LocaleTable.GetString("novelinfopopup_comingsoon_button");
				comingSoonLabel.gameObject.SetActive(true);
				lockLabel.gameObject.SetActive(false);
				lockSprite.gameObject.SetActive(false);
				lockButtonLabel.text = LocaleTable.GetString("secretstory_comingsoon_button");

				buyObj.SetActive(false);
				lockObj.SetActive(true);
			}
			else
			{
				lockLabel.text = LocaleTable.GetString("secretstory_lock_text", episodeData.OpenEpisode);
				comingSoonLabel.gameObject.SetActive(false);
				lockLabel.gameObject.SetActive(true);
				lockSprite.gameObject.SetActive(true);
				lockButtonLabel.text = LocaleTable.GetString("secretstory_lock_button");

				// With a prerequisite episode, buying is offered only after that episode is
				// finished; otherwise the lock stays. A value of 0 or less offers buying straight
				// away.
				if (episodeData.OpenEpisode > 0)
				{
					if (Singleton<UserManager>.Instance.IsEpisodeFinish(Singleton<NovelLoader>.Instance.GetNovelIndex(), episodeData.OpenEpisode))
					{
						buyObj.SetActive(true);
						lockObj.SetActive(false);
					}
					else
					{
						buyObj.SetActive(false);
						lockObj.SetActive(true);
					}
				}
				else
				{
					buyObj.SetActive(true);
					lockObj.SetActive(false);
				}
			}
		}
	}

	public async UniTask LoadResourcesAsync()
	{
		epiImage.mainTexture = null;
		rewardImage.mainTexture = null;

		// The episode image is always requested first; the reward image is added only when an item
		// was found, so a result length of 2 means it was requested.
		var tasks = new List<UniTask<Texture2D>>();
		tasks.Add(Singleton<NovelLoader>.Instance.LoadSecretImgAsync(episodeData.EpisodeImage));

		if(itemData != null)
		{
			tasks.Add(Singleton<NovelLoader>.Instance.LoadDecoImgAsync(itemData.ItemImage));
		}

		Texture2D[] result = await UniTask.WhenAll(tasks);
		if (result[0] != null)
		{
			epiImage.mainTexture = result[0];
		}
		if(result.Length == 2)
		{
			if(result[1] != null)
			{
				rewardImage.mainTexture= result[1];
			}
		}
	}


	/// <summary>
	/// onStart and onBuy must be assigned before these buttons are pressed.
	/// </summary>
	public void OnEpispodeStart()
	{
		onStart(episodeData.Index);
	}

	public void OnEpispodeBuy()
	{
		onBuy(episodeData.Index);
	}
}
