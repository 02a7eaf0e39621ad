/*
 * The agent lane between two paired devices on loopback, wired as CyriNixHost wires it: each
 * device has its own data directory with peers.db, work-audit.db and agent-lane.db, a LanClient,
 * a FileTransferService and an AgentMessagingService, and a LanListener that hands envelopes to
 * them. B's inbound handler stands in for the provider router the host installs: job orders take
 * the router's job lane (JobCatalog.Find, then JobAgentHandler returning artifacts through
 * FileTransferWorkArtifactReturner), other orders run the test's own worker.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyriNix.Tests;

public sealed class AgentLaneTests(AgentLaneTests.Fixture f) : IClassFixture<AgentLaneTests.Fixture>
{
    [Fact]
    public async Task A_message_is_acked_kept_once_and_drained_by_conversation()
    {
        f.B.Messaging.SetInboundHandler(null); // bridge off: messages wait in B's inbox
        try
        {
            var first = f.A.Messaging.SendMessage(f.B.Id, "hello", Guid.NewGuid().ToString("N"));
            var other = f.A.Messaging.SendMessage(f.B.Id, "elsewhere", Guid.NewGuid().ToString("N"));
            await Until(() => f.A.Store.GetOutbound(first.MessageId)?.State == AgentMessageStore.StateDelivered
                && f.A.Store.GetOutbound(other.MessageId)?.State == AgentMessageStore.StateDelivered);

            // The same message again (a fresh envelope, as after a lost ack) is acked as a duplicate.
            var again = Device.Signed(f.A, f.B, f.A.Store.GetOutbound(first.MessageId)!.BodyJson);
            var ack = await f.A.Client.SendAsync("127.0.0.1", f.B.Port, again, true, TimeSpan.FromSeconds(5), default);
            Assert.True(JsonSerializer.Deserialize<AgentMessageAckBody>(ack!.Body)!.Duplicate);

            Assert.Equal("hello", Assert.Single(f.B.Messaging.DrainInbox(first.ConversationId)).Text);
            Assert.Empty(f.B.Messaging.DrainInbox(first.ConversationId));
            Assert.Equal("elsewhere", Assert.Single(f.B.Messaging.DrainInbox(other.ConversationId)).Text);
        }
        finally
        {
            f.B.Messaging.SetInboundHandler(f.B.Lane);
        }
    }

    [Fact]
    public async Task A_message_to_an_unreachable_peer_stays_pending_and_is_delivered_when_it_returns()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        await using var c = await Device.StartAsync("C", listenPort: null, bridge: false);
        c.Port = port;
        Device.Pair(f.A, c);

        var sent = f.A.Messaging.SendMessage(c.Id, "are you there?");
        await Until(() => f.A.Store.GetOutbound(sent.MessageId)!.Attempts >= 1);
        Assert.Equal(AgentMessageStore.StatePending, f.A.Store.GetOutbound(sent.MessageId)!.State);

        await c.ListenAsync(port);
        await Until(() => f.A.Store.GetOutbound(sent.MessageId)!.State == AgentMessageStore.StateDelivered, 40);
        Assert.Equal("are you there?", Assert.Single(c.Messaging.DrainInbox(sent.ConversationId)).Text);
    }

    [Fact]
    public async Task Work_assigned_to_B_reports_progress_completes_and_its_id_cannot_be_reused()
    {
        var request = new SwarmWorkRequestBody { WorkId = Guid.NewGuid().ToString("N"), Title = "Sum", Goal = "Add 2 and 3" };
        var seen = new List<string>();
        void Track(string id)
        {
            if (id == request.WorkId && f.A.Audit.Get(id)?.Status is { } status)
                lock (seen) if (seen.LastOrDefault() != status) seen.Add(status);
        }
        f.A.Audit.Changed += Track;
        f.B.Lane.Run = async (message, progress, ct) =>
        {
            progress.Report("progress", "halfway", 50);
            await Until(() => f.A.Audit.Get(request.WorkId)?.ProgressPercent == 50);
            return "5, for " + SwarmWorkRequestBody.TryParse(message)!.Goal;
        };
        try
        {
            var handle = f.A.Messaging.AssignWork(f.B.Id, request);
            var done = await Finished(f.A, handle.WorkId);
            Assert.Equal(("Completed", "5, for Add 2 and 3"), (done.Status, done.LastReplyText));
            Assert.Equal("Completed", f.B.Audit.Get(handle.WorkId)!.Status);
            // The ledger only moves forward: Assigned, Received (unless Running overtook it), Running, Completed.
            string[] order = ["Assigned", "Received", "Running", "Completed"];
            Assert.Equal(seen.OrderBy(s => Array.IndexOf(order, s)), seen);
            Assert.Equal(new[] { "Assigned", "Running", "Completed" }, seen.Where(s => s != "Received"));
            Assert.Throws<InvalidOperationException>(() => f.A.Messaging.AssignWork(f.B.Id, request));
        }
        finally
        {
            f.A.Audit.Changed -= Track;
            f.B.Lane.Run = null;
        }
    }

    [Fact]
    public async Task Cancel_from_A_stops_the_run_on_B()
    {
        var stopped = new TaskCompletionSource();
        f.B.Lane.Run = async (_, _, ct) =>
        {
            try { await Task.Delay(Timeout.Infinite, ct); }
            finally { stopped.TrySetResult(); }
            return "never";
        };
        try
        {
            var handle = f.A.Messaging.AssignWork(f.B.Id, new SwarmWorkRequestBody { Title = "Wait", Goal = "Wait" });
            await Until(() => f.A.Audit.Get(handle.WorkId)?.Status == "Running");
            Assert.True(f.A.Messaging.CancelWorkAndRecord(handle.WorkId, "not needed").SentToPeer);
            await stopped.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }
        finally
        {
            f.B.Lane.Run = null;
        }
    }

    [Fact]
    public async Task Local_work_runs_here_and_a_finished_continued_order_starts_one_follow_up()
    {
        var local = new Lane(f.A);
        var here = f.A.Messaging.AssignLocalWork(new SwarmWorkRequestBody { Title = "Tidy", Goal = "Tidy up" }, local, f.A.Id, f.A.Name);
        var record = await Finished(f.A, here.WorkId);
        Assert.Equal(("Local", "Completed", "done: Tidy up"), (record.Direction, record.Status, record.LastReplyText));

        var followUps = new List<SwarmWorkHandle>();
        f.A.Messaging.ContinuationDispatcher = (request, conversation) =>
        {
            var handle = f.A.Messaging.AssignLocalWork(request, local, f.A.Id, f.A.Name, conversation);
            lock (followUps) followUps.Add(handle);
            return handle;
        };
        try
        {
            var remote = f.A.Messaging.AssignWork(f.B.Id, new SwarmWorkRequestBody { Title = "Count", Goal = "Count files" },
                continueWithLocalAgent: true);
            await Until(() => followUps.Count == 1 && f.A.Audit.Get(followUps[0].WorkId) is { IsTerminal: true });
            var followUp = f.A.Audit.Get(followUps[0].WorkId)!;
            Assert.Equal(("Follow up: Count", remote.ConversationId, "Completed"), (followUp.Title, followUp.ConversationId, followUp.Status));
            Assert.Contains("done: Count files", followUp.Context);
            await Task.Delay(500);
            Assert.Single(followUps);
        }
        finally
        {
            f.A.Messaging.ContinuationDispatcher = null;
        }
    }

    [Fact]
    public async Task A_job_runs_on_B_for_an_allowed_peer_writes_job_log_and_returns_its_artifacts()
    {
        var handle = f.A.Messaging.AssignWork(f.B.Id, Job("report", ["make", "world"], "report-run", returnArtifacts: true));
        var record = await Finished(f.A, handle.WorkId);
        Assert.Equal("Completed", record.Status);
        Assert.Contains("hello world", record.LastReplyText);
        var folder = Path.Combine(f.B.Handoff, "report-run");
        Assert.Contains("hello world", File.ReadAllText(Path.Combine(folder, "job.log")));
        Assert.Equal("world\n", File.ReadAllText(Path.Combine(folder, "result.txt")));
        Assert.Equal(new[] { Path.Combine(folder, "result.txt"), Path.Combine(folder, "extra.txt") }, record.Artifacts);
        Assert.Equal("world\n", File.ReadAllText(Path.Combine(f.A.Handoff, "report-run", "result.txt")));
        Assert.Equal("extra\n", File.ReadAllText(Path.Combine(f.A.Handoff, "report-run", "extra.txt")));
    }

    [Fact]
    public async Task A_job_refuses_a_peer_it_does_not_allow_and_arguments_past_its_limit()
    {
        var denied = f.A.Messaging.AssignWork(f.B.Id, Job("private", []));
        var tooMany = f.A.Messaging.AssignWork(f.B.Id, Job("report", ["make", "a", "b"]));
        var noArguments = f.A.Messaging.AssignWork(f.B.Id, Job("private-echo", ["x"]));
        Assert.Contains("is not allowed to run job 'private'", (await Finished(f.A, denied.WorkId, "Failed")).LastError);
        Assert.Contains("accepts at most 2 arguments", (await Finished(f.A, tooMany.WorkId, "Failed")).LastError);
        Assert.Contains("does not accept arguments", (await Finished(f.A, noArguments.WorkId, "Failed")).LastError);
    }

    [Fact]
    public async Task An_idle_job_is_stopped_at_its_idle_timeout()
    {
        var clock = Stopwatch.StartNew();
        var handle = f.A.Messaging.AssignWork(f.B.Id, Job("idle", []));
        Assert.Contains("no sign of life for 1 seconds", (await Finished(f.A, handle.WorkId, "Failed")).LastError);
        Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task After_a_restart_a_restart_safe_job_runs_again_and_other_running_work_fails()
    {
        f.B.Lane.Run = (_, _, _) => new TaskCompletionSource<string>().Task; // the process dies mid-run
        var job = f.A.Messaging.AssignWork(f.B.Id, Job("report", ["make", "again"], resume: true));
        var chat = f.A.Messaging.AssignWork(f.B.Id, new SwarmWorkRequestBody { Title = "Think", Goal = "Think" });
        await Until(() => f.B.Audit.Get(job.WorkId)?.Status == "Running" && f.B.Audit.Get(chat.WorkId)?.Status == "Running");

        await f.B.RestartAsync();
        Assert.Contains("hello again", (await Finished(f.A, job.WorkId, "Completed")).LastReplyText);
        await Finished(f.A, chat.WorkId, "Failed");
        Assert.Equal(("Completed", "Failed"), (f.B.Audit.Get(job.WorkId)!.Status, f.B.Audit.Get(chat.WorkId)!.Status));
    }

    private static SwarmWorkRequestBody Job(string id, string[] arguments, string? handoffName = null, bool resume = false,
        bool returnArtifacts = false) => new()
    {
        Title = "Run " + id,
        Goal = "Run " + id,
        ExecutionMode = "job",
        RequestedJobId = id,
        JobArguments = arguments,
        HandoffName = handoffName,
        ResumeAfterRestart = resume,
        ReturnArtifactsToRequester = returnArtifacts
    };

    private static async Task<WorkAuditRecord> Finished(Device device, string workId, string? status = null)
    {
        WorkAuditRecord? record = null;
        await Until(() => (record = device.Audit.Get(workId)) is { IsTerminal: true });
        if (status is not null)
            Assert.Equal(status, record!.Status);
        return record!;
    }

    private static async Task Until(Func<bool> condition, int seconds = 20)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException("The condition did not hold in time.");
            await Task.Delay(50);
        }
    }

    /// <summary>Stands in for the provider router on a device: job orders take its job lane.</summary>
    public sealed class Lane(Device device) : IProgressAwareInboundMessageHandler
    {
        public Func<InboundAgentMessage, IWorkProgressSink, CancellationToken, Task<string>>? Run { get; set; }

        public Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
            => HandleAsync(message, NullWorkProgressSink.Instance, ct);

        public Task<string> HandleAsync(InboundAgentMessage message, IWorkProgressSink progress, CancellationToken ct)
        {
            var request = SwarmWorkRequestBody.TryParse(message);
            if (Run is { } run)
                return run(message, progress, ct);
            if (request?.ExecutionMode != "job")
                return Task.FromResult("done: " + request?.Goal);
            var job = device.Jobs.Find(request.RequestedJobId!);
            return job is null
                ? Task.FromResult($"[agent error] Job '{request.RequestedJobId}' is not advertised on this computer.")
                : new JobAgentHandler(job, device.Handoff, NullLogger<JobAgentHandler>.Instance,
                    new FileTransferWorkArtifactReturner(device.Files), id => id == device.Id).HandleAsync(message, progress, ct);
        }
    }

    public sealed class Fixture : IAsyncLifetime
    {
        public Device A { get; private set; } = null!;
        public Device B { get; private set; } = null!;

        public async Task InitializeAsync()
        {
            A = await Device.StartAsync("A");
            B = await Device.StartAsync("B");
            Device.Pair(A, B);
            var work = Directory.CreateDirectory(Path.Combine(B.Dir, "work", "scripts")).Parent!.FullName;
            File.WriteAllText(Path.Combine(work, "scripts", "make.sh"),
                "echo \"hello $1\"\nmkdir -p out\necho \"$1\" > out/result.txt\necho extra > extra.txt\necho CYRINIX_ARTIFACT=extra.txt\n");
            File.WriteAllText(B.Jobs.FilePath, JsonSerializer.Serialize(new object[]
            {
                new { id = "report", command = "/bin/sh", workingDirectory = work, scriptDirectory = "scripts", allowArguments = true,
                    maxArguments = 2, allowedPeerDeviceIds = new[] { A.Id }, artifacts = new[] { "out/result.txt" } },
                new { id = "private", command = "/bin/echo hi", allowedPeerDeviceIds = new[] { "someone-else" } },
                new { id = "private-echo", command = "/bin/echo hi" },
                new { id = "idle", command = "sleep 30", idleTimeoutSeconds = 1 },
            }));
        }

        public async Task DisposeAsync()
        {
            await A.DisposeAsync();
            await B.DisposeAsync();
        }
    }

    /// <summary>One device's agent lane in its own data directory.</summary>
    public sealed class Device : IAsyncDisposable
    {
        private LanListener? _listener;

        private Device(string name)
        {
            Dir = Directory.CreateTempSubdirectory("cyrinix-lane-").FullName;
            Peers = new PairedPeerStore(Path.Combine(Dir, "peers.db"));
            Id = Peers.GetOrCreateLocalDeviceId();
            Name = name;
            Audit = new WorkAuditStore(Path.Combine(Dir, "work-audit.db"));
            Store = new AgentMessageStore(Path.Combine(Dir, "agent-lane.db"));
            Jobs = new JobCatalog(Path.Combine(Dir, "jobs.json"), NullLogger.Instance);
            Files = new FileTransferService(Peers, Client, NullLoggerFactory.Instance, new SharedFolderPolicy(() => [Handoff]),
                new DenyAllFileTransferApprover(), () => (Id, Name), () => Dir, () => Handoff, () => Dir);
            Lane = new Lane(this);
            Messaging = NewService();
        }

        public string Dir { get; }
        public string Id { get; }
        public string Name { get; }
        public int Port { get; set; }
        public PairedPeerStore Peers { get; }
        public WorkAuditStore Audit { get; }
        public AgentMessageStore Store { get; }
        public JobCatalog Jobs { get; }
        public FileTransferService Files { get; }
        public Lane Lane { get; }
        public LanClient Client { get; } = new(NullLogger<LanClient>.Instance);
        public AgentMessagingService Messaging { get; private set; }
        public string Handoff => Path.Combine(Dir, "Agent Handoff");

        public static async Task<Device> StartAsync(string name, int? listenPort = 0, bool bridge = true)
        {
            var device = new Device(name);
            device.Messaging.SetInboundHandler(bridge ? device.Lane : null);
            if (listenPort is { } port)
                await device.ListenAsync(port);
            return device;
        }

        public async Task ListenAsync(int port)
        {
            _listener = new LanListener(port, async (env, remote, ct) =>
                    await Files.HandleEnvelopeAsync(env, remote, ct) ?? await Messaging.HandleEnvelopeAsync(env, remote, ct),
                NullLogger<LanListener>.Instance, bindAddress: IPAddress.Loopback);
            await _listener.StartAsync(default);
            Port = _listener.ActualPort;
        }

        /// <summary>The service goes away without finishing its runs, and a new one opens the same stores.</summary>
        public async Task RestartAsync()
        {
            await Messaging.DisposeAsync();
            Lane.Run = null;
            Messaging = NewService();
            Messaging.SetInboundHandler(Lane);
        }

        private AgentMessagingService NewService() => new(Peers, Client, NullLogger<AgentMessagingService>.Instance,
            () => (Id, Name), Audit, Store);

        public static void Pair(Device a, Device b)
        {
            var secret = RandomNumberGenerator.GetBytes(32);
            foreach (var (self, other) in new[] { (a, b), (b, a) })
                self.Peers.Upsert(new PairedPeer
                {
                    DeviceId = other.Id, DisplayName = other.Name, Platform = "linux", SharedSecret = secret,
                    LastKnownHost = "127.0.0.1", LastKnownDataPort = other.Port
                });
        }

        public static CyriNixEnvelope Signed(Device from, Device to, string body)
        {
            var envelope = new CyriNixEnvelope
            {
                Kind = EnvelopeKind.AgentMessage,
                TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                Nonce = Guid.NewGuid().ToString("N"),
                SenderDeviceId = from.Id,
                SenderDisplayName = from.Name,
                Body = body
            };
            EnvelopeCodec.Sign(envelope, to.Peers.Get(from.Id)!.SharedSecret);
            return envelope;
        }

        public async ValueTask DisposeAsync()
        {
            await Messaging.DisposeAsync();
            if (_listener is not null)
                await _listener.DisposeAsync();
            Audit.Dispose();
            Store.Dispose();
            Peers.Dispose();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
