/*
 * Wraps the master server's HTTP endpoints as Unity coroutines. Each method takes a request
 * object, builds a URL with the shared UrlBuilder, starts a WWW request, yields until it finishes,
 * and then writes the parsed reply or a failure message back onto that object. A caller starts the
 * coroutine and, once it has ended, reads Success and Message plus the type-specific result
 * fields. Transport errors, server-reported failures and unparseable bodies all go through Fail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class MasterServerInterface
{

    /// <summary>
    /// One builder is shared by every call. This works because each method resets it with
    /// SetBaseURL and takes its string before the first yield, so interleaved coroutines never see
    /// each other's query.
    /// </summary>
    private static UrlBuilder _urlBuilder;

    /// <summary>
    /// Success starts true and only Fail turns it false, so a request counts as successful unless
    /// some step reports otherwise.
    /// </summary>
    public class ReqObjBase
    {
        public string Message;
        public bool Success = true;

        public void Fail(string message)
        {
            Message = message;
            Success = false;
        }
    }

    public class ReqObjRefreshGame : ReqObjBase
    {
        public Guid PublicGameId;
        public MasterServerDataModel.GameRecord Game;
    }

    public class ReqObjListGames : ReqObjBase
    {
        public List<MasterServerDataModel.GameRecord> Games;
        /// <summary>
        /// Sent as secondsSinceUpdate. It defaults to 120 unless the caller changes it.
        /// </summary>
        public int SecondsSinceUpdate = 120;
    }

    public class ReqObjCreateGame : ReqObjBase
    {
        public MasterServerDataModel.CreateGameResult Result;
    }

    public class ReqObjUpdateGame : ReqObjBase
    {
        /// <summary>
        /// Only ExistingGameId is placed in the query, under the name gameId. A null value produces
        /// an empty "gameId=".
        /// </summary>
        public Guid? ExistingGameId;
        public Guid? GameId;
        public string GameName;
        public int Port;
        public string Map;
        public int MaxPlayers;
        public int Mode;
        public int Tag;
        public bool HasPassword;
        public int Version;
    }

    public class ReqObjCloseGame : ReqObjBase
    {
        public Guid? GameId;
    }

    public class ReqObjDisconnectedPlayer : ReqObjBase
    {
        public Guid? PlayerId;
        public Guid? GameId;
    }

    public class ReqObjHeartBeat : ReqObjBase
    {
        public Guid GameId;
        public int PlayerCount;

        public MasterServerDataModel.HeartBeatResult Output;
    }

    public class ReqObjJoinPlayer : ReqObjBase
    {
        public Guid PlayerId;
        public Guid GameId;
        public Guid Challenge;
        public string Response;

        /// <summary>
        /// These hold the server's verdict on the player, kept separate from Success, which only
        /// reports whether the call itself worked.
        /// </summary>
        public bool ValidPlayer;
        public string InvalidMessage;
        public bool IsAdmin;
    }

    public class ReqGetChangelog : ReqObjBase
    {
        public string ChangeLog;
    }

    public class ReqGetOfficialServers : ReqObjBase
    {
        public string ServerList;
    }


    public static string MasterServerURL = "http://masterserver.example/api/Game/";
    public static string MasterServerClientURL = "http://masterserver.example/api/Client/";

    /// <summary>
    /// Creates the shared builder lazily on first use.
    /// </summary>
    private static UrlBuilder GetUrlBuilder()
    {
        if (_urlBuilder == null)
        {
            _urlBuilder = new UrlBuilder();
        }
        return _urlBuilder;
    }

    /// <summary>
    /// Asks for one game's current record by its public id and stores the parsed record in
    /// data.Game.
    /// </summary>
    public static IEnumerator RefreshGame(ReqObjRefreshGame data)
    {
        WWW www = POST(GetUrlBuilder().SetBaseURL(MasterServerClientURL + "RefreshGame")
                                     .AddQueryParam("publicGameId", data.PublicGameId)
                                     .ToString());

        // Yielding the WWW suspends the coroutine until the download completes, with either a body
        // or an error.
        yield return www;

        // A non-null error means the request itself failed. In that case the body is not parsed.
        if (www.error != null)
        {
            data.Fail("Failed to refresh server: " + www.error);
        }
        else
        {
            try
            {
                // A body that does not deserialize raises an exception, which is turned into a
                // Fail that includes the raw text.
                MasterServerDataModel.GameRecord result =
                    JsonReader.Deserialize<MasterServerDataModel.GameRecord>(www.text);
                data.Game = result;
            }
            catch (Exception)
            {
                data.Fail("Failed to refresh server, result was rubbish:" + www.text);
            }
        }
    }

    public static IEnumerator ListGames(ReqObjListGames data)
    {
        // Only games updated within SecondsSinceUpdate are asked for, e.g. games seen in the last
        // 120 seconds by default.
        WWW www =
            POST(GetUrlBuilder().SetBaseURL(MasterServerClientURL + "ListGames")
                                .AddQueryParam("secondsSinceUpdate", data.SecondsSinceUpdate)
                                .ToString());

        yield return www;

        if (www.error != null)
        {
            data.Fail("Failed to get a list of servers: " + www.error);
        }
        else
        {
            try
            {
                MasterServerDataModel.ServerListInfo result =
                    JsonReader.Deserialize<MasterServerDataModel.ServerListInfo>(www.text);
                // A reply without a readable game list throws here, and the catch below reports
                // it.
                data.Games = result.Games;
            }
            catch (Exception e)
            {
                data.Fail("Failed to get a list of servers, result was rubbish:" + www.text + " " + e.Message);
            }
        }
    }

    public static IEnumerator CreateGame(ReqObjCreateGame data)
    {
        // Registers a new game. The request has no query parameters, and the server's reply
        // carries the new GameRecord.
        WWW www = POST(GetUrlBuilder().SetBaseURL(MasterServerURL + "Create").ToString());

        yield return www;

        if (www.error != null)
        {
            data.Fail("Failed to register with master server message:" + www.error);
        }
        else
        {
            try
            {
                MasterServerDataModel.CreateGameResult result =
                    JsonReader.Deserialize<MasterServerDataModel.CreateGameResult>(www.text);

                // On a server-side refusal data is marked failed, but Result is still stored below
                // so the caller can read the server's message and record.
                if (!result.Success)
                {
                    data.Fail("Failed to register with master server:" + result.Message);
                }

                data.Result = result;
            }
            catch (Exception)
            {
                data.Fail("Failed to register with master, result was rubbish:" + www.text);
            }
        }
    }

    public static IEnumerator UpdateGame(ReqObjUpdateGame data)
    {
        // Reports the game's current settings. Nullable and numeric values go through the object
        // overload without URL escaping; only gameName and map are string-escaped.
        WWW www = POST(GetUrlBuilder().SetBaseURL(MasterServerURL + "UpdateServer")
                                     .AddQueryParam("gameId", data.ExistingGameId)
                                     .AddQueryParam("gameName", data.GameName)
                                     .AddQueryParam("port", data.Port)
                                     .AddQueryParam("map", data.Map)
                                     .AddQueryParam("maxPlayers", data.MaxPlayers)
                                     .AddQueryParam("mode", data.Mode)
                                     .AddQueryParam("tag", data.Tag)
                                     .AddQueryParam("hasPassword", data.HasPassword)
                                     .AddQueryParam("version", data.Version)
                                     .ToString());

        yield return www;

        if (www.error != null)
        {
            data.Fail("Failed to update with master server message:" + www.error);
        }
        else
        {
            try
            {
                MasterServerDataModel.CreateGameResult result =
                    JsonReader.Deserialize<MasterServerDataModel.CreateGameResult>(www.text);
                // The server's own message is passed on unprefixed.
                if (!result.Success)
                {
                    data.Fail(result.Message);
                }
            }
            catch (Exception)
            {
                data.Fail("Failed to update with master, result was rubbish:" + www.text);
            }
        }
    }

    public static IEnumerator CloseGame(ReqObjCloseGame data)
    {
        // Only transport errors are checked here; any reply body is ignored.
        WWW www = POST(GetUrlBuilder().SetBaseURL(MasterServerURL + "Close")
                                     .AddQueryParam("gameId", data.GameId)
                                     .ToString());

        yield return www;

        if (www.error != null)
        {
            data.Fail("Failed to deregister with master server message:" + www.error);
        }
    }

    public static IEnumerator DisconnectedPlayer(ReqObjDisconnectedPlayer data)
    {
        // Tells the server that a player has left the game. As with CloseGame, only a transport
        // failure is reported.
        WWW www = POST(GetUrlBuilder().SetBaseURL(MasterServerURL + "DisconnectPlayer/")
                                     .AddQueryParam("playerId", data.PlayerId)
                                     .AddQueryParam("gameId", data.GameId)
                                     .ToString());

        yield return www;

        if (www.error != null)
        {
            data.Fail("Failed to disconnect player with master server: " + www.error);
        }
    }

    public static IEnumerator HeartBeat(ReqObjHeartBeat data)
    {
        // Sends a keep-alive with the player count. Output, including any kick and command lists,
        // is filled only when the server reports success.
        WWW www = POST(GetUrlBuilder().SetBaseURL(MasterServerURL + "Heartbeat/")
                                     .AddQueryParam("gameId", data.GameId)
                                     .AddQueryParam("playerCount", data.PlayerCount)
                                     .ToString());

        yield return www;

        if (www.error != null)
        {
            data.Fail("Failed to send heartbeat to master server: " + www.error);
        }
        else
        {
            try
            {
                MasterServerDataModel.HeartBeatResult result =
                    JsonReader.Deserialize<MasterServerDataModel.HeartBeatResult>(www.text);
                if (!result.Success)
                {
                    data.Fail("Failed to send heartbeat to master server: " + result.Message);
                }
                else
                {
                    data.Output = result;
                }
            }
            catch (Exception e)
            {
                data.Fail("Failed to send heartbeat to master server: " + www.text + " " + e.Message);
            }
        }
    }

    public static IEnumerator JoinPlayer(ReqObjJoinPlayer data)
    {
        // Sends the player's challenge and response for the server to check.
        WWW www = POST(GetUrlBuilder().SetBaseURL(MasterServerURL + "JoinPlayer/")
                                     .AddQueryParam("playerId", data.PlayerId)
                                     .AddQueryParam("gameId", data.GameId)
                                     .AddQueryParam("challenge", data.Challenge)
                                     .AddQueryParam("response", data.Response)
                                     .ToString());

        yield return www;

        if (www.error != null)
        {
            data.Fail("Failed to authenticate with master server: " + www.error);
        }
        else
        {
            try
            {
                MasterServerDataModel.PlayerJoinGameResult result =
                    JsonReader.Deserialize<MasterServerDataModel.PlayerJoinGameResult>(www.text);

                // A rejected player still leaves Success true. Only transport or parse problems
                // call Fail, so callers must check ValidPlayer separately.
                data.ValidPlayer = result.Success;
                data.InvalidMessage = result.Message;
                // Any positive Flags value marks admin; for example, Flags = 1 (Admin) gives true
                // and 0 gives false.
                data.IsAdmin = result.Flags > 0;
            }
            catch (Exception e)
            {
                data.Fail("Failed to authenticate with master server: " + www.text + " " + e.Message);
            }
        }
    }

    public static IEnumerator GetChangelog(ReqGetChangelog data)
    {
        // With no body, WWW issues a GET, and the plain-text reply is stored unchanged.
        WWW www =
            POST("http://updates.example/update/changelog.txt");

        yield return www;

        if (www.error != null)
        {
            data.Fail("Failed to get changelog: " + www.error);
        }
        else
        {
            try
            {
                string result = www.text;

                data.ChangeLog = result;
            }
            catch (Exception e)
            {
                data.Fail("Failed to get changelog: " + www.text + " " + e.Message);
            }
        }
    }

    public static IEnumerator GetOfficialServerList(ReqGetOfficialServers data)
    {
        // Fetches the official server list as plain text and leaves any parsing to the caller.
        WWW www =
            POST("http://updates.example/update/officialservers.txt");

        yield return www;

        if (www.error != null)
        {
            data.Fail("Failed to get changelog: " + www.error);
        }
        else
        {
            try
            {
                string result = www.text;

                data.ServerList = result;
            }
            catch (Exception e)
            {
                data.Fail("Failed to get changelog: " + www.text + " " + e.Message);
            }
        }
    }

    public static IEnumerator GetGlobalBanlist(ReqGetOfficialServers data)
    {
        // Reuses the official-servers request type, so the fetched ban list text ends up in
        // data.ServerList.
        WWW www =
            POST("http://updates.example/update/globalbans.txt");

        yield return www;

        if (www.error != null)
        {
            data.Fail("Failed to get changelog: " + www.error);
        }
        else
        {
            try
            {
                string result = www.text;

                data.ServerList = result;
            }
            catch (Exception e)
            {
                data.Fail("Failed to get changelog: " + www.text + " " + e.Message);
            }
        }
    }


    /// <summary>
    /// These helpers choose the HTTP verb from what they are given: a byte body or a form makes WWW
    /// send a POST, while the URL-only overload sends a GET.
    /// </summary>
    public static WWW POST(string url, byte[] data)
    {
        WWW www = new WWW(url, data);
        return www;
    }

    public static WWW POST(string url)
    {
        WWW www = new WWW(url);
        return www;
    }

    public static WWW POST(string url, string key, string value)
    {
        WWWForm form = new WWWForm();
        form.AddField(key, value);
        WWW www = new WWW(url, form);
        return www;
    }

    /// <summary>
    /// Returns a random integer from 50 to 999, because Unity's integer Random.Range excludes its
    /// upper bound. The guid plays no part.
    /// </summary>
    public static int PingServer(Guid _guid)
    {
        return UnityEngine.Random.Range(50, 1000);
    }
}
