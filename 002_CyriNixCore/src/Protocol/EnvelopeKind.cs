/*
 * Numbers every envelope type that peers exchange, grouped in blocks by feature. The blocks cover
 * pairing, clipboard, heartbeat, files, directory and handoff, agent messages, settings and
 * repository updates, group introductions, synced roots, peer forgetting and remote control.
 */
namespace CyriNix.Core.Protocol;

/// <summary>
/// Each member has an explicit value, so reordering or inserting members does not change any
/// existing number.
/// </summary>
public enum EnvelopeKind
{
    /// <summary>
    /// Unknown is 0, so an unset or default EnvelopeKind reads as Unknown.
    /// </summary>
    Unknown = 0,
    PairingRequest = 1,
    PairingResponse = 2,
    ClipboardItem = 10,
    ClipboardAck = 11,
    ClipboardManifest = 12,
    ClipboardChunk = 13,
    ClipboardDelete = 14,
    PingHeartbeat = 20,
    PongHeartbeat = 21,
    FileOffer = 30,
    FilePullRequest = 31,
    FileAccept = 32,
    FileReject = 33,
    FileChunk = 34,
    FileAck = 35,
    FileComplete = 36,
    FileCancel = 37,
    FileError = 38,
    DirListRequest = 40,
    DirListResponse = 41,
    /// <summary>
    /// Handoff and SyncDelete continue the 40 block after the directory listing kinds rather than
    /// opening a block of their own.
    /// </summary>
    HandoffPrepareRequest = 42,
    HandoffPrepareResponse = 43,
    SyncDelete = 44,
    AgentMessage = 50,
    AgentMessageAck = 51,
    PeerSettingsPatch = 60,
    PeerSettingsPatchResult = 61,
    AgentCapabilityQuery = 62,
    AgentCapabilityQueryResult = 63,
    RepositoryUpdateRequest = 64,
    RepositoryUpdateResult = 65,
    GroupPeerIntroduction = 70,
    GroupPeerIntroductionAck = 71,
    SyncedRootAttach = 80,
    SyncedRootAttachAck = 81,
    SyncedRootChange = 82,
    SyncedRootConfigure = 83,
    SyncedRootMappingChange = 84,
    SyncedRootReviewRequest = 85,
    SyncedRootReviewResponse = 86,
    PeerForget = 90,
    PeerForgetAck = 91,
    RemoteControlRequest = 100,
    RemoteControlResult = 101,
    RemoteControlPoll = 102
}
