using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main-menu panel listing the games the master server knows (those heard from within 120 s), the
/// official ones first and marked. A row's button refreshes that game and joins it.
/// </summary>
public class ServerBrowserWindow : Singleton<ServerBrowserWindow>, IMainMenuWindow
{
    public GameObject LoadingSprite;
    public Text StatusText;
    public Transform ServerList;
    // A button with a Text below it; each game gets a copy.
    public Button RowTemplate;

    private readonly List<GameObject> _rows = new List<GameObject>();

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
        StatusText.text = string.Empty;
        LoadingSprite.SetActive(true);
        gameObject.SetActive(true);
        // A fetch still running from an earlier open must not fill the list afterwards.
        StopAllCoroutines();
        StartCoroutine(FetchGames());
    }

    public IEnumerator FetchGames()
    {
        var official = new MasterServerInterface.ReqGetOfficialServers();
        yield return StartCoroutine(MasterServerInterface.GetOfficialServerList(official));
        var officialAddresses = new HashSet<string>();
        if (official.Success)
        {
            foreach (string line in official.ServerList.Split('\n'))
            {
                officialAddresses.Add(line.Trim());
            }
        }

        var req = new MasterServerInterface.ReqObjListGames();
        yield return StartCoroutine(MasterServerInterface.ListGames(req));

        foreach (GameObject row in _rows)
        {
            Destroy(row);
        }
        _rows.Clear();

        if (!req.Success)
        {
            StatusText.text = req.Message;
        }
        else
        {
            // OrderByDescending is stable, so each group keeps the master server's order.
            var games = (req.Games ?? new List<MasterServerDataModel.GameRecord>())
                .OrderByDescending(game => officialAddresses.Contains(Address(game)));
            foreach (MasterServerDataModel.GameRecord game in games)
            {
                AddRow(game, officialAddresses.Contains(Address(game)));
            }
        }
        LoadingSprite.SetActive(false);
    }

    private static string Address(MasterServerDataModel.GameRecord game)
    {
        return game.IpAddress + ":" + game.Port;
    }

    private void AddRow(MasterServerDataModel.GameRecord game, bool isOfficial)
    {
        Button row = Instantiate(RowTemplate.gameObject).GetComponent<Button>();
        row.transform.SetParent(ServerList);
        row.gameObject.SetActive(true);
        row.GetComponentInChildren<Text>().text = string.Format("{0}{1}  {2}/{3}  {4}  {5} ms",
            isOfficial ? "[Official] " : string.Empty, game.Name, game.CurrentPlayers, game.MaxPlayers, game.Map,
            MasterServerInterface.PingServer(game.PublicGameId));
        row.onClick.AddListener(() => StartCoroutine(Join(game.PublicGameId)));
        _rows.Add(row.gameObject);
    }

    /// <summary>
    /// The game is looked up again first, so a game that has closed since the list came is not joined.
    /// </summary>
    public IEnumerator Join(System.Guid publicGameId)
    {
        var req = new MasterServerInterface.ReqObjRefreshGame { PublicGameId = publicGameId };
        yield return StartCoroutine(MasterServerInterface.RefreshGame(req));
        if (!req.Success)
        {
            StatusText.text = req.Message;
            yield break;
        }
        GameManager.Instance.Connect(req.Game.IpAddress, req.Game.Port);
    }
}
