/*
 * Tests the HTTP helpers of Telvonex.Net. It checks a web client bound to a chosen local address,
 * a throttler that caps how many tasks run at once, and the building of form parameter strings.
 * InterlockedMax records the highest concurrency the throttled tasks reach.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Net;
using Xunit;

namespace Tests.Net
{
    public class HttpHelperTests
    {
        [Fact]
        public async Task PageIsFetchedFromTheLocalAddressTheClientIsBoundTo()
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:18451/");
                listener.Start();
                // Serves exactly one request and replies with the remote address it sees, so the
                // reply shows which source address the client used.
                var serve = Task.Run(async () =>
                {
                    var context = await listener.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes("from " + context.Request.RemoteEndPoint.Address);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                var client = NetContainer.Build().Resolve<IAsyncLocalWebClient>();
                var page = await client.DownloadStringTaskAsync(new Uri("http://127.0.0.1:18451/page"), new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
                // Awaiting the server task here makes any failure inside it fail the test.
                await serve;

                Assert.Equal("from 127.0.0.2", page);
                // Nothing listens on port 18452, so the download must end in a WebException.
                await Assert.ThrowsAsync<WebException>(() => client.DownloadStringTaskAsync(new Uri("http://127.0.0.1:18452/"), new IPEndPoint(IPAddress.Loopback, 0)));
            }
        }

        [Fact]
        public async Task ThrottledTasksNeverExceedTheLimitAndAFailureFreesItsSlot()
        {
            var throttler = NetContainer.Build().Resolve<IHttpThrottler>();
            // The expected limit depends on the OS version: 50 at or above the version shown, 5
            // below it.
            var limit = Environment.OSVersion.Version >= new Version(6, 0, 6002, 17506) ? 50 : 5;
            int running = 0, mostRunning = 0;
            var gate = new TaskCompletionSource<bool>();
            Func<Task<int>> request = async () =>
            {
                var now = Interlocked.Increment(ref running);
                InterlockedMax(ref mostRunning, now);
                await gate.Task;
                Interlocked.Decrement(ref running);
                return now;
            };

            // The failing task is queued first. If its fault kept its slot, only limit - 1 of the
            // later requests could run and the check after the delay would fail.
            var failing = throttler.ThrottleAsync(() => Task.FromException(new WebException("refused")));
            // Twice the limit is queued, so with a limit of 5, ten requests start, five run and
            // five wait until the gate opens.
            var requests = Enumerable.Range(0, limit * 2).Select(i => throttler.ThrottleAsync(request)).ToList();
            await Task.Delay(300);
            Assert.Equal(limit, Volatile.Read(ref running));
            gate.SetResult(true);
            await Task.WhenAll(requests);

            // Every request records the running count it saw, so a maximum equal to the limit
            // shows the cap held through the whole run.
            Assert.Equal(limit, mostRunning);
            await Assert.ThrowsAsync<WebException>(() => failing);
        }

        [Fact]
        public void FormParametersAreJoinedAndQuoted()
        {
            var parameters = new FormParameters();
            parameters.Add("a", "1");
            parameters.Add("empty", "");
            parameters.Add("text", "x y&z=é€");
            parameters.Add("none", null);

            // Passing true leaves out the empty and null values. Space becomes "+" and reserved
            // characters are percent-escaped in lowercase hex.
            Assert.Equal("a=1&text=x+y%26z%3d%e9%e2%82%ac", parameters.GetParameterString(true));
            // By default, empty and null values are both kept and written as "name=".
            Assert.Equal("a=1&empty=&text=x+y%26z%3d%e9%e2%82%ac&none=", parameters.GetParameterString());
            Assert.Equal(string.Empty, new FormParameters().GetParameterString());
            Assert.Throws<ArgumentNullException>(() => parameters.Add(null, "v"));
        }

        private static void InterlockedMax(ref int target, int value)
        {
            int current;
            // Compare-and-swap loop: it stops once the target is at least the value or the swap
            // succeeds. For example, with target 3 and value 5, it reads 3, swaps in 5 and gets 3
            // back, so the loop ends; a concurrent write in between makes the swap return another
            // value and the loop retries.
            while ((current = Volatile.Read(ref target)) < value && Interlocked.CompareExchange(ref target, value, current) != current)
            {
            }
        }
    }
}
