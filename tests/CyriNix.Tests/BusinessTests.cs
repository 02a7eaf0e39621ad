/*
 * Business-device operations end to end: host A's control channel configures business accounts
 * pinned to B and starts A's loopback HTTPS receiver with a self-signed certificate the fixture
 * makes and puts in the current user's store (My, and Root so the receiver finds it valid); a
 * business system then calls /business/v1/* with an account's bearer credential, and the work runs
 * as a job from B's jobs.json. Opens sockets: run inside `unshare -n`.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using CyriNix.Core.Business;
using CyriNix.Core.Services;
using SwarmCore.Agent.BusinessDispatch;
using Xunit;

namespace CyriNix.Tests;

public class BusinessTests(BusinessTests.Fixture f) : IClassFixture<BusinessTests.Fixture>
{
    [Fact]
    public async Task Identity_needs_the_credential_and_an_operation_runs_once_on_the_pinned_peer()
    {
        var key = await f.AccountAsync("acme", ["hello"]);
        var (status, identity) = await f.SendAsync(HttpMethod.Get, "identity", key);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.True(identity.GetProperty("dispatchable").GetBoolean());
        Assert.Equal("acme", HostDevice.Text(identity, "accountId"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await f.SendAsync(HttpMethod.Get, "identity", null)).Status);
        Assert.Equal(HttpStatusCode.Unauthorized, (await f.SendAsync(HttpMethod.Get, "identity", new string('x', 64))).Status);

        var (first, receipt) = await f.SendAsync(HttpMethod.Post, "operations", key, f.Operation("acme", "op-1", "hello"));
        Assert.Equal(HttpStatusCode.OK, first);
        var (again, replay) = await f.SendAsync(HttpMethod.Post, "operations", key, f.Operation("acme", "op-1", "hello"));
        Assert.Equal(HttpStatusCode.OK, again);
        Assert.Equal(HostDevice.Text(receipt, "reference"), HostDevice.Text(replay, "reference"));
        Assert.Equal(HostDevice.Text(receipt, "fingerprint"), HostDevice.Text(replay, "fingerprint"));
        Assert.Equal(HttpStatusCode.Conflict, (await f.SendAsync(HttpMethod.Post, "operations", key, f.Operation("acme", "op-1", "hello", "Changed"))).Status);

        // B runs the job; A's receipt reports the work completed, under the one work id.
        var workId = HostDevice.Text(receipt, "reference")["cyrinix:".Length..];
        JsonElement report = default;
        await HostDevice.Until(() =>
        {
            report = f.SendAsync(HttpMethod.Get, "operations/op-1", key).Result.Body;
            return report.GetProperty("success").GetBoolean();
        }, 20);
        Assert.Equal("op-1", HostDevice.Text(report, "operationId"));
        var ran = f.B.Host.WorkAudit.Get(workId)!;
        Assert.Equal((f.A.Id, "job", "Completed"), (ran.PeerDeviceId, ran.ExecutionMode, ran.Status));
    }

    [Fact]
    public async Task Disallowed_jobs_missing_capabilities_expiry_and_the_daily_limit_are_refused()
    {
        var brief = await f.AccountAsync("brief", ["hello"], expires: DateTimeOffset.UtcNow.AddSeconds(3));
        var key = await f.AccountAsync("strict", ["hello", "ghost"], limit: 1);
        Assert.Equal(HttpStatusCode.BadRequest, (await f.SendAsync(HttpMethod.Post, "operations", key, f.Operation("strict", "s-0", "other"))).Status);
        Assert.Equal(HttpStatusCode.Forbidden, (await f.SendAsync(HttpMethod.Post, "operations", key, f.Operation("strict", "s-1", "ghost"))).Status);
        Assert.Equal(HttpStatusCode.OK, (await f.SendAsync(HttpMethod.Post, "operations", key, f.Operation("strict", "s-2", "hello"))).Status);
        Assert.Equal(HttpStatusCode.TooManyRequests, (await f.SendAsync(HttpMethod.Post, "operations", key, f.Operation("strict", "s-3", "hello"))).Status);

        await HostDevice.Until(() => DateTimeOffset.UtcNow > f.Expiry("brief"));
        Assert.False((await f.SendAsync(HttpMethod.Get, "identity", brief)).Body.GetProperty("dispatchable").GetBoolean());
        Assert.Equal(HttpStatusCode.Forbidden, (await f.SendAsync(HttpMethod.Post, "operations", brief, f.Operation("brief", "b-1", "hello"))).Status);
    }

    /// <summary>Two paired hosts; B offers the job "hello"; A's business receiver runs on HTTPS.</summary>
    public sealed class Fixture : TwoHosts, IAsyncLifetime
    {
        private static readonly string Stores = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet", "corefx");
        private readonly bool _storesExisted = Directory.Exists(Stores);
        private readonly Dictionary<string, DateTimeOffset> _expiry = [];
        private X509Certificate2 _certificate = null!;
        private HttpClient _client = null!;
        private int _port;

        /// <summary>B's agent bridge on, so it takes work from A.</summary>
        protected override void Configure(CyriNixHostOptions options) => options.EnableAgentBridgeByDefault = true;

        public new async Task InitializeAsync()
        {
            await base.InitializeAsync();
            File.WriteAllText(Path.Combine(B.DataDirectory, "jobs.json"), """[{ "id": "hello", "command": "/bin/echo hello" }]""");

            // A subject of its own, which no system certificate shares, so the chain is built from this one.
            using var key = RSA.Create(2048);
            var request = new CertificateRequest($"CN=CyriNix business test {Guid.NewGuid():N}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
            _certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
            foreach (var name in new[] { StoreName.My, StoreName.Root })
            {
                using var store = new X509Store(name, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(_certificate);
            }

            var (status, started) = await A.HttpAsync(HttpMethod.Post, "/v1/business/https", new { certificateThumbprint = _certificate.Thumbprint, port = 0 });
            Assert.True(status == HttpStatusCode.OK, started.ToString());
            _port = started.GetProperty("port").GetInt32();
            _client = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (_, presented, _, _) => presented?.Thumbprint == _certificate.Thumbprint,
            });
        }

        public new async Task DisposeAsync()
        {
            _client?.Dispose();
            await base.DisposeAsync();
            foreach (var name in new[] { StoreName.My, StoreName.Root })
            {
                using var store = new X509Store(name, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Remove(_certificate);
            }
            _certificate.Dispose();
            if (!_storesExisted) Directory.Delete(Stores, recursive: true);
        }

        public DateTimeOffset Expiry(string account) => _expiry[account];

        /// <summary>Configures an account pinned to B through A's control channel; returns its credential.</summary>
        public async Task<string> AccountAsync(string id, string[] jobs, int limit = 5, DateTimeOffset? expires = null)
        {
            var credential = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            _expiry[id] = expires ?? DateTimeOffset.UtcNow.AddDays(1);
            var (status, answer) = await A.HttpAsync(HttpMethod.Post, "/v1/business/accounts",
                new BusinessDeviceAccountSetup(id, "owner@example.com", "erp", B.Id, jobs, credential, _expiry[id], DailyLimit: limit));
            Assert.True(status == HttpStatusCode.OK, answer.ToString());
            return credential;
        }

        /// <summary>An operation for B's job under the account, fingerprinted as a business adapter does.</summary>
        public BusinessAdapterOperation Operation(string account, string id, string job, string subject = "Nightly report")
        {
            var action = new BusinessAdapterAction
            {
                MessageId = id, Channel = "device", AccountId = account, OwnerUserId = "owner@example.com",
                Sender = "erp", Target = B.Id, Subject = subject,
                Body = JsonSerializer.Serialize(new BusinessDeviceTask { PeerDeviceId = B.Id, JobId = job, TimeoutSeconds = 60, IdleTimeoutSeconds = 30, Arguments = [] }, JsonSerializerOptions.Web),
            };
            return new BusinessAdapterOperation { OperationId = id, Fingerprint = BusinessAdapterWire.Fingerprint(action), Action = action };
        }

        /// <summary>One request to A's business receiver, with the bearer credential when given.</summary>
        public async Task<(HttpStatusCode Status, JsonElement Body)> SendAsync(HttpMethod method, string path, string? credential, object? body = null)
        {
            using var request = new HttpRequestMessage(method, $"https://127.0.0.1:{_port}/business/v1/{path}");
            if (credential is not null) request.Headers.Authorization = new("Bearer", credential);
            if (body is not null) request.Content = JsonContent.Create(body);
            using var response = await _client.SendAsync(request);
            return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
        }
    }
}
