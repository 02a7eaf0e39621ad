/*
 * Runs a loopback-only HTTPS endpoint through which business accounts submit job operations. Each
 * account is pinned to one owner, sender and paired peer device. Accepted operations are journaled
 * in a local SQLite file and assigned to that peer as swarm work. ConfigureAsync writes account
 * metadata under a revision check. Each request is authenticated by the hash of its bearer
 * credential, then routed to an identity probe, a receipt lookup or operation acceptance.
 * Configuration and acceptance share one semaphore, and Start replays the journal before
 * listening.
 */
using System.Data;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using CyriNix.Core.Control;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;

namespace CyriNix.Core.Business;

public sealed class BusinessDeviceReceiver : IAsyncDisposable
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading for account metadata and wire
    /// payloads. The journaled work request is serialized without these options and is read back
    /// the same way in RecoverJournal.
    /// </summary>
    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly string _path;
    private readonly string _receiverId;
    private readonly AgentMessagingService _messaging;
    private readonly PairedPeerStore _peers;
    /// <summary>
    /// Fetches the live capability snapshot for a peer device id. The identity probe and operation
    /// acceptance both call it, and any non-cancellation failure becomes "not dispatchable" or a
    /// 503 respectively.
    /// </summary>
    private readonly Func<string, CancellationToken, Task<AgentCapabilitySnapshot>> _capabilities;
    /// <summary>
    /// Serializes account configuration and operation acceptance, so the revision check, credential
    /// uniqueness scan, quota count and journal insert each see a stable table.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Cancelled on dispose. It ends the accept loop and, through linked tokens, every in-flight
    /// request.
    /// </summary>
    private readonly CancellationTokenSource _stop = new();
    private TcpListener _listener;
    private Task _loop;
    private X509Certificate2 _certificate;
    /// <summary>
    /// Set to 1 by the first DisposeAsync call so cleanup runs once.
    /// </summary>
    private int _disposed;

    public int Port { get; private set; }
    public string CertificateThumbprint => _certificate?.Thumbprint;

    /// <summary>
    /// Invoked right after an accepted operation commits and before it is assigned to the peer.
    /// </summary>
    internal Action JournalCommitted { get; set; }

    public BusinessDeviceReceiver(string directory, string receiverId,
        AgentMessagingService messaging, PairedPeerStore peers,
        Func<string, CancellationToken, Task<AgentCapabilitySnapshot>> capabilities)
    {
        Directory.CreateDirectory(directory);
        _path = Path.Combine(directory, "business-dispatch.db");
        _receiverId = receiverId;
        _messaging = messaging;
        _peers = peers;
        _capabilities = capabilities;
        // Creates both tables on first use. Operations are keyed by account and caller operation
        // id, while work and message ids must also be unique across all accounts.
        using var db = Open();
        using var command = db.CreateCommand();
        command.CommandText = """
CREATE TABLE IF NOT EXISTS business_accounts(account_id TEXT PRIMARY KEY, metadata TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS business_operations(account_id TEXT NOT NULL, operation_id TEXT NOT NULL,
    fingerprint TEXT NOT NULL, work_id TEXT NOT NULL UNIQUE, message_id TEXT NOT NULL UNIQUE,
    request_json TEXT NOT NULL, accepted_day TEXT NOT NULL, PRIMARY KEY(account_id,operation_id));
""";
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Each caller opens its own connection and disposes it; no connection is shared between
    /// requests.
    /// </summary>
    private SqliteConnection Open()
    {
        var db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _path }.ToString());
        db.Open(); return db;
    }

    /// <summary>
    /// Uppercase hex SHA-256 of the UTF-8 text, always 64 ASCII characters. Only this hash of a
    /// credential is ever stored.
    /// </summary>
    private static string TokenHash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));

    /// <summary>
    /// An account can take new work only while enabled and before its expiry. Disabled or expired
    /// accounts still authenticate and can still read receipts.
    /// </summary>
    private static bool Live(BusinessDeviceAccount account) => account.Enabled && account.ExpiresAtUtc > DateTimeOffset.UtcNow;

    /// <summary>
    /// Lists every stored account, projected into anonymous objects that leave out the credential
    /// hash.
    /// </summary>
    public IReadOnlyList<object> Accounts()
    {
        using var db = Open(); using var command = db.CreateCommand();
        command.CommandText = "SELECT metadata FROM business_accounts";
        using var reader = command.ExecuteReader();
        var result = new List<object>();
        while (reader.Read())
        {
            var value = JsonSerializer.Deserialize<BusinessDeviceAccount>(reader.GetString(0), Json)!;
            result.Add(new { value.AccountId, value.OwnerUserId, value.Sender, value.ReceiverId,
                value.PeerDeviceId, value.AllowedJobIds, value.ExpiresAtUtc, value.Enabled,
                value.DailyLimit, value.Revision });
        }
        return result;
    }

    public async Task ConfigureAsync(BusinessDeviceAccountSetup setup, CancellationToken ct)
    {
        // The flag is true when any bound fails, and the setup is then rejected. The bounds are:
        // identity strings non-blank and at most 320 chars; credential 43 to 200 chars; expiry
        // within the next 90 days; daily limit 1 to 100; 1 to 20 distinct non-blank job ids of at
        // most 100 chars; and a peer that is already paired.
        bool valid =
            new[] { setup.AccountId, setup.OwnerUserId, setup.Sender, setup.PeerDeviceId }.Any(x =>
                string.IsNullOrWhiteSpace(x) || x.Length > 320) ||
            string.IsNullOrWhiteSpace(setup.Credential) || setup.Credential.Length is < 43 or > 200 ||
            setup.ExpiresAtUtc <= DateTimeOffset.UtcNow ||
            setup.ExpiresAtUtc > DateTimeOffset.UtcNow.AddDays(90) ||
            setup.DailyLimit is < 1 or > 100 ||
            setup.AllowedJobIds is not { Count: >= 1 and <= 20 } ||
            setup.AllowedJobIds.Any(x => string.IsNullOrWhiteSpace(x) || x.Length > 100) ||
            setup.AllowedJobIds.Distinct(StringComparer.Ordinal).Count() != setup.AllowedJobIds.Count ||
            _peers.Get(setup.PeerDeviceId) is null;
        if (valid)
            throw new ArgumentException("Exact paired identity, owner, scoped credential, jobs, expiry and bounds are required.");
        // Validation above runs before the gate is taken; the revision check and the write below
        // run inside the gate and one transaction.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            using var db = Open(); using var tx = db.BeginTransaction();
            var existing = Account(db, setup.AccountId, tx);
            // Optimistic concurrency: a new account must pass ExpectedRevision 0 and is stored as
            // revision 1; the next update must pass 1 and stores 2. An existing account also keeps
            // its owner, peer, sender and receiver fixed.
            if ((existing?.Revision ?? 0) != setup.ExpectedRevision ||
                existing is not null && (existing.OwnerUserId != setup.OwnerUserId ||
                existing.PeerDeviceId != setup.PeerDeviceId || existing.Sender != setup.Sender ||
                existing.ReceiverId != _receiverId))
                throw new InvalidOperationException("Account revision or pinned identity changed; use a new account for a different owner or peer.");
            var account = new BusinessDeviceAccount(setup.AccountId, setup.OwnerUserId, setup.Sender,
                _receiverId, setup.PeerDeviceId, setup.AllowedJobIds, TokenHash(setup.Credential),
                setup.ExpiresAtUtc, setup.Enabled, setup.DailyLimit, setup.ExpectedRevision + 1);
            // Scans every other account so that no two accounts share a credential hash.
            // Authenticate relies on this, because it returns the first account whose hash matches
            // the bearer token.
            using (var found = db.CreateCommand())
            {
                found.Transaction = tx;
                found.CommandText = "SELECT metadata FROM business_accounts WHERE account_id<>$id";
                found.Parameters.AddWithValue("$id", account.AccountId);
                using var readerAccounts = found.ExecuteReader();
                while (readerAccounts.Read())
                    if (JsonSerializer.Deserialize<BusinessDeviceAccount>(readerAccounts.GetString(0), Json)!.CredentialHash == account.CredentialHash)
                        throw new InvalidOperationException("Each account requires a distinct scoped credential.");
            }
            using var command = db.CreateCommand();
            command.Transaction = tx;
            // The upsert replaces the whole metadata JSON, including the new revision and
            // credential hash.
            command.CommandText = "INSERT INTO business_accounts VALUES($id,$json) ON CONFLICT(account_id) DO UPDATE SET metadata=excluded.metadata";
            command.Parameters.AddWithValue("$id", account.AccountId);
            command.Parameters.AddWithValue("$json", JsonSerializer.Serialize(account, Json));
            command.ExecuteNonQuery();
            tx.Commit();
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Returns null when no row matches. The optional transaction lets ConfigureAsync read inside
    /// its own write transaction.
    /// </summary>
    private static BusinessDeviceAccount? Account(SqliteConnection db, string id, SqliteTransaction? tx = null)
    {
        using var command = db.CreateCommand();
        command.Transaction = tx;
        command.CommandText = "SELECT metadata FROM business_accounts WHERE account_id=$id";
        command.Parameters.AddWithValue("$id", id);
        return command.ExecuteScalar() is string value ? JsonSerializer.Deserialize<BusinessDeviceAccount>(value, Json) : null;
    }

    private BusinessDeviceAccount? Authenticate(CyriNix.Core.Control.HttpMini.Request request)
    {
        // The 207-character cap is the 7-character "Bearer " prefix plus the 200-character
        // credential maximum.
        if (!request.Headers.TryGetValue("Authorization", out var header) || !header.StartsWith("Bearer ", StringComparison.Ordinal) || header.Length > 207) return null;
        // The presented token is hashed the same way as stored credentials. It is then compared in
        // fixed time against each account bound to this receiver, and the first match wins.
        var presented = TokenHash(header[7..]);
        using var db = Open(); using var command = db.CreateCommand();
        command.CommandText = "SELECT metadata FROM business_accounts";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var account = JsonSerializer.Deserialize<BusinessDeviceAccount>(reader.GetString(0), Json)!;
            if (account.ReceiverId == _receiverId && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(account.CredentialHash), Encoding.ASCII.GetBytes(presented))) return account;
        }
        return null;
    }

    internal async Task<(int Status, string Body)> RouteAsync(CyriNix.Core.Control.HttpMini.Request request, CancellationToken ct)
    {
        // Every route requires a matching credential; unknown tokens get 401 with no detail.
        var account = Authenticate(request);
        if (account is null) return (401, "{}");
        // The identity probe runs outside the gate. It reports dispatchable only when the account
        // is live and the peer is paired. The peer's capabilities must also name this device,
        // enable the agent bridge at lane version 2 or higher, and offer at least one available
        // allowed job.
        if (request.Method == "GET" && request.Path == "/business/v1/identity")
        {
            bool dispatchable = false;
            if (Live(account) && _peers.Get(account.PeerDeviceId) is not null)
            {
                try
                {
                    var capabilities = await _capabilities(account.PeerDeviceId, ct).ConfigureAwait(false);
                    dispatchable = capabilities.DeviceId == account.PeerDeviceId &&
                        capabilities.AgentBridgeEnabled && capabilities.LaneVersion >= 2 &&
                        capabilities.Jobs.Any(j => j.Available && account.AllowedJobIds.Contains(j.JobId, StringComparer.Ordinal));
                }
                catch (Exception ex) when (ex is not OperationCanceledException) { dispatchable = false; }
            }
            return (200, JsonSerializer.Serialize(new SwarmCore.Agent.BusinessDispatch.BusinessAdapterIdentity(
                account.ReceiverId, account.AccountId, account.Sender, "device", true, dispatchable), Json));
        }
        // Everything below runs under the gate, so duplicate checks, quota counting and the
        // journal insert cannot interleave with another request or with a configuration change.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            using var db = Open();
            // Reloads the account inside the gate so that a configuration committed after
            // authentication is seen.
            account = Account(db, account!.AccountId)!;
            if (request.Method == "GET" && request.Path.StartsWith("/business/v1/operations/", StringComparison.Ordinal))
                return Receipt(db, account, Uri.UnescapeDataString(request.Path["/business/v1/operations/".Length..]));
            if (request.Method != "POST" || request.Path != "/business/v1/operations") return (404, "{}");
            // Bodies over 16,000 characters are refused, as is any request while no work audit is
            // available, since receipts read from it.
            if (request.Body.Length > 16_000 || _messaging.WorkAudit is null) return (400, "{}");
            var operation = JsonSerializer.Deserialize<SwarmCore.Agent.BusinessDispatch.BusinessAdapterOperation>(request.Body, Json);
            var action = operation?.Action;
            // The wire operation must be self-consistent. Its id must equal the action's message
            // id, and its fingerprint must match one recomputed from the action. The action's
            // channel, account, owner, sender and target must all match the pinned account.
            if (operation is null || action is null || operation.OperationId != action.MessageId ||
                string.IsNullOrWhiteSpace(operation.OperationId) || operation.OperationId.Length > 320 ||
                operation.OperationId.Any(char.IsControl) ||
                operation.Fingerprint != SwarmCore.Agent.BusinessDispatch.BusinessAdapterWire.Fingerprint(action) ||
                action.Channel != "device" || action.AccountId != account.AccountId ||
                action.OwnerUserId != account.OwnerUserId || action.Sender != account.Sender ||
                action.Target != account.PeerDeviceId)
                return (400, "{}");
            // Replays are idempotent: the same operation id with the same fingerprint returns the
            // stored receipt, while a different fingerprint for that id is a 409 conflict. This
            // runs before the liveness check, so replays still answer after expiry.
            using (var existing = db.CreateCommand())
            {
                existing.CommandText = "SELECT fingerprint FROM business_operations WHERE account_id=$id AND operation_id=$op";
                existing.Parameters.AddWithValue("$id", account.AccountId);
                existing.Parameters.AddWithValue("$op", operation.OperationId);
                if (existing.ExecuteScalar() is string fingerprint)
                    return fingerprint == operation.Fingerprint ? Receipt(db, account, operation.OperationId) : (409, "{}");
            }
            if (!Live(account) || _peers.Get(account.PeerDeviceId) is null) return (403, "{}");
            // The action body carries the job task. Malformed JSON here or in the operation above
            // is caught below and returned as 400.
            var task = JsonSerializer.Deserialize<BusinessDeviceTask>(action.Body, Json);
            // The task must target the pinned peer and an allowed job. Timeout must be 1 to 600
            // seconds and idle timeout 1 to 120 seconds. At most 20 non-null arguments of up to
            // 1,000 characters are allowed, and the subject must be 1 to 200 characters.
            if (task is null || task.PeerDeviceId != account.PeerDeviceId || !account.AllowedJobIds.Contains(task.JobId, StringComparer.Ordinal) ||
                task.TimeoutSeconds is < 1 or > 600 || task.IdleTimeoutSeconds is < 1 or > 120 ||
                task.Arguments is null || task.Arguments.Count > 20 || task.Arguments.Any(x => x is null || x.Length > 1_000) ||
                string.IsNullOrWhiteSpace(action.Subject) || action.Subject.Length > 200) return (400, "{}");
            AgentCapabilitySnapshot capabilities;
            // A capability lookup failure other than cancellation becomes 503; cancellation
            // propagates to the caller.
            try { capabilities = await _capabilities(account.PeerDeviceId, ct).ConfigureAwait(false); }
            catch (Exception ex) when (ex is not OperationCanceledException) { return (503, "{}"); }
            // The peer must currently offer the requested job as available. If arguments are
            // supplied, that job must also accept them.
            if (capabilities.DeviceId != account.PeerDeviceId || !capabilities.AgentBridgeEnabled ||
                capabilities.LaneVersion < 2 || !capabilities.Jobs.Any(j => j.JobId == task.JobId &&
                j.Available && (task.Arguments.Count == 0 || j.AcceptsArguments))) return (403, "{}");
            // The quota check and the insert share one transaction; returning 429 disposes it
            // uncommitted.
            using var tx = db.BeginTransaction();
            using var quota = db.CreateCommand();
            quota.Transaction = tx;
            quota.CommandText = "SELECT COUNT(*) FROM business_operations WHERE account_id=$id AND accepted_day=$day";
            quota.Parameters.AddWithValue("$id", account.AccountId);
            // Days are UTC calendar strings, so the count resets at UTC midnight. With DailyLimit
            // 5, the sixth acceptance on one day gets 429. Replays found earlier never reach this
            // count.
            quota.Parameters.AddWithValue("$day", DateTimeOffset.UtcNow.ToString("yyyy-MM-dd"));
            if ((long)quota.ExecuteScalar()! >= account.DailyLimit) return (429, "{}");
            // Deterministic id: SHA-256 over the account id, a newline and the operation id,
            // keeping the first 32 hex characters lowercased. This is the message id and, prefixed
            // with "business-", the work id, so the same operation always maps to the same work.
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(account.AccountId + "\n" + operation.OperationId))).Substring(0, 32).ToLowerInvariant();
            var work = new SwarmWorkRequestBody
            {
                WorkId = "business-" + hash,
                Title = action.Subject,
                Goal = "Run the explicitly configured business job and report its actual result.",
                ExecutionMode = "job",
                RequestedJobId = task.JobId,
                JobArguments = task.Arguments,
                TimeoutSeconds = task.TimeoutSeconds,
                IdleTimeoutSeconds = task.IdleTimeoutSeconds,
                CreatedAtMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ResumeAfterRestart = false,
                ReturnArtifactsToRequester = false
            };
            // The journal row holds the full serialized work request, so RecoverJournal can
            // reassign it after a restart.
            using var insert = db.CreateCommand();
            insert.Transaction = tx;
            insert.CommandText = "INSERT INTO business_operations VALUES($account,$operation,$fingerprint,$work,$message,$request,$day)";
            insert.Parameters.AddWithValue("$account", account.AccountId);
            insert.Parameters.AddWithValue("$operation", operation.OperationId);
            insert.Parameters.AddWithValue("$fingerprint", operation.Fingerprint);
            insert.Parameters.AddWithValue("$work", work.WorkId);
            insert.Parameters.AddWithValue("$message", hash);
            insert.Parameters.AddWithValue("$request", JsonSerializer.Serialize(work));
            insert.Parameters.AddWithValue("$day", DateTimeOffset.UtcNow.ToString("yyyy-MM-dd"));
            insert.ExecuteNonQuery();
            tx.Commit();
            // Commit precedes assignment. A stop between them leaves a journaled row that
            // RecoverJournal assigns on the next Start, if the account is still live and the peer
            // still paired.
            JournalCommitted?.Invoke();
            _messaging.AssignWorkOnce(account.PeerDeviceId, work, hash);
            // Newly accepted operations answer with the same receipt shape as a replay.
            return Receipt(db, account, operation.OperationId);
        }
        catch (JsonException) { return (400, "{}"); }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Builds the receipt from the journal row and the work audit. Success is true only when the
    /// audit records status "Completed", so a just-accepted or still-running operation reports
    /// false. The reference is "cyrinix:" plus the work id.
    /// </summary>
    private (int Status, string Body) Receipt(SqliteConnection db, BusinessDeviceAccount account, string id)
    {
        using var command = db.CreateCommand();
        command.CommandText = "SELECT fingerprint,work_id,message_id,request_json FROM business_operations WHERE account_id=$account AND operation_id=$op";
        command.Parameters.AddWithValue("$account", account.AccountId); command.Parameters.AddWithValue("$op", id);
        using var reader = command.ExecuteReader();
        if (!reader.Read()) return (404, "{}");
        var fingerprint = reader.GetString(0);
        var workId = reader.GetString(1);
        reader.GetString(2);
        reader.GetString(3);
        reader.Close();
        var audit = _messaging.WorkAudit?.Get(workId);
        bool success = audit?.Status == "Completed";
        var reference = "cyrinix:" + workId;
        return (200, JsonSerializer.Serialize(new SwarmCore.Agent.BusinessDispatch.BusinessAdapterReceipt(
            id, fingerprint, account.AccountId, account.ReceiverId, true, success, reference), Json));
    }

    /// <summary>
    /// Looks up the certificate by thumbprint in CurrentUser/My, asking only for certificates that
    /// pass validation. It requires exactly one match with a private key; more than one such match
    /// makes SingleOrDefault throw.
    /// </summary>
    public void StartHttps(BusinessDeviceHttpsSetup setup)
    {
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        using var certificate = store.Certificates.Find(X509FindType.FindByThumbprint, setup.CertificateThumbprint, true)
            .Cast<X509Certificate2>()
            .SingleOrDefault(x => x.HasPrivateKey)
            ?? throw new InvalidOperationException("A valid trusted HTTPS certificate with its private key is required in CurrentUser/My.");
        // The store's certificate object is disposed when this method returns; Start keeps its own
        // new certificate object built from it.
        Start(certificate, setup.Port);
    }

    internal void Start(X509Certificate2 certificate, int port)
    {
        // Start runs once per instance. Port 0 is allowed and lets the system choose, with the
        // bound port read back into Port.
        if (_listener is not null || !certificate.HasPrivateKey || port is < 0 or > 65535)
            throw new InvalidOperationException("Invalid or already running HTTPS receiver.");
        // Pending journal entries are reassigned before the listener accepts new work.
        RecoverJournal();
        _certificate = new X509Certificate2(certificate);
        // Binds to the IPv4 loopback address only, so the endpoint is reachable only from this
        // machine.
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        // Accept loop: each connection is served on its own untracked task. The loop ends when the
        // stop token cancels the pending accept.
        _loop = Task.Run(async () =>
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(_stop.Token).ConfigureAwait(false); }
                catch (OperationCanceledException) { break; }
                _ = ServeAsync(client);
            }
        });
    }

    /// <summary>
    /// Reads all journal rows first and closes the reader. It then reassigns each operation whose
    /// account is still live and whose peer is still paired, reusing the stored message id and work
    /// request. Rows are not deleted here, so each Start reassigns every eligible operation again.
    /// </summary>
    internal void RecoverJournal()
    {
        using var db = Open();
        using var command = db.CreateCommand();
        command.CommandText = "SELECT account_id,message_id,request_json FROM business_operations";
        var operations = new List<(string Account, string Message, string Work)>();
        using (var reader = command.ExecuteReader())
        {
            while (reader.Read())
                operations.Add((reader.GetString(0), reader.GetString(1), reader.GetString(2)));
        }
        foreach (var operation in operations)
        {
            var account = Account(db, operation.Account);
            if (account is null || !Live(account) || _peers.Get(account.PeerDeviceId) is null) continue;
            var work = JsonSerializer.Deserialize<SwarmWorkRequestBody>(operation.Work)!;
            _messaging.AssignWorkOnce(account.PeerDeviceId, work, operation.Message);
        }
    }

    /// <summary>
    /// Serves one request per connection: a TLS 1.2 or 1.3 handshake, one request read, routing,
    /// and one response. All of it is bounded by a 30-second timeout linked to the stop token.
    /// </summary>
    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token))
        {
            timeout.CancelAfter(TimeSpan.FromSeconds(30));
            // Any failure, including handshake errors and timeouts, is swallowed, and the using
            // block closes the client.
            try
            {
                await using var stream = new SslStream(client.GetStream());
                await stream.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
                {
                    ServerCertificate = _certificate,
                    EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12 |
                                          System.Security.Authentication.SslProtocols.Tls13
                }, timeout.Token).ConfigureAwait(false);
                var request = await HttpMini.ReadRequestAsync(stream, timeout.Token).ConfigureAwait(false);
                // A null request ends the connection without a response.
                if (request is null) return;
                (int Status, string Body) response;
                // Routing failures other than cancellation become a bare 500. Cancellation falls
                // to the outer handler and drops the connection without a reply.
                try { response = await RouteAsync(request, timeout.Token).ConfigureAwait(false); }
                catch (Exception ex) when (ex is not OperationCanceledException) { response = (500, "{}"); }
                await HttpMini.WriteResponseAsync(stream, response.Status, response.Body, timeout.Token).ConfigureAwait(false);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Runs its shutdown once: cancels the stop token, stops the listener and waits for the accept
    /// loop. It then disposes the certificate copy and the token source. Connection tasks already
    /// started are not awaited.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        _stop.Cancel();
        _listener?.Stop();
        if (_loop is not null) try { await _loop.ConfigureAwait(false); } catch (System.Net.Sockets.SocketException) { }
        _certificate?.Dispose();
        _stop.Dispose();
    }
}
