// Stand-in for Steamworks.NET: ids, handles, result codes and callback data.
using System.Text;

namespace Steamworks
{
    public record struct CSteamID(ulong m_SteamID)
    {
        public override string ToString() => m_SteamID.ToString();
    }

    public record struct HAuthTicket(uint m_HAuthTicket)
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);

        public override string ToString() => m_HAuthTicket.ToString();
    }

    public record struct AppId_t(uint m_AppId);

    /// <summary>
    /// Only k_EResultOK is defined here, while Steamworks.NET's EResult has many more codes.
    /// </summary>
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
