// Stand-in for Steamworks.NET: ids, handles, result codes and callback data.
using System;
using System.Text;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public bool Equals(CSteamID other)
        {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object obj)
        {
            return obj is CSteamID other && Equals(other);
        }

        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }

        public static bool operator ==(CSteamID a, CSteamID b)
        {
            return a.m_SteamID == b.m_SteamID;
        }

        public static bool operator !=(CSteamID a, CSteamID b)
        {
            return a.m_SteamID != b.m_SteamID;
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public struct HAuthTicket : IEquatable<HAuthTicket>
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);

        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }

        public bool Equals(HAuthTicket other)
        {
            return m_HAuthTicket == other.m_HAuthTicket;
        }

        public override bool Equals(object obj)
        {
            return obj is HAuthTicket other && Equals(other);
        }

        public override int GetHashCode()
        {
            return m_HAuthTicket.GetHashCode();
        }

        public static bool operator ==(HAuthTicket a, HAuthTicket b)
        {
            return a.m_HAuthTicket == b.m_HAuthTicket;
        }

        public static bool operator !=(HAuthTicket a, HAuthTicket b)
        {
            return a.m_HAuthTicket != b.m_HAuthTicket;
        }

        public override string ToString()
        {
            return m_HAuthTicket.ToString();
        }
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public enum EResult
    {
        k_EResultOK = 1
    }

    public enum EAuthSessionResponse
    {
        k_EAuthSessionResponseOK = 0
    }

    public enum EBeginAuthSessionResult
    {
        k_EBeginAuthSessionResultOK = 0,
        k_EBeginAuthSessionResultInvalidTicket = 1,
        k_EBeginAuthSessionResultDuplicateRequest = 2
    }

    public enum EServerMode
    {
        eServerModeAuthenticationAndSecure = 3
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    // Server-browser row data; the code only passes it through.
    public struct gameserveritem_t
    {
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public string m_rgchConnect;
    }

    public struct GameServerChangeRequested_t
    {
        public string m_rgchServer;
    }

    public struct SteamServersConnected_t
    {
    }

    public struct SteamServerConnectFailure_t
    {
        public EResult m_eResult;
    }

    public struct SteamServersDisconnected_t
    {
        public EResult m_eResult;
    }

    public struct GetAuthSessionTicketResponse_t
    {
        public HAuthTicket m_hAuthTicket;
        public EResult m_eResult;
    }

    public struct ValidateAuthTicketResponse_t
    {
        public CSteamID m_SteamID;
        public EAuthSessionResponse m_eAuthSessionResponse;
    }
}
