/*
 * Warns about a stalled server connection while the client is ready. Each slow tick compares the
 * packets received from the server with the count from the previous tick. Once the count has not
 * changed for more than five seconds, it shows a panel with the seconds elapsed.
 */
using UnityEngine;
using UnityEngine.UI;
using uLink;
using Network = uLink.Network;
using NetworkPlayer = uLink.NetworkPlayer;

public class ServerConnectionMonitor : SlowUpdater
{
    public GameObject NotificationPanel;
    public Text TimeText;

    private long _lastCount;

    private float _lastChangeTime;

    public override float SlowUpdate(float tickSizes)
    {
        if (Singleton<GameManager>.Instance.State == EGameState.ClientReady)
        {
            long currentCount = Network.GetStatistics(NetworkPlayer.server).packetsReceived;
            if (_lastCount != currentCount)
            {
                _lastChangeTime = Time.time;
            }
            float timeDelta = Time.time - _lastChangeTime;
            if (timeDelta > 5f)
            {
                NotificationPanel.SetActive(true);
                // The format "####" prints rounded whole seconds with no leading zeros, so 12.6
                // becomes "13".
                TimeText.text = timeDelta.ToString("####");
            }
            else
            {
                NotificationPanel.SetActive(false);
            }
            _lastCount = currentCount;
        }
        else
        {
            // Outside ClientReady the warning is always hidden, and the packet baseline is not
            // updated.
            NotificationPanel.SetActive(false);
        }
        return 5f;
    }

}
