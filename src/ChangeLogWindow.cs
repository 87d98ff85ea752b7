/*
 * Shows the changelog fetched from the master server. Init clears the text, shows a loading
 * sprite, opens the window and restarts the fetch coroutine. That coroutine writes either the
 * changelog or the error message and then hides the sprite.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ChangeLogWindow : Singleton<ChangeLogWindow>, IMainMenuWindow
{
    public GameObject LoadingSprite;

    public Text LogText;

    // Use this for initialization
    private void Start()
    {
        gameObject.SetActive(false);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void Init()
    {
        LogText.text = string.Empty;
        LoadingSprite.SetActive(true);
        gameObject.SetActive(true);
        // Stopping an earlier fetch keeps two requests from both writing to LogText.
        StopAllCoroutines();
        StartCoroutine(FetchUpdates());
    }

    public IEnumerator FetchUpdates()
    {
        var req = new MasterServerInterface.ReqGetChangelog();

        yield return StartCoroutine(MasterServerInterface.GetChangelog(req));

        if (req.Success)
        {
            LogText.text = req.ChangeLog;
        }
        else
        {
            LogText.text = req.Message;
        }
        LoadingSprite.SetActive(false);
    }
}
