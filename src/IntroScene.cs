/*
 * Loads "LoadingScene" in the background while the intro video plays, and holds back its
 * activation until the video reaches its end point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class IntroScene : MonoBehaviour
{
    [SerializeField]
    private VideoPlayer     _vid;

    private bool            _endVideo = false;

    void Start ()
    {        
        _vid.loopPointReached += EndVideo;
        StartCoroutine(LoadScene());
    }

    void EndVideo(UnityEngine.Video.VideoPlayer vp)
    {
        _endVideo = true;
        _vid.gameObject.SetActive(false);
    }

    IEnumerator LoadScene()
    {
        AsyncOperation asyncOper = SceneManager.LoadSceneAsync("LoadingScene");
        asyncOper.allowSceneActivation = false;

        // Checks once per frame for the flag that EndVideo sets when loopPointReached fires.
        while (_endVideo == false) {
            yield return new WaitForEndOfFrame();
        }

        asyncOper.allowSceneActivation = true;
    }
}
