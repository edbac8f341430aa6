/*
 * Shows a self-closing feedback popup. Show turns on the icon for the command, sets the label to
 * the text after character-name conversion for the current novel, and starts a coroutine that
 * destroys the whole object three seconds later.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Feedback : MonoBehaviour
{
    [SerializeField]
    private UILabel _textLabel;

    [SerializeField]
    private GameObject[] _iconObjs;

    public void Show(string cmd, string text, SafeAreaNode safeArea)
    {
        var novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
        string showText = DramaUtil.CharacterNameConversion(novel, text);

        // Matching ignores case, so "good" and "Good" both select the first icon.
        switch (cmd.ToUpper())
        {
            case "GOOD":
                _iconObjs[0].SetActive(true);
                break;
            case "BAD":
                _iconObjs[1].SetActive(true);
                break;
            // An unknown command logs an error, but the text is still shown and the popup still
            // closes itself.
            default:
                Debug.LogError("정의되지 않은 피드백 종류 : " + cmd);
                break;
        }
        _textLabel.text = showText;
        StartCoroutine(ShowEffect());
    }

    private IEnumerator ShowEffect()
    {
        yield return new WaitForSeconds(3);
        Close();
    }

    private void Close()
    {
        Destroy(gameObject);
    }
}
