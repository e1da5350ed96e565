/*
 * Tests IProfileSComplianceService two ways: against two StandIn processes, one started with
 * --no-profile-s, and on scope URI lists passed in directly.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Net.ProfileS;
using Telvonex.Onvif;
using Xunit;

namespace Tests.Net
{
    public class ProfileSTests
    {
        [Fact]
        public async Task ComplianceIsReadFromTheScopesOfTheDevice()
        {
            var service = NetContainer.Build().Resolve<IProfileSComplianceService>();
            var login = new NetworkCredential("admin", "secret");

            // Both processes share port 18481 on different loopback addresses; the second is told
            // not to offer Profile S.
            using (new StandIn("127.0.0.1", 18481, "admin", "secret"))
            using (new StandIn("127.0.0.2", 18481, "admin", "secret", "--no-profile-s"))
            {
                Assert.True(await service.IsProfileSCompliantAsync(new OnvifDevice("127.0.0.1", 18481, login), CancellationToken.None));
                Assert.False(await service.IsProfileSCompliantAsync(new OnvifDevice("127.0.0.2", 18481, login), CancellationToken.None));
                // A wrong password must surface as UnauthorizedException rather than a false
                // result.
                await Assert.ThrowsAsync<UnauthorizedException>(
                    () => service.IsProfileSCompliantAsync(new OnvifDevice("127.0.0.1", 18481, new NetworkCredential("admin", "wrong")), CancellationToken.None));
            }

            Assert.True(service.IsProfileSCompliant(new[] { new Uri("onvif://www.onvif.org/type/video_encoder"), new Uri("onvif://www.onvif.org/Profile/Streaming") }));
            // Neither "Profile/G" nor a longer path starting with "Profile/Streaming" counts, so
            // only the exact Streaming scope makes a list compliant.
            Assert.False(service.IsProfileSCompliant(new[] { new Uri("onvif://www.onvif.org/Profile/G"), new Uri("onvif://www.onvif.org/Profile/Streaming/extra") }));
        }
    }
}
