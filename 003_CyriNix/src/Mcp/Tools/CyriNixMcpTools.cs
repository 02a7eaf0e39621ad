/*
 * Exposes the desktop app's local control channel to agents as tools, one static method per tool.
 * Each method gets the ControlChannelClient from the service provider that the tool host passes
 * in. It maps its snake_case arguments onto a request object or a route, then makes a single GET
 * or POST and returns the resulting string to the agent unchanged. Blank optional strings become
 * null and absent arrays become empty arrays before sending, so the app sees one shape for "not
 * given". The long-wait and wake calls pass a longer client timeout so the client keeps waiting
 * past the app's own wait.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Net.Http.Json;
using ModelContextProtocol.Server;
using CyriNix.Core.Control;
using Microsoft.Extensions.DependencyInjection;

namespace CyriNix.Mcp.Tools;

/// <summary>
/// MCP tools exposed to agents. Each one is a thin wrapper over the desktop app's control channel.
/// </summary>
[McpServerToolType]
public static class CyriNixMcpTools
{
    /// <summary>
    /// Resolves the client on every call from the injected provider instead of keeping it in a
    /// static field, so each tool uses whatever instance the container supplies. GetRequiredService
    /// throws InvalidOperationException when no client is registered, which fails the tool call
    /// instead of returning a result. The IServiceProvider and CancellationToken parameters are
    /// filled in by the tool host rather than by the agent.
    /// </summary>
    private static ControlChannelClient Client(IServiceProvider sp) => sp.GetRequiredService<ControlChannelClient>();

    // -------- discovery --------

    [McpServerTool(ReadOnly = true), Description("List the devices this machine is paired with via CyriNix. Returns each peer's deviceId, displayName, platform, whether it's currently online, and whether it's trusted to serve files outside its shared folder. Use the deviceId or displayName as the 'peer' argument to other tools.")]
    public static Task<string> list_peers(IServiceProvider sp, CancellationToken ct = default)
        => Client(sp).GetAsync("/v1/peers", ct);

    /// <summary>
    /// Takes no agent arguments and sends a plain GET. The folders it returns are this machine's
    /// side of the roots that list_remote_files shows when another device lists this one with an
    /// empty path.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description("List the folders THIS machine shares with paired devices. Files inside these folders are auto-served; other paths require the peer to be trusted or a per-request approval on the other device.")]
    public static Task<string> list_shared_folders(IServiceProvider sp, CancellationToken ct = default)
        => Client(sp).GetAsync("/v1/shared-folders", ct);

    /// <summary>
    /// A read-only GET with no body. It supplies the root_id values that set_file_sync_paused
    /// needs, and it shows whether a group made by configure_file_sync is still waiting for review.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description("List persistent file/folder sync configurations, their per-device destination folders, and current setup/conflict status. Connected means the peer accepted setup, not that every file has finished transferring.")]
    public static Task<string> list_file_sync(IServiceProvider sp, CancellationToken ct = default)
        => Client(sp).GetAsync("/v1/file-sync", ct);

    /// <summary>
    /// Both arguments are required and sent exactly as given, with root_id neither trimmed nor
    /// checked. paused=false resumes, so one endpoint serves both directions. It is not ReadOnly
    /// because it changes saved sync state on this device.
    /// </summary>
    [McpServerTool, Description("Pause or resume a saved file sync on this device, keeping all files and destination settings. A paused replica rejects remote updates, including after restart. Other devices continue syncing with each other. Use list_file_sync to obtain root_id.")]
    public static Task<string> set_file_sync_paused(
        IServiceProvider sp,
        string root_id,
        bool paused,
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/file-sync/pause", new SetFileSyncPausedRequestDto
        {
            RootId = root_id,
            Paused = paused
        }, ct);

    /// <summary>
    /// The map is forwarded unchanged, keyed by whatever peer name or ID the agent wrote, so
    /// resolving keys and expanding ~/ happen in the app and on the receivers, not here. Example: a
    /// map of Mac to ~/Projects/ClientA and PC to C:\Projects\ClientA gives two destinations for
    /// one source_path. A null map is passed through as null. The call returns after configuration,
    /// and files change only after review on the device.
    /// </summary>
    [McpServerTool, Description("Keep a selected local file or folder in two-way sync across selected paired devices. destination_folders maps peer name/ID to its exact replica directory (for a single file, the containing directory). Paths may differ across Windows/Mac; ~/ expands on the receiver. Requires file trust on receivers and compatible CyriNix versions. New or edited groups wait for review in the native CyriNix dialog before files change. Reopen the selected item and choose Review copies to compare, merge, and start sync. Returns durable configuration and peer statuses; ongoing sync retries offline peers automatically. Use only when ongoing sync is requested.")]
    public static Task<string> configure_file_sync(
        IServiceProvider sp,
        [Description("Absolute path of the local file or folder to keep synced")] string source_path,
        [Description("Peer name/ID to destination directory, e.g. Mac: ~/Projects/ClientA, PC: C:\\Projects\\ClientA")]
        Dictionary<string, string> destination_folders,
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/file-sync", new ConfigureFileSyncRequestDto
        {
            SourcePath = source_path,
            DestinationFolders = destination_folders
        }, ct);

    // -------- remote filesystem --------

    [McpServerTool(ReadOnly = true), Description("List a directory on a paired device. 'path' is either a swarm path — '<shared root name>/<relative path>' with forward slashes, e.g. 'CyriNix Shared/reports' — which works identically whether the peer is a Mac or a PC, or a native absolute path ON THAT DEVICE. Pass an empty string to list the device's shared-folder roots; each root entry carries its swarmPath (the name to use) and its native path. Every entry inside a shared root also returns swarmPath, so prefer that over building native paths. The remote device may deny native paths outside its shared folders unless this machine is trusted. Returns entries with name, isDirectory, sizeBytes, modifiedUtcMs, and swarmPath, plus the peer's platform.")]
    public static Task<string> list_remote_files(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Swarm path ('CyriNix Shared/sub') or native absolute path on the remote device; empty string for its shared roots")] string path = "",
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/remote/list", new RemoteListRequestDto
        {
            PeerDeviceId = peer,
            Path = path
        }, ct);

    /// <summary>
    /// local_dest is sent as given, empty string included, so the app's "empty means default
    /// downloads folder" rule picks the target rather than a null here. The call only starts the
    /// transfer. The transferId it returns is what get_transfer_status and cancel_transfer take.
    /// </summary>
    [McpServerTool, Description("Pull a file FROM a paired device TO this machine. 'remote_path' is the file's swarm path ('CyriNix Shared/reports/q3.pdf' — OS-neutral, preferred) or its native absolute path on the other device; 'local_dest' is a folder on THIS machine to save into (empty = the default CyriNix downloads folder). Returns a transferId — poll get_transfer_status with it to watch progress. Large files stream in the background. If the path is outside the other device's shared folders, the other device may prompt its user to approve.")]
    public static Task<string> pull_file(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Swarm path or native absolute path of the file on the remote device")] string remote_path,
        [Description("Local folder to save into; empty for the default downloads folder")] string local_dest = "",
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/pull", new PullRequestDto
        {
            PeerDeviceId = peer,
            RemotePath = remote_path,
            LocalDest = local_dest
        }, ct);

    /// <summary>
    /// One call covers both a single file and a folder, and the endpoint decides which from
    /// local_path. For a folder, transferId is only the first of several ids, so a caller tracking
    /// progress should walk transferIds rather than rely on the single id.
    /// </summary>
    [McpServerTool, Description("Send (push) a local file or folder FROM this machine TO a paired device. 'local_path' is the absolute path on this machine. A folder is sent as one batch: its structure lands intact under the peer's CyriNix downloads folder, the peer's user is asked to accept once for the whole batch, and 'transferIds' lists one transfer per file. Returns transferId (the first) and transferIds — poll get_transfer_status with them. The receiving device may prompt its user to accept if this machine isn't trusted there.")]
    public static Task<string> send_file(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Absolute path of the file or folder on this machine to send")] string local_path,
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/send", new SendRequestDto
        {
            PeerDeviceId = peer,
            LocalPath = local_path
        }, ct);

    /// <summary>
    /// A blank or whitespace-only handoff_name becomes null, so no name is sent rather than an
    /// empty one. A non-blank name is sent untrimmed, so " logs" keeps its leading space.
    /// </summary>
    [McpServerTool, Description("Send a local file FROM this machine directly into a paired device's Agent Handoff folder. Use this for agent-to-agent patch, log, and release-artifact handoffs. Trusted receiving peers accept without a prompt; untrusted peers still use the normal receive approval flow. Returns a transferId — poll get_transfer_status with it.")]
    public static Task<string> send_file_to_handoff(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Absolute path of the file on this machine to send")] string local_path,
        [Description("Optional safe folder name under the receiver's Agent Handoff folder")] string handoff_name = "",
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/handoff/send", new SendHandoffRequestDto
        {
            PeerDeviceId = peer,
            LocalPath = local_path,
            HandoffName = string.IsNullOrWhiteSpace(handoff_name) ? null : handoff_name
        }, ct);

    /// <summary>
    /// handoff_name follows the same blank-to-null rule as send_file_to_handoff, and remote_paths
    /// is forwarded as given. A typical sequence is this call, then pull_file on the returned
    /// shared folder path, then a check of the pulled files against the returned SHA-256 hashes.
    /// </summary>
    [McpServerTool, Description("Ask a paired device to copy one or more files that are already on that device into its shared Agent Handoff folder, then return the shared folder path, SHA-256 hashes, and per-file status. Use this before pulling release artifacts from a peer. Files outside the peer's shared folders still require that this device be trusted or approved on the peer.")]
    public static Task<string> prepare_remote_handoff(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Absolute file paths ON THE PAIRED DEVICE to copy into its Agent Handoff folder")] string[] remote_paths,
        [Description("Optional safe folder name under the peer's Agent Handoff folder")] string handoff_name = "",
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/remote/handoff", new PrepareRemoteHandoffRequestDto
        {
            PeerDeviceId = peer,
            RemotePaths = remote_paths,
            HandoffName = string.IsNullOrWhiteSpace(handoff_name) ? null : handoff_name
        }, ct);

    /// <summary>
    /// The id is placed straight into the route, so the request targets /v1/transfers/{id}. Ids
    /// from pull_file, send_file and send_file_to_handoff all work here. Keep polling while the
    /// state is Offered or Transferring.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description("Get the current status of a transfer by its transferId (from pull_file or send_file): state (Offered/Transferring/Completed/Rejected/Failed/Canceled), percentComplete, bytes transferred, and the destination path once complete.")]
    public static Task<string> get_transfer_status(
        IServiceProvider sp,
        [Description("The transferId returned by pull_file or send_file")] string transfer_id,
        CancellationToken ct = default)
        => Client(sp).GetAsync($"/v1/transfers/{transfer_id}", ct);

    /// <summary>
    /// Needs no id, so it is how a session recovers transfer ids after losing the values that
    /// pull_file or send_file returned.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description("List all current and recent file transfers (incoming and outgoing) on this machine.")]
    public static Task<string> list_transfers(IServiceProvider sp, CancellationToken ct = default)
        => Client(sp).GetAsync("/v1/transfers", ct);

    /// <summary>
    /// A parameterless GET that returns a summary. It is broader than list_transfers and list_work,
    /// and lighter in detail than the diagnostics tool below.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description("Show what CyriNix is doing right now: paired peers, active/recent transfers, active work items, inbox depth, and whether the local agent bridge is active.")]
    public static Task<string> live_activity(IServiceProvider sp, CancellationToken ct = default)
        => Client(sp).GetAsync("/v1/activity", ct);

    /// <summary>
    /// Per its description, this read leaves the inbox alone, so it can be called between
    /// poll_messages calls without losing messages. Credential values come back redacted.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description("Show deeper local CyriNix diagnostics for agents: peer status, transfer/work ages, stale notes, agent bridge handler state, provider profiles with redacted credentials, command resolution, and working-directory checks. Does not drain messages.")]
    public static Task<string> diagnostics(IServiceProvider sp, CancellationToken ct = default)
        => Client(sp).GetAsync("/v1/diagnostics", ct);

    /// <summary>
    /// The peer argument picks both the method and the route. A blank or whitespace-only peer gives
    /// a GET of this device's catalog. Any other value becomes a POST to the remote endpoint, with
    /// the untrimmed value as PeerDeviceId. Example: peer "" or "  " reads locally, while peer
    /// "Mac" queries that paired device. The result supplies the provider, model, job and C# script
    /// names that assign_work and its shorthands accept.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description("List agent providers, models, execution modes, allowlisted jobs (with their script names), and the C# lane (csharp: availability, tiers, saved scripts) that CyriNix can run. The visibleSession object says whether this exact process can open/control the signed-in desktop, identifies its Windows session, and gives recovery steps when unavailable. Leave peer empty for this device, or pass a paired device id/name to query its current authenticated catalog. Paths and credentials remain local to the executing device. Call this before assign_work, assign_local_work, or run_csharp when choosing a lane.")]
    public static Task<string> list_agent_capabilities(
        IServiceProvider sp,
        [Description("Optional paired device id/name. Empty returns this device's catalog.")] string peer = "",
        CancellationToken ct = default)
        => string.IsNullOrWhiteSpace(peer)
            ? Client(sp).GetAsync("/v1/agent-capabilities", ct)
            : Client(sp).PostAsync("/v1/remote/agent-capabilities", new AgentCapabilitiesRequestDto { PeerDeviceId = peer }, ct);

    /// <summary>
    /// The transfer to cancel is named entirely by the route, so the POST body is just an empty
    /// anonymous object.
    /// </summary>
    [McpServerTool, Description("Cancel an in-flight transfer by its transferId.")]
    public static Task<string> cancel_transfer(
        IServiceProvider sp,
        [Description("The transferId to cancel")] string transfer_id,
        CancellationToken ct = default)
        => Client(sp).PostAsync($"/v1/transfers/{transfer_id}/cancel", new { }, ct);

    // -------- messaging (remote agent control) --------

    [McpServerTool, Description("Send a clarification or short question to a paired device's agent. For a multi-step outcome, prefer one assign_work request with success criteria and a completion receipt. Messages in an active persistent conversation can queue behind its current turn; sending one is not an interrupt or proof it has been read. Replies arrive in this device's durable inbox; match conversationId when reading poll_messages. Avoid repeated progress questions or supervising individual steps. Returns { messageId, conversationId }.")]
    public static Task<string> send_message(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("The message text to send to the other device's agent")] string text,
        [Description("Optional conversationId to continue an existing exchange; omit to start a new one. Reusing it does not interrupt an active persistent turn")] string conversation_id = "",
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/messages/send", new SendMessageRequestDto
        {
            PeerDeviceId = peer,
            Text = text,
            ConversationId = string.IsNullOrEmpty(conversation_id) ? null : conversation_id
        }, ct);

    /// <summary>
    /// Every value travels as a string, so booleans are written as true or false. shared-folders is
    /// written as JSON array text such as ["C:/Work","D:/Data"]. Keys are not checked here, and the
    /// peer reports for each key whether it applied or rejected it.
    /// </summary>
    [McpServerTool, Description("Change ordinary settings on a paired CyriNix device. Pairing itself authorizes this. Pass a settings map using these keys: display-name, max-history-items, auto-delete-mode, shared-folders (a JSON string array), mcp-bridge-enabled, agent-bridge-enabled, default-agent-provider-id, default-agent-execution-mode. Provider commands, paths, models, and credentials are owned locally by the executing peer and cannot be changed over the LAN. Returns each setting the peer applied or rejected.")]
    public static Task<string> update_peer_settings(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Setting-name to value map. Boolean values may be true/false; shared-folders must be a JSON string array.")] Dictionary<string, string> settings,
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/peer-settings", new PeerSettingsUpdateRequestDto
        {
            PeerDeviceId = peer,
            Settings = settings
        }, ct);

    /// <summary>
    /// expected_commit is optional. A blank value becomes null, so the peer gets no expected SHA,
    /// while a given SHA is sent untrimmed. target_id and branch are sent exactly as given, because
    /// the receiver matches them against its own allowlist.
    /// </summary>
    [McpServerTool, Description("Ask a paired peer to fast-forward one of that peer's explicitly configured, clean repository checkouts. The receiving peer must have allowlisted this sender and branch; it refuses dirty worktrees and never resets or stashes.")]
    public static Task<string> request_repository_update(
        IServiceProvider sp,
        [Description("The paired device id or display name")] string peer,
        [Description("The receiver-defined repository target id")] string target_id,
        [Description("An exact branch allowlisted on the receiver")] string branch,
        [Description("Optional expected final commit SHA")] string expected_commit = "",
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/repository-updates/request", new RepositoryUpdateRequestDto
        {
            PeerDeviceId = peer,
            TargetId = target_id,
            Branch = branch,
            ExpectedCommit = string.IsNullOrWhiteSpace(expected_commit) ? null : expected_commit
        }, ct);

    /// <summary>
    /// Builds the full work request from twenty-one agent arguments. Blank strings become null and
    /// null arrays become empty arrays, so an omitted option and an empty one look the same to the
    /// app. Numbers and booleans are copied unchanged, and 0 means the lane default for both
    /// timeouts. Lane choice is left to the app: a job or csharp_* value implies its lane even when
    /// execution_mode is empty. return_artifacts_to_requester defaults to true. Example: job
    /// "build" with job_arguments ["win-arm64"] gives ExecutionMode null, Job "build" and
    /// JobArguments ["win-arm64"].
    /// </summary>
    [McpServerTool, Description("Delegate one complete authorized outcome to a paired device with one remote owner for execution, recovery and verification. Discover list_agent_capabilities(peer) first and select only advertised identities. Include constraints, exact source/artifact identities, success criteria and a completion receipt in expected_artifacts; the peer owns its paths and credentials. Delivery and status are durable. For a background handoff with a ready local follow-up agent, opt into continue_with_local_agent; it starts that device's agent when work completes/fails, not the original external chat. Otherwise use wait_for_work with since; do not supervise through repeated messages or dispatch a competing repair while work may still run. Three lanes: job runs an advertised allowlisted script; csharp compiles supplied csharp_source or a saved csharp_script; headless/visible/persistent agents handle open-ended goals. Setting job or csharp_* implies its lane. Job/C# watchdogs and optional deadlines do not remove an LLM provider's turn timeout. Only checkpoint-aware jobs support resume_after_restart. Inspect existing work/checkpoints before retrying an uncertain result, and verify the final receipt before declaring success. Returns { workId, messageId, conversationId }.")]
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
        [Description("Optional execution mode for the remote device: default uses the peer's provider/default setting; headless runs a CLI/API and returns stdout; visible opens a visible app/session such as Codex only when list_agent_capabilities reports visibleSession.available=true (completion arrives later via the peer's complete_work); persistent uses a long-lived session such as Codex app-server when configured; job runs an allowlisted command from the peer's job catalog (implied by 'job'); csharp compiles and runs a C# program (implied by csharp_source or csharp_script); device runs an allowlisted device action or the peer's device agent (see device_maintenance)")] string execution_mode = "",
        [Description("The job id from the peer's list_agent_capabilities jobs list. Setting it selects the job lane.")] string job = "",
        [Description("Plain argv entries (never shell-parsed) for jobs that accept arguments and for C# programs (Swarm.Args / Main's args). For a repo-script-<checkout> job the first entry names the script in that checkout's CyriNix/jobs folder, e.g. ['build-mac'] or ['build-windows', 'win-arm64']")] string[]? job_arguments = null,
        [Description("C# program text to compile and run on the peer: top-level statements or a Main; Console output streams to the peer's Agent Handoff log and is returned as the result tail. A Swarm class is provided: Swarm.Args, Swarm.ArtifactDir, Swarm.Artifact(path) stages an output file for pull_file, Swarm.Progress(note) reports progress. Read-only tier (compute, read files, print) for any paired peer; read-write tier (write files, network) when this device is marked 'Always allow' on the peer. Never: processes, code loading, private reflection, native interop, registry, environment variables. Setting it selects the csharp lane.")] string csharp_source = "",
        [Description("Run a C# program saved on the peer by name (see the peer's list_agent_capabilities csharp.scripts). Setting it selects the csharp lane.")] string csharp_script = "",
        [Description("With csharp_source: save the program on the peer under this name (lowercase letters, digits, hyphens) so later calls can run it with csharp_script")] string csharp_save_as = "",
        [Description("Optional job/C# hard deadline in seconds; 0 uses the lane defaults. This does not extend an LLM provider's configured turn timeout")] int timeout_seconds = 0,
        [Description("Optional job/C# idle watchdog window in seconds: stop after this long without output or CPU activity. Omit to use the peer default (300s). This does not override LLM turn timeouts")] int idle_timeout_seconds = 0,
        [Description("For deterministic job mode only: resume this exact work from the job's durable handoff checkpoint if the local CyriNix process restarts. The job must honor CYRINIX_RESTART_CHECKPOINT; this is never inferred from a script name.")] bool resume_after_restart = false,
        [Description("For job mode: return staged artifacts through CyriNix file transfer into this requester's Agent Handoff folder before marking the job complete.")] bool return_artifacts_to_requester = true,
        [Description("Optional conversationId to continue an existing exchange; omit to start a new one. Reusing it does not interrupt an active persistent turn")] string conversation_id = "",
        [Description("Opt in to a background completion handoff after checking local agent readiness with list_agent_capabilities(). Completion/failure starts this device's configured agent in the CyriNix conversation, even after this MCP session ends; it does not resume the original external chat. Blocked status does not trigger this terminal callback. Leave false when the current caller will await the result.")] bool continue_with_local_agent = false,
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/work/assign", new AssignWorkRequestDto
        {
            PeerDeviceId = peer,
            Title = title,
            Goal = goal,
            Context = string.IsNullOrWhiteSpace(context) ? null : context,
            SuccessCriteria = success_criteria ?? Array.Empty<string>(),
            ExpectedArtifacts = expected_artifacts ?? Array.Empty<string>(),
            HandoffName = string.IsNullOrWhiteSpace(handoff_name) ? null : handoff_name,
            Provider = string.IsNullOrWhiteSpace(provider) ? null : provider,
            Model = string.IsNullOrWhiteSpace(model) ? null : model,
            ExecutionMode = string.IsNullOrWhiteSpace(execution_mode) ? null : execution_mode,
            Job = string.IsNullOrWhiteSpace(job) ? null : job,
            JobArguments = job_arguments ?? Array.Empty<string>(),
            CSharpSource = string.IsNullOrWhiteSpace(csharp_source) ? null : csharp_source,
            CSharpScript = string.IsNullOrWhiteSpace(csharp_script) ? null : csharp_script,
            CSharpSaveAs = string.IsNullOrWhiteSpace(csharp_save_as) ? null : csharp_save_as,
            TimeoutSeconds = timeout_seconds,
            IdleTimeoutSeconds = idle_timeout_seconds,
            ResumeAfterRestart = resume_after_restart,
            ReturnArtifactsToRequester = return_artifacts_to_requester,
            ConversationId = string.IsNullOrWhiteSpace(conversation_id) ? null : conversation_id,
            ContinueWithLocalAgent = continue_with_local_agent
        }, ct);

    /// <summary>
    /// A shorthand that reuses AssignWorkRequestDto with only the C# fields filled. Job, Provider,
    /// Model, Context, SuccessCriteria, ConversationId and the restart and follow-up flags are left
    /// unset, so those options are not available through this tool.
    /// </summary>
    [McpServerTool, Description("Compile and run a C# program on a paired device, or on this device with peer = 'local'. Shorthand for assign_work in the csharp lane: pass the program in 'source' (top-level statements or a Main) or a saved script's name in 'script'; 'arguments' become Swarm.Args / Main's args; 'save_as' stores the program on that device for later runs by name. The device compiles it in its bundled runner process, streams Console output to its Agent Handoff log, and stages files announced with Swarm.Artifact(path) so you can pull_file them by swarm path. Read-only tier (compute, read files, print) for any paired peer; read-write (write files, network) only where this device is marked 'Always allow'. Blocked outright: processes, code loading, private reflection, native interop, registry, environment. Returns { workId, ... }; follow with wait_for_work(work_id), whose lastReplyText carries the exit code, log path, artifacts, and output tail.")]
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
        // Title and goal are filled in when absent. An empty title becomes "Run C#". The goal text
        // depends only on whether script is set, so script "inventory" gives "Run the saved C#
        // script 'inventory'." even when source is also supplied. ExecutionMode is fixed to csharp
        // regardless of the other inputs, and the program arguments travel in the JobArguments
        // field.
        var dto = new AssignWorkRequestDto
        {
            PeerDeviceId = peer,
            Title = string.IsNullOrWhiteSpace(title) ? "Run C#" : title,
            Goal = string.IsNullOrWhiteSpace(script) ? "Compile and run the attached C# program." : $"Run the saved C# script '{script}'.",
            HandoffName = string.IsNullOrWhiteSpace(handoff_name) ? null : handoff_name,
            ExecutionMode = "csharp",
            JobArguments = arguments ?? Array.Empty<string>(),
            CSharpSource = string.IsNullOrWhiteSpace(source) ? null : source,
            CSharpScript = string.IsNullOrWhiteSpace(script) ? null : script,
            CSharpSaveAs = string.IsNullOrWhiteSpace(save_as) ? null : save_as,
            TimeoutSeconds = timeout_seconds,
            IdleTimeoutSeconds = idle_timeout_seconds
        };
        // A peer that is blank, whitespace-only, or "local" after trimming in any letter case
        // counts as this device. For example, " Local " and "" run here, while "Mac" does not. A
        // local request still carries the original peer string as PeerDeviceId.
        var local = string.IsNullOrWhiteSpace(peer) || string.Equals(peer.Trim(), "local", StringComparison.OrdinalIgnoreCase);
        // Both routes take the same payload, so running here and delegating to a paired device
        // differ only in the endpoint.
        return Client(sp).PostAsync(local ? "/v1/work/local" : "/v1/work/assign", dto, ct);
    }

    // -------- group fan-out --------

    [McpServerTool, Description("Give one directive to several paired devices at once. Each item is an ordinary assign_work payload (peerDeviceId, title, goal, executionMode, job, jobArguments, csharpSource, csharpScript, csharpSaveAs, provider, model, context, handoffName, continueWithLocalAgent); naming a job or supplying C# implies the execution mode. All items are assigned immediately and share a groupId; follow the group with wait_for_group. Typical use: fan out 'job' builds to the x64 PC, the ARM64 PC, and the Mac in one call, then pull each device's artifacts by swarm path when the group is terminal; or run the same C# program on every device to inventory or check them.")]
    public static Task<string> assign_work_fanout(
        IServiceProvider sp,
        [Description("The orders to send, one per device")] AssignWorkRequestDto[] items,
        [Description("Optional group id to reuse; omit to create one")] string group_id = "",
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/work/fanout", new FanoutWorkRequestDto
        {
            GroupId = string.IsNullOrWhiteSpace(group_id) ? null : group_id,
            Items = items ?? Array.Empty<AssignWorkRequestDto>()
        }, ct);

    /// <summary>
    /// Marked ReadOnly even though it blocks, because waiting changes no state. To loop, feed each
    /// result's updatedUtcMs back as since, so that the next wait reacts only to later changes.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description("Wait for a fan-out group (from assign_work_fanout) to change. Blocks up to timeout_seconds (max 110) and returns every member's status, allTerminal, anyFailed, anyBlockedOrStale, the group's updatedUtcMs (pass it back as 'since'), and every artifact reported so far prefixed with the peer name. Loop until allTerminal.")]
    public static Task<string> wait_for_group(
        IServiceProvider sp,
        [Description("The groupId returned by assign_work_fanout")] string group_id,
        [Description("Seconds to wait for a change, 1-110 (default 60)")] int timeout_seconds = 60,
        [Description("The group's updatedUtcMs from the last result, or 0")] long since = 0,
        CancellationToken ct = default)
    {
        // Clamps the requested wait to 1..110 before it goes into the route, so 0 becomes 1 and
        // 300 becomes 110. The same value sets the client timeout to seconds + 20, at most 130 s,
        // so the client gives up only after the app's wait should have ended. group_id is escaped
        // so an id with slashes or spaces stays one path segment. since goes in as a plain long.
        var seconds = Math.Clamp(timeout_seconds, 1, 110);
        return Client(sp).GetAsync(
            $"/v1/work/group/{Uri.EscapeDataString(group_id)}/wait?timeout={seconds}&since={since}",
            timeout: TimeSpan.FromSeconds(seconds + 20),
            ct: ct);
    }

    // -------- work ledger --------

    [McpServerTool(ReadOnly = true), Description("Await work when this caller owns follow-up. Blocks up to timeout_seconds (max 110) and returns on a status/update change or terminal state. Pass since=the last updatedUtcMs. Heartbeats may wake the wait without a meaningful milestone; do not narrate unchanged state or launch log-reader agents. For an opted-in background local-agent handoff, continuous foreground waiting is unnecessary. Blocked requires reading the concrete blocker; Stale requires diagnostics before retry, not a duplicate writer; Launched is not completion. Inspect the terminal result and evidence, not just isTerminal.")]
    public static Task<string> wait_for_work(
        IServiceProvider sp,
        [Description("The workId returned by assign_work, assign_local_work, or list_work")] string work_id,
        [Description("Seconds to wait for a change, 1-110 (default 60)")] int timeout_seconds = 60,
        [Description("The updatedUtcMs from the last work status you saw, or 0")] long since = 0,
        CancellationToken ct = default)
    {
        // Follows the same pattern as wait_for_group: the clamp bounds the wait sent to the app,
        // and the 20-second margin stops the client timeout from cutting off a full 110-second
        // wait. Example: timeout_seconds=60 sends timeout=60 and gives the call 80 seconds.
        var seconds = Math.Clamp(timeout_seconds, 1, 110);
        return Client(sp).GetAsync(
            $"/v1/work/{Uri.EscapeDataString(work_id)}/wait?timeout={seconds}&since={since}",
            timeout: TimeSpan.FromSeconds(seconds + 20),
            ct: ct);
    }

    /// <summary>
    /// This is for the executing side, while wait_for_work is for the caller. status is forwarded
    /// as typed, with no check against the three listed values. progress_percent stays null unless
    /// given, so omitted progress can be told apart from 0. A null artifacts list becomes empty,
    /// and work_id is escaped into a single route segment.
    /// </summary>
    [McpServerTool, Description("Report progress on work THIS device is executing (an inbound order from a peer, or local work). Use the work id from your prompt or the CYRINIX_WORK_ID environment variable. status: 'progress' (default), 'running', or 'blocked' when you need something from the caller. The report updates the local ledger, renews the running lease, and is forwarded to the device that assigned the work.")]
    public static Task<string> report_work_progress(
        IServiceProvider sp,
        [Description("The work id you are executing")] string work_id,
        [Description("What you did or what you need")] string note,
        [Description("'progress', 'running', or 'blocked'")] string status = "progress",
        [Description("Optional 0-100")] int? progress_percent = null,
        [Description("Optional artifact paths produced so far (native paths or swarm paths such as 'Agent Handoff/<folder>/<file>')")] string[]? artifacts = null,
        CancellationToken ct = default)
        => Client(sp).PostAsync($"/v1/work/{Uri.EscapeDataString(work_id)}/progress", new WorkProgressRequestDto
        {
            Status = status,
            Note = note,
            ProgressPercent = progress_percent,
            Artifacts = artifacts ?? Array.Empty<string>()
        }, ct);

    /// <summary>
    /// The final-state counterpart of report_work_progress. success defaults to true, so a failure
    /// has to be reported with success=false explicitly. Because the first completion wins, a
    /// premature call cannot be corrected by a later one.
    /// </summary>
    [McpServerTool, Description("Mark work THIS device is executing as finished (an inbound order from a peer, or local work) and send the result to the device that assigned it. Required for visible sessions, which CyriNix cannot observe; recommended for headless work too so the caller gets a structured result. Set success=false to report a failure. The first completion wins; later handler output is ignored.")]
    public static Task<string> complete_work(
        IServiceProvider sp,
        [Description("The work id you are executing")] string work_id,
        [Description("Result summary the caller should read: what was done, what remains, where the artifacts are")] string summary,
        [Description("False when the work failed or could not be finished")] bool success = true,
        [Description("Artifact paths the caller can pull (native paths or swarm paths such as 'Agent Handoff/<folder>/<file>')")] string[]? artifacts = null,
        CancellationToken ct = default)
        => Client(sp).PostAsync($"/v1/work/{Uri.EscapeDataString(work_id)}/complete", new CompleteWorkRequestDto
        {
            Success = success,
            Summary = summary,
            Artifacts = artifacts ?? Array.Empty<string>()
        }, ct);

    /// <summary>
    /// Uses the same field mapping as assign_work but posts to /v1/work/local with no PeerDeviceId.
    /// The restart-resume, artifact-return and local-agent follow-up options are not offered, so
    /// those stay unset on the request. The blank-to-null and null-to-empty conversions match
    /// assign_work.
    /// </summary>
    [McpServerTool, Description("Assign work to another agent provider managed by CyriNix on THIS device. Use this when Codex should delegate to Claude, Ollama, or another locally advertised provider for implementation, critique, or independent verification. Call list_agent_capabilities first; the operation runs asynchronously and returns a workId for get_work_status.")]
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
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/work/local", new AssignWorkRequestDto
        {
            Title = title,
            Goal = goal,
            Context = string.IsNullOrWhiteSpace(context) ? null : context,
            SuccessCriteria = success_criteria ?? Array.Empty<string>(),
            ExpectedArtifacts = expected_artifacts ?? Array.Empty<string>(),
            HandoffName = string.IsNullOrWhiteSpace(handoff_name) ? null : handoff_name,
            Provider = string.IsNullOrWhiteSpace(provider) ? null : provider,
            Model = string.IsNullOrWhiteSpace(model) ? null : model,
            ExecutionMode = string.IsNullOrWhiteSpace(execution_mode) ? null : execution_mode,
            Job = string.IsNullOrWhiteSpace(job) ? null : job,
            JobArguments = job_arguments ?? Array.Empty<string>(),
            CSharpSource = string.IsNullOrWhiteSpace(csharp_source) ? null : csharp_source,
            CSharpScript = string.IsNullOrWhiteSpace(csharp_script) ? null : csharp_script,
            CSharpSaveAs = string.IsNullOrWhiteSpace(csharp_save_as) ? null : csharp_save_as,
            TimeoutSeconds = timeout_seconds,
            IdleTimeoutSeconds = idle_timeout_seconds,
            ConversationId = string.IsNullOrWhiteSpace(conversation_id) ? null : conversation_id
        }, ct);

    // -------- wake --------

    [McpServerTool, Description("Wake a sleeping paired device with Wake-on-LAN magic packets and wait for it to rejoin the network. CyriNix remembers each device's hardware addresses from earlier capability queries while it was awake. Whether it wakes depends on that device's adapter and power settings: wired Ethernet is reliable; many laptops ignore wake packets over Wi-Fi. Returns { online, packetsSent, summary }.")]
    public static Task<string> wake_peer(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName")] string peer,
        [Description("Seconds to wait for it to come back (0 to just send)")] int wait_seconds = 90,
        CancellationToken ct = default)
        => Client(sp).PostAsync("/v1/peers/wake", new WakePeerRequestDto
        {
            PeerDeviceId = peer,
            WaitSeconds = wait_seconds
        }, timeout: TimeSpan.FromSeconds(Math.Clamp(wait_seconds, 0, 600) + 20), ct: ct);

    // -------- device maintenance --------

    [McpServerTool, Description("Check or fix a paired device's readiness for delegated work, or this device's with peer = 'local'. list_agent_capabilities(peer) returns its readiness checks (session, PowerShell, background tasks, disk) with remediation, and its deviceActions. Pass 'action' to run one allowlisted device action, such as readiness.report or tray.relaunch (start CyriNix in the signed-in desktop when only the boot-time copy is running). Omit 'action' and give a 'goal' to let the peer's device agent diagnose and fix readiness itself: it uses a model configured on that device and may call only the device's allowlisted actions. Actions that change the device run only for devices the owner marked 'Always allow'; readiness is readable by any paired device. Returns { workId, ... }; follow with wait_for_work(work_id).")]
    public static Task<string> device_maintenance(
        IServiceProvider sp,
        [Description("The paired device's deviceId or displayName, or 'local' for this device")] string peer,
        [Description("One device action id from the device's list_agent_capabilities deviceActions, e.g. readiness.report or tray.relaunch. Omit to use the device agent.")] string action = "",
        [Description("For the device agent: what to check or fix, e.g. 'Get this computer ready for the ARM64 release smoke'")] string goal = "",
        [Description("Optional API provider id on that device for the device agent (Anthropic, OpenAI-compatible, or Ollama profile)")] string provider = "",
        CancellationToken ct = default)
    {
        // Title and action are derived from the inputs. action " tray.relaunch " gives the title
        // "Device action tray.relaunch" and DeviceAction "tray.relaunch", trimmed in both. No
        // action gives the title "Device readiness" and a null DeviceAction, which hands the goal
        // to the peer's device agent. A blank goal is replaced by a default readiness instruction.
        // A given goal is kept even when an action is set. ExecutionMode is always device.
        var dto = new AssignWorkRequestDto
        {
            PeerDeviceId = peer,
            Title = string.IsNullOrWhiteSpace(action) ? "Device readiness" : $"Device action {action.Trim()}",
            Goal = string.IsNullOrWhiteSpace(goal) ? "Check this computer's readiness for delegated work and fix what you can." : goal,
            Provider = string.IsNullOrWhiteSpace(provider) ? null : provider,
            ExecutionMode = "device",
            DeviceAction = string.IsNullOrWhiteSpace(action) ? null : action.Trim()
        };
        // Only the exact string "local", in any letter case, routes to the local endpoint, and the
        // peer is not trimmed for this test. Every other value, including "" and " local", is
        // posted to the assign endpoint with the peer as given.
        return string.Equals(peer, "local", StringComparison.OrdinalIgnoreCase)
            ? Client(sp).PostAsync("/v1/work/local", dto, ct)
            : Client(sp).PostAsync("/v1/work/assign", dto, ct);
    }

    /// <summary>
    /// Covers both directions of the ledger. It is where a caller finds the ids of work it
    /// assigned, and also the ids of orders this device received, which are what
    /// report_work_progress and complete_work take.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description("List assigned and received swarm work items from this machine's persistent audit ledger, including status, peer, title, timestamps, reply/error snippets, and message/conversation ids.")]
    public static Task<string> list_work(IServiceProvider sp, CancellationToken ct = default)
        => Client(sp).GetAsync("/v1/work", ct);

    /// <summary>
    /// A single non-blocking read of one item. For the same id, wait_for_work is the blocking
    /// alternative that returns when something changes. The id is escaped so it stays one route
    /// segment.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description("Get one swarm work item from the persistent audit ledger by workId, including request contents, current status, reply/error text, and artifact expectations.")]
    public static Task<string> get_work_status(
        IServiceProvider sp,
        [Description("The workId returned by assign_work or list_work")] string work_id,
        CancellationToken ct = default)
        => Client(sp).GetAsync($"/v1/work/{Uri.EscapeDataString(work_id)}", ct);

    /// <summary>
    /// As with cancel_transfer, the id goes in the route and the body is an empty object. The
    /// returned row shows whether the peer could be told to stop, so callers should read its note
    /// rather than assume the remote work has ended.
    /// </summary>
    [McpServerTool, Description("Stop a work item by its workId, wherever it is running. Work this device is executing is stopped and its process tree killed; work assigned to a paired device asks that device to stop it, so the ledger and the machine agree. A peer running an older CyriNix cannot be told to stop and the ledger note says so. Returns the updated work row.")]
    public static Task<string> cancel_work(
        IServiceProvider sp,
        [Description("The workId returned by assign_work or list_work")] string work_id,
        CancellationToken ct = default)
        => Client(sp).PostAsync($"/v1/work/{Uri.EscapeDataString(work_id)}/cancel", new { }, ct);

    /// <summary>
    /// Each call removes the messages it returns from the inbox. Two callers polling the same
    /// device therefore split the messages between them, and a result the caller does not keep
    /// cannot be fetched again.
    /// </summary>
    [McpServerTool(ReadOnly = true), Description("Poll for messages received from paired devices' agents since the last poll (this DRAINS the inbox — each message is returned once; the inbox is persistent, so messages that arrived while nothing was polling are still here). Returns an array with peerDisplayName, text, conversationId, correlationId, and isReply. Replies to your send_message calls and final results of assign_work arrive here. For work items prefer wait_for_work(work_id), which blocks until something changes instead of spinning.")]
    public static Task<string> poll_messages(IServiceProvider sp, CancellationToken ct = default)
        => Client(sp).GetAsync("/v1/messages/inbox", ct);
}
