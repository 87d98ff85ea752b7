// Stand-in for Steamworks.NET: client API, callbacks and self-validating auth tickets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Steamworks
{
    public static class Packsize
    {
        public static bool Test()
        {
            return true;
        }
    }

    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }

    // One queue of posted callback data and the handlers registered for it; the client and the
    // game server each have one, drained by their RunCallbacks.
    internal sealed class CallbackPump
    {
        private readonly List<Delegate> _handlers = new List<Delegate>();
        private readonly Queue<Action> _pending = new Queue<Action>();

        public void Register(Delegate handler)
        {
            _handlers.Add(handler);
        }

        public void Post<T>(T data)
        {
            _pending.Enqueue(() =>
            {
                foreach (Callback<T>.DispatchDelegate handler in _handlers.OfType<Callback<T>.DispatchDelegate>().ToArray())
                {
                    handler(data);
                }
            });
        }

        public void Run()
        {
            int count = _pending.Count;
            for (int i = 0; i < count; i++)
            {
                _pending.Dequeue()();
            }
        }

        public void Clear()
        {
            _pending.Clear();
        }

        public void Close()
        {
            _pending.Clear();
            _handlers.Clear();
        }

        public static readonly CallbackPump Client = new CallbackPump();
        public static readonly CallbackPump Server = new CallbackPump();
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private Callback()
        {
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            CallbackPump.Client.Register(func);
            return new Callback<T>();
        }

        public static Callback<T> CreateGameServer(DispatchDelegate func)
        {
            CallbackPump.Server.Register(func);
            return new Callback<T>();
        }
    }

    public static class SteamAPI
    {
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        public static bool Init()
        {
            return true;
        }

        public static void RunCallbacks()
        {
            CallbackPump.Client.Run();
        }

        // The client's callbacks end with it; the next Init starts with none registered.
        public static void Shutdown()
        {
            CallbackPump.Client.Close();
        }

        /// <summary>Stand-in hook: posts data as if Steam sent it (e.g. a friend's join request).</summary>
        public static void PostCallback<T>(T data)
        {
            CallbackPump.Client.Post(data);
        }
    }

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }

    public static class SteamUser
    {
        /// <summary>The signed-in user's id: env var STEAM_USER_ID, else a fixed default.</summary>
        public static CSteamID GetSteamID()
        {
            string value = Environment.GetEnvironmentVariable("STEAM_USER_ID");
            return new CSteamID(ulong.TryParse(value, out ulong id) ? id : 76561197960265729UL);
        }

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            return AuthTickets.Issue(pTicket, cbMaxTicket, out pcbTicket, CallbackPump.Client);
        }

        // Tickets are checked by their signature alone, so cancelling has nothing to undo.
        public static void CancelAuthTicket(HAuthTicket hAuthTicket)
        {
        }
    }

    public static class SteamFriends
    {
        public static readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();

        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            RichPresence[pchKey] = pchValue;
            return true;
        }

        public static void ClearRichPresence()
        {
            RichPresence.Clear();
        }
    }

    // A ticket is the user's 64-bit id and the handle, then an HMAC-SHA256 of both under a key
    // fixed in this stand-in, so any process running it accepts tickets issued by any other.
    internal static class AuthTickets
    {
        private const int SignedLength = 12;
        private const int Length = SignedLength + 32;
        private static readonly byte[] Key = System.Text.Encoding.ASCII.GetBytes("steamworks-stand-in-ticket-key");
        private static uint _lastHandle;

        public static HAuthTicket Issue(byte[] buffer, int maxLength, out uint length, CallbackPump pump)
        {
            length = 0;
            if (buffer == null || maxLength < Length || buffer.Length < Length)
            {
                return HAuthTicket.Invalid;
            }
            HAuthTicket handle = new HAuthTicket(++_lastHandle);
            BitConverter.GetBytes(SteamUser.GetSteamID().m_SteamID).CopyTo(buffer, 0);
            BitConverter.GetBytes(handle.m_HAuthTicket).CopyTo(buffer, 8);
            HMACSHA256.HashData(Key, new ReadOnlySpan<byte>(buffer, 0, SignedLength)).CopyTo(buffer, SignedLength);
            length = Length;
            pump.Post(new GetAuthSessionTicketResponse_t { m_hAuthTicket = handle, m_eResult = EResult.k_EResultOK });
            return handle;
        }

        public static bool IsValid(byte[] ticket, int length, CSteamID steamId)
        {
            if (ticket == null || length != Length || ticket.Length < Length)
            {
                return false;
            }
            byte[] expected = HMACSHA256.HashData(Key, new ReadOnlySpan<byte>(ticket, 0, SignedLength));
            return CryptographicOperations.FixedTimeEquals(expected, new ReadOnlySpan<byte>(ticket, SignedLength, 32))
                && BitConverter.ToUInt64(ticket, 0) == steamId.m_SteamID;
        }
    }
}
