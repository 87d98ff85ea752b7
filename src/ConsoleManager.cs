/*
 * Runs a text command console: every Unity log message is captured into a history buffer of lines,
 * and typed commands are parsed and dispatched to game, network, server-config and debug
 * subsystems. Log messages flow from Application.logMessageReceived through CaptureLog, which adds
 * color tags, into AppendLine, which fills the next slot of LogLines. ExecuteCommand wraps
 * ExecuteCommandRaw, a long chain of comparisons on the lowercased first word, so that an
 * exception escaping a command is logged rather than propagated. Remote administration reuses the
 * same path: a client's rcon command becomes an RCON RPC, the server runs it while AppendLine also
 * copies each logged line into a temporary buffer, and that buffer is sent back to the sender
 * through AppendServerLog.
 */
using System;
using Assets.Scripts.Core;
using Steamworks;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.UI;
using Network = uLink.Network;
using NetworkView = uLink.NetworkView;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPCMode = uLink.RPCMode;

/// <summary>
/// Console component that keeps the log history, parses commands, and serves and answers remote
/// admin commands through uLink RPCs.
/// </summary>
public class ConsoleManager : Singleton<ConsoleManager>, UnityEngine.EventSystems.IEventSystemHandler
{
    /// <summary>
    /// Sequence index of the next log line; AppendLine uses the current value and then increments
    /// it, so each appended line gets a distinct, increasing index.
    /// </summary>
    private int _headLineIndex;
    /// <summary>
    /// History of console lines, filled here by AppendLine; each entry's Data.Text holds one logged
    /// message.
    /// </summary>
    public HistoryBufferSeq<LogLine> LogLines = new HistoryBufferSeq<LogLine>();


    /// <summary>
    /// Collects output lines while an RCON command runs; cleared at the start of each RCON call and
    /// sent back to the caller at its end.
    /// </summary>
    private StringBuilder _tempCapture = new StringBuilder();
    /// <summary>
    /// True only while an RCON call is executing its command; while set, AppendLine mirrors every
    /// line into _tempCapture.
    /// </summary>
    private bool _tempCapturing = false;

    private void Start()
    {
        // Routes every Unity log message into the console. Command output reaches the history, and
        // the RCON capture, only through this subscription, because commands report with Debug.Log
        // rather than calling AppendLine.
        Application.logMessageReceived += CaptureLog;
    }

    /// <summary>
    /// Converts one Unity log event into a console line: warnings and errors are wrapped in
    /// rich-text color tags, exceptions record the stack trace in place of the message, and every
    /// other type (plain logs and asserts) is appended unchanged.
    /// </summary>
    private void CaptureLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Warning)
        {
            AppendLine("<color=yellow>" + condition + "</color>");
        }
        else if (type == LogType.Error)
        {
            AppendLine("<color=red>" + condition + "</color>");
        } else 
        if (type == LogType.Exception)
        {
            AppendLine(stackTrace);
        }
        else
        {
            AppendLine(condition);
        }
    }

    /// <summary>
    /// Public entry point for typed commands; any exception escaping ExecuteCommandRaw, including
    /// those some branches rethrow after printing usage, is logged here instead of reaching the
    /// caller.
    /// </summary>
    public void ExecuteCommand(string pCommand)
    {
        try
        {
            ExecuteCommandRaw(pCommand);
        }
        catch (Exception exc)
        {
            Debug.Log("Exception executing command: " + exc.Message + "\n" + exc.StackTrace);
        }
    }

    /// <summary>
    /// Dispatches on the first word of the trimmed command. Words come from the lowercased text, so
    /// command names are case-insensitive and most arguments arrive lowercased; branches that need
    /// original case or spacing read pCommand or splitList2 instead. Splitting is on single spaces,
    /// so repeated spaces yield empty words. Missing arguments usually surface as
    /// IndexOutOfRangeException, caught by the branch or by ExecuteCommand.
    /// </summary>
    private void ExecuteCommandRaw(String pCommand)
    {
        pCommand = pCommand.Trim();
        var pCommandText = pCommand.ToLower();

        // Split the string by space
        var splitList = pCommandText.Split(new[] {' '});
        // Same split on the original-case text, used where case must be kept, such as preference
        // keys.
        var splitList2 = pCommand.Split(new[] {' '});
        // Echoes the command through the Unity log, so it appears in the history and, during RCON,
        // as the first line of the captured reply.
        Debug.Log("> " + pCommand + "\n");

        if (splitList[0] == "connect")
        {
            try
            {
                // A colon after the first character splits host and port, e.g. 'connect
                // myhost:7777' connects to 'myhost' on 7777; without one the fixed port 12871 is
                // used. A missing host or non-numeric port throws and falls to the catch.
                if (splitList[1].IndexOf(':') > 0)
                {
                    var arr = splitList[1].Split(new[] {':'});
                    var port = int.Parse(arr[1]);
                    Singleton<GameManager>.Instance.Connect(arr[0], port);
                }
                else
                {
                    Singleton<GameManager>.Instance.Connect(splitList[1], 12871);
                }

            }
            catch
            {
                Debug.Log("Invalid format, host must be of the format 192.168.1.1:123");
            }
        }
        else if (splitList[0] == "addadmin")
        {
            try
            {
                // Convert.ToUInt64 throws on non-numeric or negative text, which the catch turns
                // into the usage hint.
                var id = Convert.ToUInt64(splitList[1]);
                Singleton<GameManager>.Instance.SetAdmin(new CSteamID(id));
                Debug.Log("Admin user added");

            }
            catch
            {
                Debug.Log("Invalid format, you must enter steamid64 (use playerid to query)");
            }
        }
        else if (splitList[0] == "ban")
        {
            try
            {
                // The ban is recorded before the kick, and the kick receives the id as its decimal
                // string.
                var id = Convert.ToUInt64(splitList[1]);
                Singleton<BanManager>.Instance.AddBan(id);
                Singleton<GameManager>.Instance.KickPlayer(id.ToString(), "Banned from server");
                Singleton<ChatManager>.Instance.AppendNotice("Player Banned", Color.red);
                Debug.Log("User banned " + id);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter steamid64 (use playerid to query)");
            }
        }
        else if (splitList[0] == "unban")
        {
            try
            {
                var id = Convert.ToUInt64(splitList[1]);
                // RemoveBan's result separates a removed entry from an id that was not banned.
                if (Singleton<BanManager>.Instance.RemoveBan(id))
                {
                    Debug.Log("User unbanned");
                }
                else
                {
                    Debug.Log("User not found");
                }
            }
            catch
            {
                Debug.Log("Invalid format, you must enter steamid64 (use playerid to query)");
            }
        }
        else if (splitList[0] == "testhost")
        {
            // Hosts on the fixed port with a fixed map argument and null for the parameter that
            // 'host' fills from its fourth word.
            Singleton<GameManager>.Instance.Host(12871, null, "zonetest");
        }
        else if (splitList[0] == "adminmessage")
        {
            if (Singleton<GameManager>.Instance.State == EGameState.Hosting)
            {
                // Substring(13) skips 'adminmessage' plus one space and keeps the rest in its
                // original case, e.g. 'adminmessage Restart soon' sends 'Restart soon'. Outside
                // hosting the command does nothing.
                Singleton<ChatManager>.Instance.AppendNotice(pCommand.Substring(13), Color.red);
            }
        }
        else if (splitList[0] == "find")
        {
            // Logs every mesh filter whose shared mesh is null, passing its GameObject as the log
            // context.
            MeshFilter[] meshes = FindObjectsOfType<MeshFilter>();
            foreach (var mesh in meshes)
            {
                if (mesh.sharedMesh == null)
                {
                    Debug.Log("Found missing mesh ", mesh.gameObject);
                }
            }
        }
        else if (splitList[0] == "host")
        {
            try
            {
                // Usage host <port> [map] [loadgame]: the third word goes to Host's last argument
                // and the fourth to its second, e.g. 'host 7777 mymap save1' calls Host(7777,
                // "save1", "mymap"); with only a port a fixed default map is used. Both names
                // arrive lowercased.
                var port = int.Parse(splitList[1]);
                if (splitList.Length > 3)
                {
                    Singleton<GameManager>.Instance.Host(port, splitList[3], splitList[2]);
                }
                else if (splitList.Length > 2)
                {
                    Singleton<GameManager>.Instance.Host(port, null, splitList[2]);
                }
                else if (splitList.Length == 2)
                {
                    Singleton<GameManager>.Instance.Host(port, null, "DiemensLand");
                }
                else
                {
                    Debug.Log("Invalid format. Expected: host <port> <map> <loadgame>");
                }
            }
            catch
            {
                Debug.Log("Invalid format. Expected: host <port> <map> <loadgame>");
            }
        }
        else if (splitList[0] == "stockvehicles")
        {
            // Server-only: for every four-wheel vehicle, each empty restricted slot is filled with
            // a full stack of the first registered item whose slot type matches the restriction;
            // slots already holding an item are left alone.
            if (Network.isServer)
            {
                VehicleController4Wheel[] vehicles = FindObjectsOfType<VehicleController4Wheel>();
                foreach (var vehicleController4Wheel in vehicles)
                {
                    RestrictedInventory inventory = vehicleController4Wheel.GetComponent<RestrictedInventory>();

                    foreach (var slotRestriction in inventory.Restrictions)
                    {
                        if (inventory.Items[slotRestriction.SlotNumber] == null)
                        {
                            // The pick follows the enumeration order of the item collection, and
                            // the slot stays empty when no item has that slot type.
                            var item = Singleton<GlobalItemManager>.Instance.GetItems().Values.FirstOrDefault(x => x.GetSlotType() == slotRestriction.SlotType);
                            if (item != null)
                            {
                                inventory.Items[slotRestriction.SlotNumber] = new ItemInstance(item, item.MaxStackSize);
                            }
                        }
                        // Invalidate runs once per restriction, whether or not the slot changed.
                        inventory.Invalidate(false);
                    }
                }
            }
        }
        else if (splitList[0] == "freezetime")
        {
            if (Network.isServer)
            {
                var dayLength = 86400;
                var time = Singleton<TimeManager>.Instance.GetCurrentGameTime();
                var percentThroughDay = time.DayPercentage;
                // Both phase lengths are set to a very large value and the offset to the current
                // day fraction times 86400, e.g. a DayPercentage of 0.5 gives 43200.
                Singleton<TimeManager>.Instance.DayLength = 9999999;
                Singleton<TimeManager>.Instance.NightLength = 9999999;
                Singleton<TimeManager>.Instance.InitialTimeOffset = percentThroughDay * dayLength;
            }
            else
            {
                Debug.LogError("SetTime must be executed on the server!");
            }
        }
        else if (splitList[0] == "setbiome")
        {
            // With no argument the search text is 'None'. The first EBiomePreset whose lowercased
            // name contains the text wins, so a short fragment picks whichever matching member
            // comes first; if nothing matches, FirstOrDefault yields the enum's zero value.
            var biomeString = splitList.Length == 1 ? "None" : splitList[1]; 
            // find biome with name
            var biome = Enum.GetValues(typeof(EBiomePreset)).Cast<EBiomePreset>().FirstOrDefault(x => x.ToString().ToLower().Contains(biomeString.ToLower()));
            if (BiomeManager.Instance != null)
            {
                BiomeManager.Instance.OverridePreset = biome;
                Debug.Log("Forcing biome " + biome.ToString());
            }
        }
        else if (splitList[0] == "settime")
        {
            if (splitList.Length == 0)
            {
                return;
            }
            // Game time can only be shifted on the server.
            if (!Network.isServer)
            {
                Debug.LogError("SetTime must be executed on the server!");
                return;
            }
           
            var dayLength = 86400;
            try
            {
                var timeF = float.Parse(splitList[1]);
                var time = Singleton<TimeManager>.Instance.GetCurrentGameTime();
                var currentPercent = time.DayPercentage;
                var offset = Singleton<TimeManager>.Instance.InitialTimeOffset;
                // Shifts the offset by the gap between target and current fraction in seconds:
                // current 0.25, target 0.5 and offset 1000 give (0.5 - 0.25) * 86400 + 1000 =
                // 22600. A target below the current fraction moves the offset back.
                var newOffset = ((timeF - currentPercent)*dayLength) + offset;
                Singleton<TimeManager>.Instance.InitialTimeOffset = newOffset;
            }
            catch
            {
                Debug.Log("format settime <percentage through the day(0.5)>");
            }
        }
        else if (splitList[0] == "lowlod")
        {
            var players = FindObjectsOfType<CharacterAnimationInputs>();
            // '1' selects low LOD and any other value high; only characters whose network view is
            // not locally owned are changed, so the local player keeps its setting.
            bool lowLod = splitList[1] == "1";
            players.Where(x => !x.networkView.isMine).ToList().ForEach(x => { x.UseLowLod = lowLod; });
            Debug.Log("Set " + (players.Length-1) + (" players to " + (lowLod ? "Low" : "High") + " lod"));
        }
        else if (splitList[0] == "autobackupinterval")
        {
            // Pattern shared by several config commands: with no argument the current value is
            // printed, otherwise the argument is parsed and stored, and a parse failure prints the
            // format.
            if ( splitList.Length == 1 )
            {
                Debug.Log("autobackupinterval = " + Singleton<GameManager>.Instance.ServerConfig.AutoBackupInterval );
            }
            else
            { 
                try
                {
                    var interv = float.Parse(splitList[1]);
                    Singleton<GameManager>.Instance.ServerConfig.AutoBackupInterval = interv;
                }
                catch
                {
                    Debug.Log("format: autobackupinterval <seconds>");
                }
            }
        }
        else if (splitList[0] == "combatlogtimeout")
        {
            if (splitList.Length == 1)
            {
                Debug.Log("combatlogtimeout = " + Singleton<GameManager>.Instance.ServerConfig.CombatLogTimeout);
            }
            else
            {
                try
                {
                    var interv = float.Parse(splitList[1]);
                    Singleton<GameManager>.Instance.ServerConfig.CombatLogTimeout = interv;
                }
                catch
                {
                    Debug.Log("format: combatlogtimeout <seconds>");
                }
            }
        }
        else if (splitList[0] == "expandpools")
        {
            try
            {
                var amount = int.Parse(splitList[1]);
                // ExpandPools calls into the pool before its first yield, so the expansion happens
                // inside StartCoroutine itself and the coroutine only ends a frame later.
                StartCoroutine(ExpandPools(amount));
            }
            catch (Exception exc)
            {
                Debug.Log("Must supply a number");
            }
        }
        else if (splitList[0] == "warmshaders")
        {
            Shader.WarmupAllShaders();
        }
        else if (splitList[0] == "dumpview")
        {
            try
            {
                var viewSubId = int.Parse(splitList[1]);
                Singleton<NetworkManager>.Instance.Logger.DumpView(viewSubId);
            }
            catch (Exception exc)
            {
                Debug.Log("Format: dumpview <viewsubid>");
                // Rethrows after the usage hint, so ExecuteCommand also logs the exception.
                throw;
            }
        }
        else if (splitList[0] == "g" && splitList[1] == "all")
        {
            var globalItemManager = FindObjectOfType<GlobalItemManager>();
            var numItems = globalItemManager.MaxStaticItemId();
            for (int i = 1; i <= numItems; ++i)
            {
                var item = globalItemManager.GetItem(i);
                if ( item == null) 
                    continue;
                globalItemManager.GiveItemClient(i, item.MaxStackSize);
            }

        }
        else if (splitList[0] == "g")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.ClientReady)
            {
                Debug.Log("Must be client connected to a server.");
                return;
            }
            try
            {
                // The count is parsed first, so a missing or non-numeric count stops before any
                // item is given. A numeric second word is an item id; anything else is a substring
                // matched against every item's lowercased name key, and all matches are given,
                // e.g. 'g wood 10' gives ten of each item whose name key contains 'wood'.
                var amt = int.Parse(splitList[2]);
                int itemId;
                if (!int.TryParse(splitList[1], out itemId))
                {
                    var items =
                        Singleton<GlobalItemManager>.Instance.GetItems()
                            .Where(x => x.Value.GetNameKey().ToLower().Contains(splitList[1]) && x.Value != null)
                            .ToList();
                    foreach (KeyValuePair<int, IItem> item in items)
                    {
                        FindObjectOfType<GlobalItemManager>().GiveItemClient(item.Key, amt);
                    }

                    if (items.Count == 0)
                    {
                        Debug.Log("No items found under the name " + splitList[1]);
                    }
                }
                else
                {
                    FindObjectOfType<GlobalItemManager>().GiveItemClient(itemId, amt);
                }
            }
            catch (Exception exc)
            {
                Debug.Log("Invalid format. Expceted: give <itemid / itemname> <count>");
                Debug.Log(exc.Message);
            }
        }
        else if (splitList[0] == "unloadassets")
        {
            Resources.UnloadUnusedAssets();
            // GC.GetTotalMemory reports managed bytes; integer division by 1024 twice truncates to
            // whole megabytes, e.g. 157286400 bytes prints 150.
            var amt = System.GC.GetTotalMemory(false);
            Debug.Log("Unloaded assets, current Mono memory allocated: " + (amt / 1024 / 1024) + "mb");
        }
        else if (splitList[0] == "queryport")
        {
            if (splitList.Length == 1)
            {
                Debug.Log("queryport = " + Singleton<GameManager>.Instance.ServerConfig.MasterServerPort);
            }
            else
            {
                try
                {
                    var port = int.Parse(splitList[1]);
                    Singleton<GameManager>.Instance.ServerConfig.MasterServerPort = port;
                }
                catch
                {
                    Debug.Log("format: queryport <port>");
                }
            }
        }
        else if (splitList[0] == "loadbalancerframebudget")
        {
            if (splitList.Length == 1)
            {
                Debug.Log("loadbalancerframebudget = " + Singleton<GameManager>.Instance.ServerConfig.FrameBudget);
            }
            else
            {
                try
                {
                    var budget = int.Parse(splitList[1]);
                    // The budget is clamped to 50..500, so 20 is stored as 50 and 900 as 500.
                    Singleton<GameManager>.Instance.ServerConfig.FrameBudget = Mathf.Clamp(budget, 50, 500);
                }
                catch
                {
                    Debug.Log("format: loadbalancerframebudget <budget>");
                }
            }
        }
        else if (splitList[0] == "itemlist")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.ClientReady)
            {
                Debug.Log("Must be client connected to a server.");
                return;
            }
            var items = Singleton<GlobalItemManager>.Instance.GetItems();
            // Items are listed in ascending id order, optionally filtered by a lowercased name-key
            // substring, and unique items are left out.
            var list = items.Values.OrderBy(x => x.ItemId).ToList();
            if (splitList.Length > 1)
            {
                list = list.Where(x => x.GetNameKey().ToLower().Contains(splitList[1])).ToList();
            }
            var logbuilder = new StringBuilder();
            foreach (var item in list)
            {
                if (item.IsUnique()) continue;
                logbuilder.Append(string.Format("{0} : {1}\n", item.ItemId, item.GetNameKey().CleanUp()));
            }

            Debug.Log(logbuilder.ToString());

        }
        else if (splitList[0] == "refreshai")
        {
            Singleton<GameManager>.Instance.RefreshAIClient();
        }
        else if (splitList[0] == "changeskin")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.ClientReady)
            {
                Debug.Log("Must be client connected to a server.");
                return;
            }
            if (splitList.Length > 1)
            {
                // Only the first argument is read as the skin index; a non-numeric value throws to
                // ExecuteCommand.
                var index = int.Parse(splitList[1]);
                Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<SkinChanger>().ChangeSkinOwner(index);
            }
        }
        else if (splitList[0] == "changebeard")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.ClientReady)
            {
                Debug.Log("Must be client connected to a server.");
                return;
            }
            // Needs two numeric arguments; with fewer the command does nothing.
            if (splitList.Length > 2)
            {
                var index = int.Parse(splitList[1]);
                var index2 = int.Parse(splitList[2]);
                Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<SkinChanger>().ChangeBeardOwner(index, index2);
            }
        }
        else if (splitList[0] == "maxplayers")
        {
            try
            {
                var amt = int.Parse(splitList[1]);
                // While hosting, the limit can be lowered but not raised above the running
                // server's connection limit; in every case it is capped at 60, so 'maxplayers 100'
                // stores 60.
                if (Singleton<GameManager>.Instance.State == EGameState.Hosting)
                {
                    if (Network.maxConnections < amt)
                    {
                        Debug.Log("Can't increase max players while a server is running");
                        return;
                    }
                }
                Singleton<GameManager>.Instance.ServerConfig.MaxPlayers = Math.Min(60, amt);
            }
            catch (Exception exc)
            {
                Debug.Log("Inavlid format");
                throw;
            }
        }
        else if (splitList[0] == "servername")
        {
            try
            {
                if (splitList.Length == 1)
                {
                    Debug.Log("Server name: " + Singleton<GameManager>.Instance.ServerConfig.GameName);
                    return;
                }
                // Substring(11) skips 'servername' plus a space, keeping the rest of the original
                // text, with its case and spaces, as the name.
                Singleton<GameManager>.Instance.ServerConfig.GameName = pCommand.Substring(11);
                Singleton<GameManager>.Instance.InvalidateServerConfig();
            }
            catch (Exception exc)
            {
                Debug.Log("Inavlid format");
                throw;
            }
        }
        else if (splitList[0] == "targetfps")
        {
            try
            {
                if (splitList.Length == 1)
                {
                    Debug.Log("Target fps: " + Singleton<GameManager>.Instance.ServerConfig.TargetFPS);
                    return;
                }
                Singleton<GameManager>.Instance.ServerConfig.TargetFPS = int.Parse(splitList[1]);
                Singleton<GameManager>.Instance.InvalidateServerConfig();
            }
            catch (Exception exc)
            {
                Debug.Log("Inavlid format");
                throw;
            }
        }
        else if (splitList[0] == "quit")
        {
            // No argument passes 0; one integer argument is passed through; any other word count
            // does nothing.
            if (splitList.Length == 1)
            {
                Singleton<GameManager>.Instance.Quit(0);
            }
            else if (splitList.Length == 2)
            {
                Singleton<GameManager>.Instance.Quit(int.Parse(splitList[1]));
            }
        }
        else if (splitList[0] == "cancelquit")
        {
            Singleton<GameManager>.Instance.CancelQuit();
        }
        else if (splitList[0] == "creativemode")
        {
            try
            {
                var mode = int.Parse(splitList[1]);
                // 0 disables creative mode and any other integer enables it; non-integers print
                // the usage.
                if (mode == 0)
                {
                    ConstructionItem.CreativeMode = false;
                }
                else
                {
                     ConstructionItem.CreativeMode = true;
                }
            }
            catch (Exception exc)
            {
                Debug.Log("creativemode <1/0>");
                
            }
        }
        else if (splitList[0] == "slack")
        {
            Singleton<GameManager>.Instance.EnableSlackNotifications = true;
        }
        else if (splitList[0] == "dumpbiome")
        {
            // Client-only: samples biome data at the focused player's horizontal position and logs
            // each biome, cast to EBiomePreset, with the weight at the same index.
            if (Network.isClient)
            {
                var player = Singleton<GameManager>.Instance.FocusedPlayer;
                if (player)
                {
                    var data = new BiomeCellData();
                    BiomeManager.Instance.FillGenerateBiomeData(player.transform.position.xz(), data);
                    for (int i = 0; i < data.Biome.Length; i++)
                    {
                        Debug.Log(string.Format("Biome: {0}\tWeight: {1}", (EBiomePreset)data.Biome[i], data.Weights[i]));
                    }
                }
            }
        }
        else if (splitList[0] == "serverstatus")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.ClientReady)
            {
                Debug.Log("Not connected to a server");
                return;
            }
            Singleton<GameManager>.Instance.RPC("GetServerStatus", RPCMode.Server);
        }
        else if (splitList[0] == "playerid")
        {
            Debug.Log(Singleton<GameManager>.Instance.LocalIdentifier.ToString());  
        }
        else if (splitList[0] == "rcon")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.ClientReady)
            {
                Debug.Log("Must be connect to a server");
                return;
            }
            // Sends everything after 'rcon ' in its original case to the server's RCON handler,
            // e.g. 'rcon kick 7656 cheating' sends 'kick 7656 cheating'; the captured output
            // returns through AppendServerLog.
            RPC("RCON", RPCMode.Server, pCommand.Substring(splitList[0].Length +1));
        }
        else if (splitList[0] == "kick")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.Hosting)
            {
                Debug.Log("Must be executed on the server");
                return;
            }
            // These two length checks only print hints and don't return; with too few words the
            // index or Substring below throws and the catch prints the format.
            if (splitList.Length == 1)
            {
                Debug.Log("kick <start of playerid> <reason>");
            }
            if (splitList.Length == 2)
            {
                Debug.Log("Must supply a reason");
            }
            try
            {
                // The reason is the original text after the command, the id prefix and the two
                // separating spaces: for 'kick 7656 Bad name' the offset is 4 + 4 + 2 = 10,
                // leaving 'Bad name'.
                Singleton<GameManager>.Instance.KickPlayer(splitList[1], pCommand.Substring(splitList[0].Length + splitList[1].Length + 2));
            }
            catch (Exception exception)
            {
                Debug.LogError("Parse failed! Expected format is:\n" + "kickplayer <statusindex> <reason>");
            }
        }
        else if (splitList[0] == "changelevel")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.ClientReady && Singleton<GameManager>.Instance.State != EGameState.Hosting)
            {
                Debug.Log("Not connected to a server");
                return;
            }
            Singleton<GameManager>.Instance.ChangeLevel(splitList[1]);
        }
        else if (splitList[0] == "teleport")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.ClientReady && Singleton<GameManager>.Instance.State != EGameState.Hosting)
            {
                Debug.Log("Not connected to a server");
                return;
            }
            if (splitList.Length != 3)
            {
                Debug.Log("invalid format: teleport <fromplayer> <toplayer>");
                return;
            }
            // The teleport is requested from the server by RPC with both player arguments as
            // typed, lowercased.
            Singleton<GameManager>.Instance.RPC("TeleportPlayer", RPCMode.Server, splitList[1], splitList[2]);
        }
        else if (splitList[0] == "saveserver")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.Hosting)
            {
                Debug.Log("Must be executed on the server");
                return;
            }
            if (splitList.Length > 1)
            {
                // With a name the save uses it; otherwise the name is 'autosave_' followed by the
                // configured map, e.g. map 'island' saves as 'autosave_island'.
                StartCoroutine(Singleton<GameSerializer>.Instance.SaveServer(splitList[1], true));
            }
            else
            {
                StartCoroutine(Singleton<GameSerializer>.Instance.SaveServer("autosave_" + Singleton<GameManager>.Instance.ServerConfig.Map, true));
            }
        }
        else if (splitList[0] == "destroyall")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.Hosting)
            {
                Debug.Log("Must be executed on the server");
                return;
            }
            if (splitList.Length != 2)
            {
                Debug.Log("Usage: destroyall <partialname>");
                return;
            }
            var objects = FindObjectsOfType<NetworkView>();
            int numDestroyed = 0;
            foreach (var networkView in objects)
            {
                // Inactive or disabled views are skipped; names are matched case-insensitively by
                // substring, so a short fragment can destroy many objects.
                if (networkView.isActiveAndEnabled == false)
                    continue;
                if (networkView.name.ToLower().Contains(splitList[1].ToLower()))
                {
                    Singleton<NetworkManager>.Instance.NetDestroy(networkView);
                    numDestroyed++;
                }
            }
            Debug.Log("Destroyed " + numDestroyed + " objects");
        }
        else if (splitList[0] == "kill")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.ClientReady)
            {
                Debug.Log("Not connected to a server");
                return;
            }
            Singleton<GameManager>.Instance.KillPlayerClient();
        }
        else if (splitList[0] == "loadserver")
        {
            if (Singleton<GameManager>.Instance.State != EGameState.Hosting)
            {
                Debug.Log("Must be executed on a server");
                return;
            }
            Singleton<GameManager>.Instance.LoadServer(splitList[1]);
        }
        else if (splitList[0] == "changename")
        {
            // Names of 3 to 13 characters inclusive pass the check but are only sent when
            // connected as a client; the name sent is the lowercased word.
            if (splitList[1].Length <= 13 && splitList[1].Length >= 3)
            {
                if (Singleton<GameManager>.Instance.State == EGameState.ClientReady)
                {
                    Singleton<GameManager>.Instance.ChangeNameClient(splitList[1]);
                }
            }
            else
            {
                Debug.LogError("Names must be between 3 and 13 characters");
            }
        }
        else if (splitList[0] == "spawn")
        {
            Singleton<NetworkManager>.Instance.SpawnPrefabClient(splitList[1]);
        }
        else if (splitList[0] == "debug")
        {
            // Exactly one argument, '1' or '0', is accepted.
            if (splitList.Length != 2)
            {
                Debug.Log("Invalid use of debug - format is `debug 1` or `debug 0`");
                return;
            }
            switch (splitList[1])
            {
                case "1":
                    Singleton<InstantDebug>.Instance.SetEnabled(true);
                    break;
                case "0":
                    Singleton<InstantDebug>.Instance.SetEnabled(false);
                    break;
                default:
                    Debug.Log("Invalid use of debug - format is `debug 1` or `debug 0`");
                    break;
            }
        }
        else if (splitList[0] == "playerlootmode")
        {
            if (splitList.Length != 2)
            {
                Debug.Log("Usage: playerlootmode <modenumber>");
                Debug.Log("0: Drop nothing");
                Debug.Log("1: Drop backpack contents only");
                Debug.Log("2: Drop backpack + random items depending on infamy level");
                Debug.Log("3: Everything");
                return;
            }
            // Maps the digits 0 to 3 onto the loot modes listed in the usage text.
            switch (splitList[1])
            {
                case "0":
                    Singleton<GameManager>.Instance.ServerConfig.PlayerLootMode = EServerPlayerLootMode.None;
                    break;
                case "1":
                    Singleton<GameManager>.Instance.ServerConfig.PlayerLootMode = EServerPlayerLootMode.BackpackOnly;
                    break;
                case "2":
                    Singleton<GameManager>.Instance.ServerConfig.PlayerLootMode = EServerPlayerLootMode.BackpackOnlyWithInfamy;
                    break;
                case "3":
                    Singleton<GameManager>.Instance.ServerConfig.PlayerLootMode = EServerPlayerLootMode.Everything;
                    break;
                default:
                    Debug.Log("Invalid use of playerlootmode - Usage: playerlootmode <modenumber>");
                    break;
            }
        }
        else if (splitList[0] == "deleteprefs")
        {
            PlayerPrefs.DeleteAll();
            Debug.Log("Deleted all player preferences.");
        }
        else if (splitList[0] == "deletepreference")
        {
            if (splitList.Length < 2)
            {
                Debug.LogError("Format Exception: expected deletepreference <key>");
                return;
            }
            // Rebuilds the key from the original-case words joined by single spaces, which
            // restores the text after the command exactly, even with repeated spaces because those
            // appear as empty words: 'deletepreference My  Key' yields 'My  Key'.
            var str = new StringBuilder(splitList2[1]);
            for (int i = 2; i < splitList2.Length; i++)
            {
                str.Append(" ");
                str.Append(splitList2[i]);
            }
            if (!PlayerPrefs.HasKey(str.ToString()))
            {
                Debug.LogError(string.Format("No key with name '{0}' found!", str));
                return;
            }

            PlayerPrefs.DeleteKey(str.ToString());
            Debug.Log(string.Format("Deleted key with name '{0}'", str));
        }
        else if (splitList[0] == "dumpleaks")
        {
 
            var builder = new StringBuilder();
            builder.AppendLine("Ref tracked behaviors: ");
            foreach (var registeredLeaker in LeakTracker.RegisteredLeakers)
            {
                // Each registered value is compiled and invoked on every dump, and its result is
                // printed beside the key.
                builder.AppendLine("\t" + registeredLeaker.Key.ToString() + " : "+ registeredLeaker.Value.Compile().Invoke());
            }
            builder.AppendLine("BitStream Counts: ");
            Singleton<NetworkManager>.Instance.BitStreamPool.DumpStreamLeaks(builder);
            builder.AppendLine("Generic Pools: ");
        
            Singleton<ClassInstancePool>.Instance.DumpPoolCounts(builder);
            Debug.Log(builder.ToString());
        } 
        else if (splitList[0] == "time")
        {
            // Does nothing when no TimeManager instance exists.
            if (TimeManager.HasInstance())
            {
                Debug.Log(TimeManager.Instance.GetCurrentGameTime().ToString());
            }
        }
        else if (splitList[0] == "spawncooldown")
        {
            try
            {
                // Respawn cooldown settings can only change when not hosting; both arguments are
                // required and parsed as floats.
                if (Singleton<GameManager>.Instance.GameState != EGameState.Hosting)
                {
                    Singleton<GameManager>.Instance.ServerConfig.RespawnTimeCooldownSpeed = float.Parse(splitList[1]);
                    Singleton<GameManager>.Instance.ServerConfig.RespawnTimeCooldownIncrement = float.Parse(splitList[2]);
                }
                else
                {
                    Debug.LogError("Cannot change respawn vars while hosting, please restart your server with these in the autoexec.cfg");
                }
            }
            catch (Exception exc)
            {
                Debug.LogError("Error! Expected: spawncooldown <cooldown speed> <cooldown increment>");
            }
        } else if (splitList[0] == "analytics")
        {
            try
            {
                if (UnityAnalyticsIntegration.HasInstance() && splitList.Length == 2)
                {
                    // '1' enables analytics and any other integer disables it; exactly one
                    // argument and an existing integration instance are required.
                    UnityAnalyticsIntegration.Instance.AnalyticsEnabled = int.Parse(splitList[1]) == 1;
                }
                else
                {
                    Debug.LogError("Error! Expected: analytics <0-1>");
                }
            }
            catch (Exception exc)
            {
                Debug.LogError("Error! Expected: analytics <0-1>");
            }
        }
        else
        {
            // Reports the lowercased first word.
            Debug.Log("Unknown command: " + splitList[0]);
        }
    }

    void OnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
    }


    IEnumerator ExpandPools(int amount)
    {
        Singleton<NetworkObjectPool>.Instance.ExpandPools(amount);
        yield return null;
    }

    /// <summary>
    /// Stores a line in the history slot for the current head index and advances the index. During
    /// RCON it also mirrors the line into the reply buffer prefixed 'SVR&gt;&gt;', normally after a
    /// newline; a line that is exactly '.' is appended without one, so it joins the previous line.
    /// </summary>
    public void AppendLine(string pCommand)
    {
        var history = LogLines.GetForSave(_headLineIndex++);
        history.Data.Text = pCommand;

        if (_tempCapturing)
        {
            _tempCapture.Append(pCommand == "." ? string.Empty : "\n");
            _tempCapture.Append("SVR>>" + pCommand);
        }
    }

    /// <summary>
    /// Receives an RCON reply; the server ignores it, and on clients the whole reply becomes a
    /// single history entry.
    /// </summary>
    [uLink.RPC]
    public void AppendServerLog(string log)
    {
        if (Network.isServer)
        {
            return;
        }
        AppendLine(log);
    }

    /// <summary>
    /// Server side of rcon. Requests from non-admin senders are dropped with no reply. The capture
    /// flag is set around ExecuteCommandRaw, so each log line the command produces, starting with
    /// its '&gt; ' echo, passes through CaptureLog and AppendLine into _tempCapture; an exception
    /// is added as text rather than escaping. The flag is cleared before the reply goes to the
    /// sender alone.
    /// </summary>
    [uLink.RPC]
    public void RCON(string command, NetworkMessageInfo info)
    {
        var identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
        if (!identity.IsAdmin)
        {
            return;
        }
        _tempCapture.Length = 0;
        _tempCapturing = true;
        try
        {
            ExecuteCommandRaw(command);
        }
        catch (Exception exc)
        {
            _tempCapture.AppendLine("Exception: " + exc.Message);
        }
        _tempCapturing = false;
        RPC("AppendServerLog", info.sender, _tempCapture.ToString());
    }

}
