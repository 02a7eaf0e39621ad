/*
 * Numbers each envelope type, grouping related kinds in blocks that start at multiples of ten;
 * later members in a block count up from its start.
 */
namespace CyriNix.Core.Protocol;

public enum EnvelopeKind
{
    Unknown = 0,

    // Pairing
    PairingRequest = 1,
    /// <summary>
    /// Unlisted values follow the previous member, so this is 2; inserting a member mid-block
    /// renumbers every later one.
    /// </summary>
    PairingResponse,

    // Clipboard
    ClipboardItem = 10,
    ClipboardAck,
    ClipboardManifest,
    ClipboardChunk,
    ClipboardDelete,

    // Heartbeat
    PingHeartbeat = 20,
    PongHeartbeat,

    // File transfer
    FileOffer = 30,
    FilePullRequest,
    FileAccept,
    FileReject,
    FileChunk,
    FileAck,
    FileComplete,
    FileCancel,
    /// <summary>
    /// Ends the file-transfer block at 38, below the next block start of 40.
    /// </summary>
    FileError,

    // Remote folder browsing
    DirListRequest = 40,
    DirListResponse,
    HandoffPrepareRequest,
    HandoffPrepareResponse,
    SyncDelete,
    AgentMessage = 50,
    AgentMessageAck,
    PeerSettingsPatch = 60,
    PeerSettingsPatchResult,
    AgentCapabilityQuery,
    AgentCapabilityQueryResult,
    RepositoryUpdateRequest,
    RepositoryUpdateResult,
    GroupPeerIntroduction = 70,
    GroupPeerIntroductionAck,

    SyncedRootAttach = 80,
    SyncedRootAttachAck,
    SyncedRootChange,
    SyncedRootConfigure,
    SyncedRootReviewedChange,
    SyncedRootReviewRequest,
    SyncedRootReviewResponse,
    PeerForget = 90,
}
