/*
 * Runs ApiClient's calls against a local HttpListener that answers a single request. ServeOnce
 * picks a free port, gives the call a DiscoveryInfo that points at it, and returns the call's
 * result with the method, path, Authorization header and body the listener saw. The tests check
 * routes and bearer headers, JSON reading, and that error statuses or a refused connection give
 * null.
 */
using PubClient.Brivinor;
using PubClient.Brivinor.Models;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace PubClient.Tests
{
    public class ApiClientTests
    {
        private record Received(string Method, string Path, string? Authorization, string Body);

        /// <summary>
        /// Runs the call against an HttpListener on 127.0.0.1 that answers one request with the
        /// given status and body, and returns the call's result with the request it received.
        /// </summary>
        private static async Task<(T Result, Received Request)> ServeOnce<T>(int status, string answer, Func<DiscoveryInfo, Task<T>> call)
        {
            int port = FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The listener runs on a background task so the call can run here. It records the
            // request only after closing the response, so served finishes after the answer has
            // been sent.
            var served = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
                return new Received(context.Request.HttpMethod, context.Request.Url!.AbsolutePath, context.Request.Headers["Authorization"], body);
            });

            // Each 20-second WaitAsync turns a call that never reaches the listener, or never gets
            // its answer, into a TimeoutException instead of a test that hangs.
            var result = await call(new DiscoveryInfo { Name = "third-party", Domain = $"http://127.0.0.1:{port}", Path = "/third-party/v2" })
                .WaitAsync(TimeSpan.FromSeconds(20));
            return (result, await served.WaitAsync(TimeSpan.FromSeconds(20)));
        }

        private static int FreePort()
        {
            // Port 0 makes the OS choose an unused port. Stopping the probe frees that port, so
            // the caller can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public async Task GetClinicsAsync_ReadsTheRelatedAccountsWithTheBearerToken()
        {
            var (clinics, request) = await ServeOnce(200,
                """{"data":[{"accountId":7,"accountName":"North Clinic","accountAddress":"1 Main St","isPaired":false},{"accountId":9,"accountName":"South Clinic"}]}""",
                api => ApiClient.GetClinicsAsync("token-1", api));

            Assert.Equal("GET", request.Method);
            // The path is the DiscoveryInfo Path followed by the route, so "/third-party/v2" plus
            // "/related-accounts".
            Assert.Equal("/third-party/v2/related-accounts", request.Path);
            Assert.Equal("Bearer token-1", request.Authorization);
            // The second clinic has no address and no isPaired, yet it must still be read.
            Assert.Equal(new[] { 7, 9 }, clinics!.ConvertAll(c => c.AccountId));
            // A Clinic's ToString is expected to give its account name.
            Assert.Equal("North Clinic", clinics[0].ToString());
        }

        [Fact]
        public async Task PairWithClinicAsync_PutsTheAccountIdAndReadsTheTokens()
        {
            var (pair, request) = await ServeOnce(200,
                """{"Status":200,"Data":{"CompanyId":3,"OAuthResponse":{"access_token":"access-2","refresh_token":"refresh-2","token_type":"bearer","expires_in":3600}}}""",
                api => ApiClient.PairWithClinicAsync(new PairRequest { AccountId = 9 }, "token-1", api));

            Assert.Equal("PUT", request.Method);
            Assert.Equal("/third-party/v2/pair-account", request.Path);
            Assert.Equal("Bearer token-1", request.Authorization);
            // The request body must carry the account id under the PascalCase key "AccountId".
            Assert.Equal(9, JsonDocument.Parse(request.Body).RootElement.GetProperty("AccountId").GetInt32());
            Assert.Equal("access-2", pair.Data.OAuthResponse.AccessToken);
            Assert.Equal("refresh-2", pair.Data.OAuthResponse.RefreshToken);
            Assert.Equal(3600, pair.Data.OAuthResponse.ExpiresIn);
        }

        [Fact]
        public async Task FailingStatusOrNetworkError_GivesNull()
        {
            // Both servers do answer, with statuses 500 and 403, so the null results come from the
            // status and not from a lost connection.
            var (clinics, _) = await ServeOnce(500, "{}", api => ApiClient.GetClinicsAsync("token-1", api));
            var (pair, _) = await ServeOnce(403, "{}", api => ApiClient.PairWithClinicAsync(new PairRequest { AccountId = 9 }, "token-1", api));
            // Nothing listens on the port, so the connection is refused.
            var unreachable = new DiscoveryInfo { Name = "third-party", Domain = $"http://127.0.0.1:{FreePort()}", Path = "/third-party/v2" };

            Assert.Null(clinics);
            Assert.Null(pair);
            // FreePort stopped its probe, so nothing listens on that port and the connection is
            // refused before any HTTP exchange.
            Assert.Null(await ApiClient.PairWithClinicAsync(new PairRequest { AccountId = 9 }, "token-1", unreachable));
        }
    }
}
