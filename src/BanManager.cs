/*
 * Keeps two sets of banned 64-bit ids: a local set read from and written back to banlist.txt in
 * the working directory, and a global set refilled from the master server every 120 seconds. Start
 * must run before IsBanned, since it creates the global set and loads the local one. Adding or
 * removing a local ban rewrites the whole file; the global set lives only in memory.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

public class BanManager : Singleton<BanManager>
{
    private HashSet<ulong> _bans;
    private HashSet<ulong> _globalBans;

    public BanManager() {
    }

    public void Start()
    {
        this._globalBans = new HashSet<ulong>();
        this.Load();
        this.StartCoroutine(this.UpdateGlobalBans());
    }

    private IEnumerator UpdateGlobalBans() {
        while (true) {
            var req = new MasterServerInterface.ReqGetOfficialServers();
            yield return StartCoroutine(MasterServerInterface.GetGlobalBanlist(req));
            if (!req.Success) {
                UnityEngine.Debug.LogError("Failed to fetch global ban list!");
                // A failed fetch ends the coroutine, so the global set keeps its last contents and
                // is not fetched again.
                yield break;
            }

            this._globalBans.Clear();
            string[] addresses = req.ServerList.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < addresses.Length; i++) {
                try {
                    // Entries that do not parse as ulong are dropped without a message.
                    this._globalBans.Add(ulong.Parse(addresses[i]));
                } catch (System.Exception) { }
            }

            yield return new WaitForSeconds(120f);
        }
    }

    public void Load()
    {
        this._bans = new HashSet<ulong>();
        if (File.Exists("banlist.txt"))
        {
            var sr = new StreamReader("banlist.txt");
            while (!sr.EndOfStream)
            {
                var line = sr.ReadLine();
                ulong sid;
                // Blank or non-numeric lines are skipped, so a hand-edited file still loads.
                if (ulong.TryParse(line, out sid))
                {
                    this._bans.Add(sid);
                }
            }
            sr.Close();
        }
    }

    public void Save()
    {
        File.WriteAllLines("banlist.txt", this._bans.Select(x => x.ToString()).ToArray());
    }

    public bool IsBanned(ulong steamId) {
        return this._bans.Contains(steamId) || this._globalBans.Contains(steamId);
    }

    internal void AddBan(ulong guid)
    {
        this._bans.Add(guid);
        this.Save();
    }

    internal bool RemoveBan(ulong guid)
    {
        bool removed = this._bans.Remove(guid);
        // Save runs only when the id was present, so removing an unknown id leaves the file
        // untouched.
        if (removed)
        {
            this.Save();
        }
        return removed;
    }
}
