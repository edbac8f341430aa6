/*
 * Fills one episode entry. SetData picks the open or locked object, writes the episode number and
 * name into its lb_num and lb_name labels when they exist, and shows only that object.
 * OnStartClick passes the stored episode's index to onStart.
 */
using System;
using UnityEngine;

public class EpisodeSlot : MonoBehaviour
{
    public delegate void OnButtonClick(int episodeIndex);

    [SerializeField] private GameObject activeObj;
    [SerializeField] private GameObject inactiveObj;

    private EpisodeData episodeData;

    public OnButtonClick onStart;

    public void SetData(EpisodeData episodeData, bool isOpen)
    {
        this.episodeData = episodeData;

        // Only the chosen root's labels are written; the hidden root keeps its old text.
        var root = isOpen ? activeObj : inactiveObj;
        var child = root.transform.Find("lb_num");

        if (child != null)
        {
            var label = child.GetComponent<UILabel>();

            if(label != null)
            {
                label.text = $"에피소드 {episodeData.Index}";
            }
        }

        child = root.transform.Find("lb_name");

        if (child != null)
        {
            var label = child.GetComponent<UILabel>();

            if (label != null)
            {
                label.text = episodeData.Name;
            }
        }

        activeObj.SetActive(isOpen);
        inactiveObj.SetActive(!isOpen);
    }

    public void OnStartClick()
    {
        onStart?.Invoke(episodeData.Index);
    }
}
