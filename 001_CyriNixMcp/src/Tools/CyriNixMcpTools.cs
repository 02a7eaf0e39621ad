/*
 * Exposes the CyriNix control channel to Model Context Protocol clients as a set of static tools.
 * Each method resolves a ControlChannelClient from the call's service provider, puts its
 * snake_case arguments into a request DTO or a URL, and returns the string produced by the
 * client's GetAsync or PostAsync task. The class has no fields, so nothing is kept between calls.
 * Everything that persists (transfers, the work ledger, the inbox, fan-out groups) lives behind
 * the control channel, linked by ids that one tool returns and another accepts. A typical flow is
 * discovery (list_peers, list_agent_capabilities), then an action that returns an id (pull_file,
 * send_file, assign_work, assign_work_fanout, send_message), then follow-up by that id
 * (get_transfer_status, wait_for_work, wait_for_group, poll_messages). Optional text arguments
 * default to empty strings and are mostly turned into null before sending, and optional arrays are
 * turned from null into empty arrays.
 */
using System.ComponentModel;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol.Server;
using CyriNix.Core.Control;

namespace CyriNix.Mcp.Tools;

/// <summary>
/// MCP tool implementations. Each tool is a thin pass-through: it uses the shared
/// <see cref="ControlChannelClient"/> to call the CyriNix service's HTTP control
/// channel and returns the response body.
/// </summary>
[McpServerToolType]
public static class CyriNixMcpTools
{
    /// <summary>
    /// Resolves the client again on every call instead of caching it in a static field, so its
    /// lifetime is whatever the DI container registered for it. GetRequiredService throws
    /// InvalidOperationException when no ControlChannelClient is registered, so on a host set up
    /// that way every tool fails in the same place.
    /// </summary>
    private static ControlChannelClient Client(IServiceProvider sp) =>
        sp.GetRequiredService<ControlChannelClient>();

    /// <summary>
    /// Tools marked ReadOnly = true tell MCP clients that the call changes nothing; the sending,
    /// pulling, assigning, cancelling and settings tools carry no such hint. The Description text
    /// is what the calling model reads. The tool names it mentions elsewhere match these snake_case
    /// method names. The fields it promises, such as deviceId and displayName, come from the
    /// /v1/peers response, not from this method.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "List the devices this machine is paired with via CyriNix. " +
        "Returns each peer's deviceId, displayName, platform, whether it's currently online, and whether it's trusted to serve files outside its shared folder. Use the deviceId or displayName as the 'peer' argument to other tools.")]
    public static Task<string> list_peers(IServiceProvider sp, CancellationToken ct = default) =>
        Client(sp).GetAsync("/v1/peers", ct);

    /// <summary>
    /// A GET with no arguments. The folders it returns belong to this device, which is why the
    /// description contrasts them with the peer-side folders that list_remote_files browses.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "List the folders THIS machine shares with paired devices. " +
        "Files inside these folders are auto-served; other paths require the peer to be trusted or a per-request approval on the other device.")]
    public static Task<string> list_shared_folders(IServiceProvider sp, CancellationToken ct = default) =>
        Client(sp).GetAsync("/v1/shared-folders", ct);

    /// <summary>
    /// A read-only GET of the saved sync configurations. The root_id values in its response are the
    /// input that set_file_sync_paused expects. The 'Connected' status wording comes from the
    /// route's setup state, not from any transfer progress computed here.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "List persistent file/folder sync configurations, their per-device destination folders, and current setup/conflict status. Connected means the peer accepted setup, not that every file has finished transferring.")]
    public static Task<string> list_file_sync(IServiceProvider sp, CancellationToken ct = default) =>
        Client(sp).GetAsync("/v1/file-sync", ct);

    /// <summary>
    /// Not marked ReadOnly because pausing changes stored state on this device. root_id and paused
    /// go straight into SetFileSyncPausedRequestDto without any check that the id exists, so an
    /// unknown id is answered only in the text the control channel returns.
    /// </summary>
    [McpServerTool, Description(
        "Pause or resume a saved file sync on this device, keeping all files and destination settings. A paused replica rejects remote updates, including after restart. Other devices continue syncing with each other. Use list_file_sync to obtain root_id.")]
    public static Task<string> set_file_sync_paused(
        IServiceProvider sp,
        string root_id,
        bool paused,
        CancellationToken ct = default) => Client(sp).PostAsync(
            "/v1/file-sync/pause", new SetFileSyncPausedRequestDto { RootId = root_id, Paused = paused }, ct);

    /// <summary>
    /// The dictionary is forwarded as received, keyed by peer name or id, so key matching and ~/
    /// expansion happen on the service and the receiving devices. For example, a map of Mac to
    /// ~/Projects/ClientA reaches the DTO unchanged. source_path is neither trimmed nor validated
    /// here.
    /// </summary>
    [McpServerTool, Description(
        "Keep a selected local file or folder in two-way sync across selected paired devices. destination_folders maps peer name/ID to its exact replica directory (for a single file, the containing directory). Paths may differ across Windows/Mac; ~/ expands on the receiver. Requires file trust on receivers and compatible CyriNix versions. New or edited groups wait for review in the native CyriNix dialog before files change. Reopen the selected item and choose Review copies to compare, merge, and start sync. Returns durable configuration and peer statuses; ongoing sync retries offline peers automatically. Use only when ongoing sync is requested.")]
    public static Task<string> configure_file_sync(
        IServiceProvider sp,
        [Description("Absolute path of the local file or folder to keep synced")] string source_path,
        [Description("Peer name/ID to destination directory, e.g. Mac: ~/Projects/ClientA, PC: C:\\Projects\\ClientA")]
        Dictionary<string, string> destination_folders,
        CancellationToken ct = default) => Client(sp).PostAsync(
            "/v1/file-sync", new ConfigureFileSyncRequestDto { SourcePath = source_path, DestinationFolders = destination_folders }, ct);

    /// <summary>
    /// Uses POST although the tool only reads, because peer and path travel in a DTO body rather
    /// than in the URL. path defaults to the empty string and, unlike most optional strings in this
    /// class, is not converted to null. The empty string is passed through as is; it is the value
    /// the description offers for listing the peer's shared roots.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "List a directory on a paired device. 'path' is either a swarm path — '<shared root name>/<relative path>' with forward slashes, e.g. 'CyriNix Shared/reports' — which works identically whether the peer is a Mac or a PC, or a native absolute path ON THAT DEVICE. Pass an empty string to list the device's shared-folder roots; each root entry carries its swarmPath (the name to use) and its native path. Every entry inside a shared root also returns swarmPath, so prefer that over building native paths. The remote device may deny native paths outside its shared folders unless this machine is trusted. Returns entries with name, isDirectory, sizeBytes, modifiedUtcMs, and swarmPath, plus the peer's platform.")]
    public static Task<string> list_remote_files(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Swarm path ('CyriNix Shared/sub') or native absolute path on the remote device; empty string for its shared roots")] string path = "",
        CancellationToken ct = default) =>
        Client(sp).PostAsync("/v1/remote/list", new RemoteListRequestDto { PeerDeviceId = peer, Path = path }, ct);

    /// <summary>
    /// local_dest stays an empty string when omitted instead of becoming null, so the empty value
    /// itself goes to /v1/pull. The transferId in the response is the key later passed to
    /// get_transfer_status and cancel_transfer.
    /// </summary>
    [McpServerTool, Description(
        "Pull a file FROM a paired device TO this machine. 'remote_path' is the file's swarm path ('CyriNix Shared/reports/q3.pdf' — OS-neutral, preferred) or its native absolute path on the other device; 'local_dest' is a folder on THIS machine to save into (empty = the default CyriNix downloads folder). Returns a transferId — poll get_transfer_status with it to watch progress. Large files stream in the background. If the path is outside the other device's shared folders, the other device may prompt its user to approve.")]
    public static Task<string> pull_file(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Swarm path or native absolute path of the file on the remote device")] string remote_path,
        [Description("Local folder to save into; empty for the default downloads folder")] string local_dest = "",
        CancellationToken ct = default) =>
        Client(sp).PostAsync("/v1/pull", new PullRequestDto { PeerDeviceId = peer, RemotePath = remote_path, LocalDest = local_dest }, ct);

    /// <summary>
    /// Only peer and local_path are sent. Whether the path is a file or a folder, and how a folder
    /// is split into a batch of per-file transfers, is decided behind /v1/send, not in this method.
    /// </summary>
    [McpServerTool, Description(
        "Send (push) a local file or folder FROM this machine TO a paired device. 'local_path' is the absolute path on this machine. A folder is sent as one batch: its structure lands intact under the peer's CyriNix downloads folder, the peer's user is asked to accept once for the whole batch, and 'transferIds' lists one transfer per file. Returns transferId (the first) and transferIds — poll get_transfer_status with them. The receiving device may prompt its user to accept if this machine isn't trusted there.")]
    public static Task<string> send_file(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Absolute path of the file or folder on this machine to send")] string local_path,
        CancellationToken ct = default) =>
        Client(sp).PostAsync("/v1/send", new SendRequestDto { PeerDeviceId = peer, LocalPath = local_path }, ct);

    /// <summary>
    /// handoff_name is normalized with IsNullOrWhiteSpace, so an empty string or a string of spaces
    /// becomes null, while any other text is sent untrimmed. The 'safe folder name' the parameter
    /// description asks for is not checked in this method.
    /// </summary>
    [McpServerTool, Description(
        "Send a local file FROM this machine directly into a paired device's Agent Handoff folder. Use this for agent-to-agent patch, log, and release-artifact handoffs. Trusted receiving peers accept without a prompt; untrusted peers still use the normal receive approval flow. Returns a transferId — poll get_transfer_status with it.")]
    public static Task<string> send_file_to_handoff(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Absolute path of the file on this machine to send")] string local_path,
        [Description("Optional safe folder name under the receiver's Agent Handoff folder")] string handoff_name = "",
        CancellationToken ct = default) =>
        Client(sp).PostAsync(
            "/v1/handoff/send",
            new SendHandoffRequestDto
            {
                PeerDeviceId = peer,
                LocalPath = local_path,
                HandoffName = string.IsNullOrWhiteSpace(handoff_name) ? null : handoff_name
            },
            ct);

    /// <summary>
    /// remote_paths is forwarded exactly as received, with no null-to-empty substitution, unlike
    /// the array parameters of the work tools. handoff_name follows the same blank-to-null rule as
    /// send_file_to_handoff.
    /// </summary>
    [McpServerTool, Description(
        "Ask a paired device to copy one or more files that are already on that device into its shared Agent Handoff folder, then return the shared folder path, SHA-256 hashes, and per-file status. Use this before pulling release artifacts from a peer. Files outside the peer's shared folders still require that this device be trusted or approved on the peer.")]
    public static Task<string> prepare_remote_handoff(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Absolute file paths ON THE PAIRED DEVICE to copy into its Agent Handoff folder")] string[] remote_paths,
        [Description("Optional safe folder name under the peer's Agent Handoff folder")] string handoff_name = "",
        CancellationToken ct = default) =>
        Client(sp).PostAsync(
            "/v1/remote/handoff",
            new PrepareRemoteHandoffRequestDto
            {
                PeerDeviceId = peer,
                RemotePaths = remote_paths,
                HandoffName = string.IsNullOrWhiteSpace(handoff_name) ? null : handoff_name
            },
            ct);

    /// <summary>
    /// Reads one transfer record with a GET whose route carries transfer_id. The state names listed
    /// in the description are values from the service's transfer records; this method only returns
    /// the response text.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "Get the current status of a transfer by its transferId (from pull_file or send_file): state (Offered/Transferring/Completed/Rejected/Failed/Canceled), percentComplete, bytes transferred, and the destination path once complete.")]
    public static Task<string> get_transfer_status(
        IServiceProvider sp,
        [Description("The transferId returned by pull_file or send_file")] string transfer_id,
        CancellationToken ct = default) =>
        Client(sp).GetAsync($"/v1/transfers/{transfer_id}", ct);

    /// <summary>
    /// A parameterless GET over every transfer the service reports. Use get_transfer_status when
    /// only one transferId matters.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "List all current and recent file transfers (incoming and outgoing) on this machine.")]
    public static Task<string> list_transfers(IServiceProvider sp, CancellationToken ct = default) =>
        Client(sp).GetAsync("/v1/transfers", ct);

    /// <summary>
    /// A parameterless GET. The peers, transfers, work items, inbox depth and bridge state in the
    /// result are all put together by /v1/activity; this method adds nothing to them.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "Show what CyriNix is doing right now: paired peers, active/recent transfers, active work items, inbox depth, and whether the local agent bridge is active.")]
    public static Task<string> live_activity(IServiceProvider sp, CancellationToken ct = default) =>
        Client(sp).GetAsync("/v1/activity", ct);

    /// <summary>
    /// Has the same shape as live_activity but targets /v1/diagnostics. The credential redaction
    /// and the promise not to drain messages in the description depend on that route, because this
    /// method only forwards its response.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "Show deeper local CyriNix diagnostics for agents: peer status, transfer/work ages, stale notes, agent bridge handler state, provider profiles with redacted credentials, command resolution, and working-directory checks. Does not drain messages.")]
    public static Task<string> diagnostics(IServiceProvider sp, CancellationToken ct = default) =>
        Client(sp).GetAsync("/v1/diagnostics", ct);

    /// <summary>
    /// Chooses between two routes by peer. A null, empty or whitespace peer sends GET
    /// /v1/agent-capabilities for this device. Any other value, e.g. "studio-mac", POSTs an
    /// AgentCapabilitiesRequestDto to /v1/remote/agent-capabilities. peer is not trimmed on the
    /// remote branch, so " mac" is sent with its leading space.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "List agent providers, models, execution modes, allowlisted jobs (with their script names), and the C# lane (csharp: availability, tiers, saved scripts) that CyriNix can run. The visibleSession object says whether this exact process can open/control the signed-in desktop, identifies its Windows session, and gives recovery steps when unavailable. Leave peer empty for this device, or pass a paired device id/name to query its current authenticated catalog. Paths and credentials remain local to the executing device. Call this before assign_work, assign_local_work, or run_csharp when choosing a lane.")]
    public static Task<string> list_agent_capabilities(
        IServiceProvider sp,
        [Description("Optional paired device id/name. Empty returns this device's catalog.")] string peer = "",
        CancellationToken ct = default) => string.IsNullOrWhiteSpace(peer)
            ? Client(sp).GetAsync("/v1/agent-capabilities", ct)
            : Client(sp).PostAsync("/v1/remote/agent-capabilities", new AgentCapabilitiesRequestDto { PeerDeviceId = peer }, ct);

    /// <summary>
    /// The transfer id is already in the route, so the POST body is an empty anonymous object that
    /// carries no fields.
    /// </summary>
    [McpServerTool, Description(
        "Cancel an in-flight transfer by its transferId.")]
    public static Task<string> cancel_transfer(
        IServiceProvider sp,
        [Description("The transferId to cancel")] string transfer_id,
        CancellationToken ct = default) =>
        Client(sp).PostAsync($"/v1/transfers/{transfer_id}/cancel", new { }, ct);

    /// <summary>
    /// conversation_id is tested with IsNullOrEmpty rather than the IsNullOrWhiteSpace used
    /// elsewhere. An empty string becomes null, but a string of spaces is sent unchanged as a
    /// conversation id. text is forwarded untouched, including empty text.
    /// </summary>
    [McpServerTool, Description(
        "Send a text message to the agent on a paired device, to coordinate work. If that device has its agent bridge enabled, the message summons its agent and its reply comes back to this device's inbox — poll for it with poll_messages using the returned conversationId. Returns { messageId, conversationId }.")]
    public static Task<string> send_message(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("The message text to send to the other device's agent")] string text,
        [Description("Optional conversationId to continue an existing exchange; omit to start a new one")] string conversation_id = "",
        CancellationToken ct = default) =>
        Client(sp).PostAsync(
            "/v1/messages/send",
            new SendMessageRequestDto
            {
                PeerDeviceId = peer,
                Text = text,
                ConversationId = string.IsNullOrEmpty(conversation_id) ? null : conversation_id
            },
            ct);

    /// <summary>
    /// The settings map is forwarded verbatim, so key names such as display-name and value formats
    /// are not checked here. A shared-folders value is itself a JSON array encoded inside a string,
    /// which keeps the map string-to-string. Which keys were applied or rejected is reported only
    /// in the returned text.
    /// </summary>
    [McpServerTool, Description(
        "Change ordinary settings on a paired CyriNix device. Pairing itself authorizes this. Pass a settings map using these keys: display-name, max-history-items, auto-delete-mode, shared-folders (a JSON string array), mcp-bridge-enabled, agent-bridge-enabled, default-agent-provider-id, default-agent-execution-mode. Provider commands, paths, models, and credentials are owned locally by the executing peer and cannot be changed over the LAN. Returns each setting the peer applied or rejected.")]
    public static Task<string> update_peer_settings(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Setting-name to value map. Boolean values may be true/false; shared-folders must be a JSON string array.")]
        Dictionary<string, string> settings,
        CancellationToken ct = default) =>
        Client(sp).PostAsync(
            "/v1/peer-settings",
            new PeerSettingsUpdateRequestDto { PeerDeviceId = peer, Settings = settings },
            ct);

    /// <summary>
    /// Only expected_commit is optional, and it becomes null when blank, so an omitted commit and a
    /// whitespace one look the same to the receiver. target_id and branch are forwarded exactly as
    /// given, which fits the description's demand for an exact allowlisted branch.
    /// </summary>
    [McpServerTool, Description(
        "Ask a paired peer to fast-forward one of that peer's explicitly configured, clean repository checkouts. The receiving peer must have allowlisted this sender and branch; it refuses dirty worktrees and never resets or stashes.")]
    public static Task<string> request_repository_update(
        IServiceProvider sp,
        [Description("The paired device id or display name")] string peer,
        [Description("The receiver-defined repository target id")] string target_id,
        [Description("An exact branch allowlisted on the receiver")] string branch,
        [Description("Optional expected final commit SHA")] string expected_commit = "",
        CancellationToken ct = default) =>
        Client(sp).PostAsync(
            "/v1/repository-updates/request",
            new RepositoryUpdateRequestDto
            {
                PeerDeviceId = peer,
                TargetId = target_id,
                Branch = branch,
                ExpectedCommit = string.IsNullOrWhiteSpace(expected_commit) ? null : expected_commit
            },
            ct);

    /// <summary>
    /// Maps every argument onto one AssignWorkRequestDto for /v1/work/assign. Optional strings
    /// become null when blank and null arrays become empty, so whitespace never reaches the service
    /// as a provider, model, job or script. The lane is not decided here: job, csharp_source and
    /// csharp_script are sent next to execution_mode, and the service applies the 'implied mode'
    /// rule. timeout_seconds and idle_timeout_seconds are sent unclamped, so 0 reaches the service
    /// as given. return_artifacts_to_requester is the only flag that defaults to true.
    /// </summary>
    [McpServerTool, Description(
        "Assign a structured work request to the agent on a paired device. Call list_agent_capabilities(peer) first, then select only a provider, model, execution mode, job, or C# script that peer advertises. The peer resolves its own paths and credentials. Delivery is durable: an unreachable peer delays the order instead of dropping it, and the peer reports received/queued/running/progress/blocked/launched/completed/failed back to this device's ledger. Follow up with wait_for_work(work_id) rather than polling. Three lanes: (1) 'job' — an allowlisted script from the peer's catalog: set 'job' (and job_arguments); deterministic, logged to the peer's Agent Handoff folder, no LLM involved. (2) 'csharp' — send a C# program in csharp_source (or name a saved one in csharp_script); the peer compiles and runs it in its bundled runner, streams output to Agent Handoff, and stages files the program announces with Swarm.Artifact(path). (3) an LLM agent (headless/visible/persistent) for open-ended goals. Setting 'job' or csharp_* implies the execution mode, so you cannot accidentally hand a build or a program to an LLM by leaving execution_mode blank. There is no arbitrary time limit: the peer runs the work while it produces output or uses CPU, and stops it once it has done neither for its watchdog window (idle_timeout_seconds, default 300s); pass timeout_seconds only when you want a hard deadline. Returns { workId, messageId, conversationId }.")]
    public static Task<string> assign_work(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Short title for the delegated work")] string title,
        [Description("Concrete goal the paired computer should accomplish")] string goal,
        [Description("Relevant context, constraints, source paths, commands to run, or background the remote agent needs")] string context = "",
        [Description("Success criteria the remote agent should satisfy before replying")] string[]? success_criteria = null,
        [Description("Artifacts the remote agent should create, update, or stage for handoff")] string[]? expected_artifacts = null,
        [Description("Optional safe folder name under the remote Agent Handoff folder for produced files")] string handoff_name = "",
        [Description("Optional provider id or display name from the peer's list_agent_capabilities result, such as codex, claude, gemini-cli, ollama, or an API profile")] string provider = "",
        [Description("Optional model from the selected peer provider's list_agent_capabilities result. The peer rejects models it did not advertise.")] string model = "",
        [Description("Optional execution mode for the remote device: default uses the peer's provider/default setting; headless runs a CLI/API and returns stdout; visible opens a visible app/session such as Codex only when list_agent_capabilities reports visibleSession.available=true (completion arrives later via the peer's complete_work); persistent uses a long-lived session such as Codex app-server when configured; job runs an allowlisted command from the peer's job catalog (implied by 'job'); csharp compiles and runs a C# program (implied by csharp_source or csharp_script)")] string execution_mode = "",
        [Description("The job id from the peer's list_agent_capabilities jobs list. Setting it selects the job lane.")] string job = "",
        [Description("Plain argv entries (never shell-parsed) for jobs that accept arguments and for C# programs (Swarm.Args / Main's args). For a repo-script-<checkout> job the first entry names the script in that checkout's CyriNix/jobs folder, e.g. ['build-mac'] or ['build-windows', 'win-arm64']")] string[]? job_arguments = null,
        [Description("C# program text to compile and run on the peer: top-level statements or a Main; Console output streams to the peer's Agent Handoff log and is returned as the result tail. A Swarm class is provided: Swarm.Args, Swarm.ArtifactDir, Swarm.Artifact(path) stages an output file for pull_file, Swarm.Progress(note) reports progress. Read-only tier (compute, read files, print) for any paired peer; read-write tier (write files, network) when this device is marked 'Always allow' on the peer. Never: processes, code loading, private reflection, native interop, registry, environment variables. Setting it selects the csharp lane.")] string csharp_source = "",
        [Description("Run a C# program saved on the peer by name (see the peer's list_agent_capabilities csharp.scripts). Setting it selects the csharp lane.")] string csharp_script = "",
        [Description("With csharp_source: save the program on the peer under this name (lowercase letters, digits, hyphens) so later calls can run it with csharp_script")] string csharp_save_as = "",
        [Description("Optional hard deadline in seconds. Omit or 0 for none: there is no arbitrary time limit, the peer runs the work while it keeps producing output or using CPU")] int timeout_seconds = 0,
        [Description("Optional watchdog window in seconds: the peer stops the work once it has printed nothing and used no CPU for this long. Omit to use the peer's default (300s). Lower it for work that should report often, raise it for a long quiet step")] int idle_timeout_seconds = 0,
        [Description("For deterministic job mode only: resume this exact work from the job's durable handoff checkpoint if the local CyriNix process restarts. The job must honor CYRINIX_RESTART_CHECKPOINT; this is never inferred from a script name.")] bool resume_after_restart = false,
        [Description("For job mode: return staged artifacts through CyriNix file transfer into this requester's Agent Handoff folder before marking the job complete.")] bool return_artifacts_to_requester = true,
        [Description("Optional conversationId to continue an existing exchange; omit to start a new one")] string conversation_id = "",
        [Description("When true, this device summons its own local agent with a follow-up order (same conversation) as soon as the remote work completes or fails, so the exchange continues even if this MCP session has ended")] bool continue_with_local_agent = false,
        CancellationToken ct = default) =>
        Client(sp).PostAsync(
            "/v1/work/assign",
            new AssignWorkRequestDto
            {
                PeerDeviceId = peer,
                Title = title,
                Goal = goal,
                Context = string.IsNullOrWhiteSpace(context) ? null : context,
                SuccessCriteria = success_criteria ?? [],
                ExpectedArtifacts = expected_artifacts ?? [],
                HandoffName = string.IsNullOrWhiteSpace(handoff_name) ? null : handoff_name,
                Provider = string.IsNullOrWhiteSpace(provider) ? null : provider,
                Model = string.IsNullOrWhiteSpace(model) ? null : model,
                ExecutionMode = string.IsNullOrWhiteSpace(execution_mode) ? null : execution_mode,
                Job = string.IsNullOrWhiteSpace(job) ? null : job,
                JobArguments = job_arguments ?? [],
                CSharpSource = string.IsNullOrWhiteSpace(csharp_source) ? null : csharp_source,
                CSharpScript = string.IsNullOrWhiteSpace(csharp_script) ? null : csharp_script,
                CSharpSaveAs = string.IsNullOrWhiteSpace(csharp_save_as) ? null : csharp_save_as,
                TimeoutSeconds = timeout_seconds,
                IdleTimeoutSeconds = idle_timeout_seconds,
                ResumeAfterRestart = resume_after_restart,
                ReturnArtifactsToRequester = return_artifacts_to_requester,
                ConversationId = string.IsNullOrWhiteSpace(conversation_id) ? null : conversation_id,
                ContinueWithLocalAgent = continue_with_local_agent
            },
            ct);

    /// <summary>
    /// A shorthand for assign_work that always sets ExecutionMode to "csharp" and can also take the
    /// local route. It does not set provider, model, context, conversation or the restart and
    /// artifact-return flags, so those keep AssignWorkRequestDto's initial values.
    /// </summary>
    [McpServerTool, Description(
        "Compile and run a C# program on a paired device, or on this device with peer = 'local'. Shorthand for assign_work in the csharp lane: pass the program in 'source' (top-level statements or a Main) or a saved script's name in 'script'; 'arguments' become Swarm.Args / Main's args; 'save_as' stores the program on that device for later runs by name. The device compiles it in its bundled runner process, streams Console output to its Agent Handoff log, and stages files announced with Swarm.Artifact(path) so you can pull_file them by swarm path. Read-only tier (compute, read files, print) for any paired peer; read-write (write files, network) only where this device is marked 'Always allow'. Blocked outright: processes, code loading, private reflection, native interop, registry, environment. Returns { workId, ... }; follow with wait_for_work(work_id), whose lastReplyText carries the exit code, log path, artifacts, and output tail.")]
    public static Task<string> run_csharp(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName, or 'local' to run on this device")] string peer,
        [Description("Short title for the work ledger")] string title,
        [Description("C# program text; leave empty when running a saved script")] string source = "",
        [Description("Name of a script saved on that device (list_agent_capabilities csharp.scripts)")] string script = "",
        [Description("Plain arguments for the program (Swarm.Args)")] string[]? arguments = null,
        [Description("Save 'source' on that device under this name for later runs")] string save_as = "",
        [Description("Optional safe folder name under the device's Agent Handoff folder for the log and artifacts")] string handoff_name = "",
        [Description("Optional hard deadline in seconds; omit or 0 for none")] int timeout_seconds = 0,
        [Description("Optional watchdog window in seconds: stop the program once it has printed nothing and used no CPU for this long (default 300)")] int idle_timeout_seconds = 0,
        CancellationToken ct = default)
    {
        // Title falls back to "Run C#" when blank. Goal is derived from script: with script
        // "inventory" it reads "Run the saved C# script 'inventory'."; otherwise the
        // attached-program sentence is used, even when source is empty too. If both source and
        // script are given, both fields are sent and the goal names the script. arguments goes
        // into JobArguments, the same field assign_work uses for job_arguments.
        var request = new AssignWorkRequestDto
        {
            PeerDeviceId = peer,
            Title = string.IsNullOrWhiteSpace(title) ? "Run C#" : title,
            Goal = string.IsNullOrWhiteSpace(script)
                ? "Compile and run the attached C# program."
                : $"Run the saved C# script '{script}'.",
            HandoffName = string.IsNullOrWhiteSpace(handoff_name) ? null : handoff_name,
            ExecutionMode = "csharp",
            JobArguments = arguments ?? [],
            CSharpSource = string.IsNullOrWhiteSpace(source) ? null : source,
            CSharpScript = string.IsNullOrWhiteSpace(script) ? null : script,
            CSharpSaveAs = string.IsNullOrWhiteSpace(save_as) ? null : save_as,
            TimeoutSeconds = timeout_seconds,
            IdleTimeoutSeconds = idle_timeout_seconds
        };
        // The call is local when peer is null, empty or whitespace, or equals "local" after
        // trimming, ignoring case. For example, " Local " and "" both select the local route,
        // while "localhost" does not. The whitespace test runs first and short-circuits, so Trim
        // is never called on null.
        bool local = string.IsNullOrWhiteSpace(peer)
            || string.Equals(peer.Trim(), "local", StringComparison.OrdinalIgnoreCase);
        // Both routes receive the same DTO. On the local route PeerDeviceId still holds the raw
        // peer text, such as "local" or an empty string.
        return Client(sp).PostAsync(local ? "/v1/work/local" : "/v1/work/assign", request, ct);
    }

    /// <summary>
    /// Unlike assign_work, the items are forwarded as supplied, with no blank-to-null conversion
    /// inside each one, so every AssignWorkRequestDto carries whatever values the caller's JSON
    /// produced. A null items array becomes empty and a blank group_id becomes null. The groupId in
    /// the response is the value wait_for_group needs.
    /// </summary>
    [McpServerTool, Description(
        "Give one directive to several paired devices at once. Each item is an ordinary assign_work payload (peerDeviceId, title, goal, executionMode, job, jobArguments, csharpSource, csharpScript, csharpSaveAs, provider, model, context, handoffName, continueWithLocalAgent); naming a job or supplying C# implies the execution mode. All items are assigned immediately and share a groupId; follow the group with wait_for_group. Typical use: fan out 'job' builds to the x64 PC, the ARM64 PC, and the Mac in one call, then pull each device's artifacts by swarm path when the group is terminal; or run the same C# program on every device to inventory or check them.")]
    public static Task<string> assign_work_fanout(
        IServiceProvider sp,
        [Description("The orders to send, one per device")] AssignWorkRequestDto[] items,
        [Description("Optional group id to reuse; omit to create one")] string group_id = "",
        CancellationToken ct = default) =>
        Client(sp).PostAsync(
            "/v1/work/fanout",
            new FanoutWorkRequestDto
            {
                GroupId = string.IsNullOrWhiteSpace(group_id) ? null : group_id,
                Items = items ?? []
            },
            ct);

    /// <summary>
    /// A read-only long poll on one fan-out group. group_id is escaped with Uri.EscapeDataString so
    /// that an id containing '/' or '?' stays a single path segment. since is copied into the query
    /// string as a number, and 0 is its default.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "Wait for a fan-out group (from assign_work_fanout) to change. Blocks up to timeout_seconds (max 110) and returns every member's status, allTerminal, anyFailed, anyBlockedOrStale, the group's updatedUtcMs (pass it back as 'since'), and every artifact reported so far prefixed with the peer name. Loop until allTerminal.")]
    public static Task<string> wait_for_group(
        IServiceProvider sp,
        [Description("The groupId returned by assign_work_fanout")] string group_id,
        [Description("Seconds to wait for a change, 1-110 (default 60)")] int timeout_seconds = 60,
        [Description("The group's updatedUtcMs from the last result, or 0")] long since = 0,
        CancellationToken ct = default)
    {
        // Clamps the requested wait into the range 1 to 110. For example, 0 or a negative value
        // becomes 1, 300 becomes 110 and 60 passes through, so the query never asks for more than
        // the documented maximum.
        int wait = Math.Clamp(timeout_seconds, 1, 110);
        // The HTTP timeout is the clamped wait plus 20 seconds; 110 gives 130, and the default 60
        // gives 80. This keeps the client from giving up while the server is still holding the
        // long poll open for its full window.
        return Client(sp).GetAsync(
            $"/v1/work/group/{Uri.EscapeDataString(group_id)}/wait?timeout={wait}&since={since}",
            timeout: TimeSpan.FromSeconds(wait + 20),
            ct: ct);
    }

    /// <summary>
    /// Has the same long-poll shape as wait_for_group but for a single work item. The statuses
    /// named in the description (Stale, Blocked, Launched, isTerminal) come from the work ledger
    /// behind the route, not from this method.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "Wait for a work item to change instead of polling. Blocks up to timeout_seconds (max 110) and returns the work item as soon as its status or last update changes, or immediately if it is already terminal. Pass 'since' = the updatedUtcMs you last saw to skip changes you already know about. Use after assign_work / assign_local_work; loop until isTerminal is true. A Stale status means the peer stopped heartbeating; Blocked means it needs input; Launched means a visible session is open and will complete later.")]
    public static Task<string> wait_for_work(
        IServiceProvider sp,
        [Description("The workId returned by assign_work, assign_local_work, or list_work")] string work_id,
        [Description("Seconds to wait for a change, 1-110 (default 60)")] int timeout_seconds = 60,
        [Description("The updatedUtcMs from the last work status you saw, or 0")] long since = 0,
        CancellationToken ct = default)
    {
        // The same clamp as wait_for_group: a timeout_seconds of 5 stays 5, 0 becomes 1 and 500
        // becomes 110.
        int wait = Math.Clamp(timeout_seconds, 1, 110);
        // The work id is escaped so that it fills exactly one path segment before /wait. The
        // client timeout of wait plus 20 seconds, e.g. 130 for a clamped 110, outlasts the
        // server-side wait.
        return Client(sp).GetAsync(
            $"/v1/work/{Uri.EscapeDataString(work_id)}/wait?timeout={wait}&since={since}",
            timeout: TimeSpan.FromSeconds(wait + 20),
            ct: ct);
    }

    /// <summary>
    /// status is forwarded without validation, so values other than progress, running or blocked
    /// reach the service unchanged. progress_percent stays null when omitted, which keeps "no
    /// figure" apart from 0. A null artifacts array becomes empty. The escaped work id picks the
    /// ledger entry through the route.
    /// </summary>
    [McpServerTool, Description(
        "Report progress on work THIS device is executing (an inbound order from a peer, or local work). Use the work id from your prompt or the CYRINIX_WORK_ID environment variable. status: 'progress' (default), 'running', or 'blocked' when you need something from the caller. The report updates the local ledger, renews the running lease, and is forwarded to the device that assigned the work.")]
    public static Task<string> report_work_progress(
        IServiceProvider sp,
        [Description("The work id you are executing")] string work_id,
        [Description("What you did or what you need")] string note,
        [Description("'progress', 'running', or 'blocked'")] string status = "progress",
        [Description("Optional 0-100")] int? progress_percent = null,
        [Description("Optional artifact paths produced so far (native paths or swarm paths such as 'Agent Handoff/<folder>/<file>')")] string[]? artifacts = null,
        CancellationToken ct = default) =>
        Client(sp).PostAsync(
            $"/v1/work/{Uri.EscapeDataString(work_id)}/progress",
            new WorkProgressRequestDto
            {
                Status = status,
                Note = note,
                ProgressPercent = progress_percent,
                Artifacts = artifacts ?? []
            },
            ct);

    /// <summary>
    /// success defaults to true, so a caller reporting a failure must pass false explicitly. The
    /// rule that the first completion wins is applied by the service; this method posts every call
    /// it receives. A null artifacts array is sent as empty.
    /// </summary>
    [McpServerTool, Description(
        "Mark work THIS device is executing as finished (an inbound order from a peer, or local work) and send the result to the device that assigned it. Required for visible sessions, which CyriNix cannot observe; recommended for headless work too so the caller gets a structured result. Set success=false to report a failure. The first completion wins; later handler output is ignored.")]
    public static Task<string> complete_work(
        IServiceProvider sp,
        [Description("The work id you are executing")] string work_id,
        [Description("Result summary the caller should read: what was done, what remains, where the artifacts are")] string summary,
        [Description("False when the work failed or could not be finished")] bool success = true,
        [Description("Artifact paths the caller can pull (native paths or swarm paths such as 'Agent Handoff/<folder>/<file>')")] string[]? artifacts = null,
        CancellationToken ct = default) =>
        Client(sp).PostAsync(
            $"/v1/work/{Uri.EscapeDataString(work_id)}/complete",
            new CompleteWorkRequestDto
            {
                Success = success,
                Summary = summary,
                Artifacts = artifacts ?? []
            },
            ct);

    /// <summary>
    /// Posts to /v1/work/local without setting PeerDeviceId, so the target is this device.
    /// ResumeAfterRestart, ReturnArtifactsToRequester and ContinueWithLocalAgent are not set and
    /// keep the DTO's initial values. Every other optional argument gets the same blank-to-null and
    /// null-to-empty conversion as in assign_work.
    /// </summary>
    [McpServerTool, Description(
        "Assign work to another agent provider managed by CyriNix on THIS device. Use this when Codex should delegate to Claude, Ollama, or another locally advertised provider for implementation, critique, or independent verification. Call list_agent_capabilities first; the operation runs asynchronously and returns a workId for get_work_status.")]
    public static Task<string> assign_local_work(
        IServiceProvider sp,
        [Description("Short title for the delegated local work")] string title,
        [Description("Concrete goal for the selected local agent")] string goal,
        [Description("Relevant context, constraints, source paths, or verification instructions")] string context = "",
        [Description("Success criteria the selected local agent should satisfy")] string[]? success_criteria = null,
        [Description("Artifacts the selected local agent should create or inspect")] string[]? expected_artifacts = null,
        [Description("Optional safe folder name under the local Agent Handoff folder for produced files")] string handoff_name = "",
        [Description("Optional provider id/name from list_agent_capabilities")] string provider = "",
        [Description("Optional advertised model for the selected provider")] string model = "",
        [Description("Optional execution mode: default, headless, visible, persistent, job (implied by 'job'), or csharp (implied by csharp_source/csharp_script)")] string execution_mode = "",
        [Description("Optional conversationId to continue an existing local provider exchange")] string conversation_id = "",
        [Description("Run one of this device's own allowlisted jobs (list_agent_capabilities jobs) instead of an LLM")] string job = "",
        [Description("Plain argv entries for the job or C# program")] string[]? job_arguments = null,
        [Description("C# program text to compile and run on this device (see assign_work.csharp_source)")] string csharp_source = "",
        [Description("Name of a C# script saved on this device")] string csharp_script = "",
        [Description("With csharp_source: save it on this device under this name")] string csharp_save_as = "",
        [Description("Optional hard deadline in seconds; omit or 0 for none")] int timeout_seconds = 0,
        [Description("Optional watchdog window in seconds with no output and no CPU (default 300)")] int idle_timeout_seconds = 0,
        CancellationToken ct = default) =>
        Client(sp).PostAsync(
            "/v1/work/local",
            new AssignWorkRequestDto
            {
                Title = title,
                Goal = goal,
                Context = string.IsNullOrWhiteSpace(context) ? null : context,
                SuccessCriteria = success_criteria ?? [],
                ExpectedArtifacts = expected_artifacts ?? [],
                HandoffName = string.IsNullOrWhiteSpace(handoff_name) ? null : handoff_name,
                Provider = string.IsNullOrWhiteSpace(provider) ? null : provider,
                Model = string.IsNullOrWhiteSpace(model) ? null : model,
                ExecutionMode = string.IsNullOrWhiteSpace(execution_mode) ? null : execution_mode,
                Job = string.IsNullOrWhiteSpace(job) ? null : job,
                JobArguments = job_arguments ?? [],
                CSharpSource = string.IsNullOrWhiteSpace(csharp_source) ? null : csharp_source,
                CSharpScript = string.IsNullOrWhiteSpace(csharp_script) ? null : csharp_script,
                CSharpSaveAs = string.IsNullOrWhiteSpace(csharp_save_as) ? null : csharp_save_as,
                TimeoutSeconds = timeout_seconds,
                IdleTimeoutSeconds = idle_timeout_seconds,
                ConversationId = string.IsNullOrWhiteSpace(conversation_id) ? null : conversation_id
            },
            ct);

    /// <summary>
    /// A parameterless GET over the whole work ledger. The work ids it returns are the input for
    /// get_work_status, wait_for_work and cancel_work.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "List assigned and received swarm work items from this machine's persistent audit ledger, including status, peer, title, timestamps, reply/error snippets, and message/conversation ids.")]
    public static Task<string> list_work(IServiceProvider sp, CancellationToken ct = default) =>
        Client(sp).GetAsync("/v1/work", ct);

    /// <summary>
    /// A single non-blocking read of one ledger entry, with the id escaped into one path segment.
    /// wait_for_work is the blocking counterpart that takes the same id.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "Get one swarm work item from the persistent audit ledger by workId, including request contents, current status, reply/error text, and artifact expectations.")]
    public static Task<string> get_work_status(
        IServiceProvider sp,
        [Description("The workId returned by assign_work or list_work")] string work_id,
        CancellationToken ct = default) =>
        Client(sp).GetAsync($"/v1/work/{Uri.EscapeDataString(work_id)}", ct);

    /// <summary>
    /// Posts an empty anonymous body to the cancel route of the escaped work id. Whether the stop
    /// happens locally or is forwarded to a peer is decided behind that route, and the updated row
    /// comes back as the result text.
    /// </summary>
    [McpServerTool, Description(
        "Stop a work item by its workId, wherever it is running. Work this device is executing is stopped and its process tree killed; work assigned to a paired device asks that device to stop it, so the ledger and the machine agree. A peer running an older CyriNix cannot be told to stop and the ledger note says so. Returns the updated work row.")]
    public static Task<string> cancel_work(
        IServiceProvider sp,
        [Description("The workId returned by assign_work or list_work")] string work_id,
        CancellationToken ct = default) =>
        Client(sp).PostAsync($"/v1/work/{Uri.EscapeDataString(work_id)}/cancel", new { }, ct);

    /// <summary>
    /// A parameterless GET to the inbox route. Replies to send_message and results of assign_work
    /// are matched to their requests through the conversationId and correlationId fields in the
    /// returned array, not by anything this method does.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description(
        "Poll for messages received from paired devices' agents since the last poll (this DRAINS the inbox — each message is returned once; the inbox is persistent, so messages that arrived while nothing was polling are still here). Returns an array with peerDisplayName, text, conversationId, correlationId, and isReply. Replies to your send_message calls and final results of assign_work arrive here. For work items prefer wait_for_work(work_id), which blocks until something changes instead of spinning.")]
    public static Task<string> poll_messages(IServiceProvider sp, CancellationToken ct = default) =>
        Client(sp).GetAsync("/v1/messages/inbox", ct);
}
