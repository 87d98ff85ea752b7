// Stand-in for the master server, the updates site and the Slack web hook that the game talks to over HTTP.
// Keeps the games registered in memory and answers from that state; serves the update files from files/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Program
{
    private static readonly Dictionary<Guid, MasterServerDataModel.GameRecord> Games = new Dictionary<Guid, MasterServerDataModel.GameRecord>();
    private static string _filesPath;

    public static void Main(string[] args)
    {
        // The port comes from the first argument, then from MASTER_SERVER_PORT, then falls back to
        // 5080.
        string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("MASTER_SERVER_PORT") ?? "5080";
        _filesPath = Path.Combine(AppContext.BaseDirectory, "files");
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Master server listening on 127.0.0.1:" + port);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                Handle(context);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                Reply(context, 500, e.Message);
            }
        }
    }

    private static void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath.TrimEnd('/');
        var query = request.QueryString;
        Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery);

        if (path.StartsWith("/update/"))
        {
            // Only the last path segment is kept, so /update/a/b.txt serves files/b.txt.
            string file = Path.Combine(_filesPath, Path.GetFileName(path));
            if (File.Exists(file))
            {
                Reply(context, 200, File.ReadAllText(file));
            }
            else
            {
                Reply(context, 404, "Not found");
            }
            return;
        }
        if (path == "/services/hooks/incoming-webhook")
        {
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            Console.WriteLine("Slack: " + body);
            Reply(context, 200, "ok");
            return;
        }

        lock (Games)
        {
            MasterServerDataModel.GameRecord game = null;
            switch (path)
            {
                case "/api/Game/Create":
                    game = new MasterServerDataModel.GameRecord
                    {
                        GameId = Guid.NewGuid(),
                        PublicGameId = Guid.NewGuid(),
                        CreatedOn = DateTime.UtcNow,
                        LastHeartBeat = DateTime.UtcNow,
                        IpAddress = request.RemoteEndPoint.Address.ToString()
                    };
                    Games[game.GameId] = game;
                    Json(context, new MasterServerDataModel.CreateGameResult { Game = game, Success = true, Message = "" });
                    return;
                case "/api/Game/UpdateServer":
                    if (!FindGame(query["gameId"], out game))
                    {
                        Json(context, new { Success = false, Message = "Unknown game" });
                        return;
                    }
                    game.Name = query["gameName"];
                    game.Port = ParseInt(query["port"]);
                    game.Map = query["map"];
                    game.MaxPlayers = ParseInt(query["maxPlayers"]);
                    game.Mode = ParseInt(query["mode"]);
                    game.Tag = ParseInt(query["tag"]);
                    // Any value other than true, in any letter case, leaves HasPassword false.
                    game.HasPassword = string.Equals(query["hasPassword"], "true", StringComparison.OrdinalIgnoreCase);
                    game.ServerVersion = ParseInt(query["version"]);
                    game.LastHeartBeat = DateTime.UtcNow;
                    Json(context, new MasterServerDataModel.CreateGameResult { Game = game, Success = true, Message = "" });
                    return;
                case "/api/Game/Close":
                    if (FindGame(query["gameId"], out game))
                    {
                        Games.Remove(game.GameId);
                    }
                    Reply(context, 200, "");
                    return;
                case "/api/Game/DisconnectPlayer":
                    // The count never goes below zero, and an unknown gameId still gets an empty
                    // 200 reply.
                    if (FindGame(query["gameId"], out game) && game.CurrentPlayers > 0)
                    {
                        game.CurrentPlayers--;
                    }
                    Reply(context, 200, "");
                    return;
                case "/api/Game/Heartbeat":
                    if (!FindGame(query["gameId"], out game))
                    {
                        Json(context, new { Success = false, Message = "Unknown game" });
                        return;
                    }
                    game.CurrentPlayers = ParseInt(query["playerCount"]);
                    game.LastHeartBeat = DateTime.UtcNow;
                    // Nothing here queues kicks or commands for a game, so both lists are empty.
                    Json(context, new MasterServerDataModel.HeartBeatResult { Success = true, Message = "", KickList = new List<Guid>(), CommandList = new List<string>() });
                    return;
                case "/api/Game/JoinPlayer":
                    // The licence check: this replacement holds no licences, so every player is refused.
                    Json(context, new MasterServerDataModel.PlayerJoinGameResult
                    {
                        PlayerId = ParseGuid(query["playerId"]),
                        GameId = ParseGuid(query["gameId"]),
                        Success = false,
                        Message = "Licence check refused"
                    });
                    return;
                case "/api/Client/RefreshGame":
                    game = Games.Values.FirstOrDefault(g => g.PublicGameId == ParseGuid(query["publicGameId"]));
                    if (game == null)
                    {
                        Reply(context, 404, "Unknown game");
                        return;
                    }
                    Json(context, Public(game));
                    return;
                case "/api/Client/ListGames":
                    // Without secondsSinceUpdate the window is 120 seconds, so a game whose last
                    // heartbeat is older drops out of the list but stays in Games.
                    int seconds = query["secondsSinceUpdate"] != null ? ParseInt(query["secondsSinceUpdate"]) : 120;
                    DateTime since = DateTime.UtcNow.AddSeconds(-seconds);
                    Json(context, new { Games = Games.Values.Where(g => g.LastHeartBeat >= since).Select(Public).ToList() });
                    return;
            }
        }
        Reply(context, 404, "Not found");
    }

    private static JObject Public(MasterServerDataModel.GameRecord game)
    {
        JObject record = JObject.FromObject(game);
        // Listed records carry Guid.Empty as GameId, so clients see only PublicGameId and never
        // the id that UpdateServer, Heartbeat and Close look up.
        record["GameId"] = Guid.Empty;
        return record;
    }

    private static bool FindGame(string id, out MasterServerDataModel.GameRecord game)
    {
        return Games.TryGetValue(ParseGuid(id), out game);
    }

    private static Guid ParseGuid(string text)
    {
        Guid guid;
        return Guid.TryParse(text, out guid) ? guid : Guid.Empty;
    }

    private static int ParseInt(string text)
    {
        int value;
        return int.TryParse(text, out value) ? value : 0;
    }

    private static void Json(HttpListenerContext context, object value)
    {
        Reply(context, 200, JsonConvert.SerializeObject(value));
    }

    private static void Reply(HttpListenerContext context, int status, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        context.Response.StatusCode = status;
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
