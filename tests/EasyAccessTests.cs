/*
 * Exercises the Easy Access proxy, and once the Cyvovo ID proxy, against the HTTP services started
 * by the shared Stubs fixture. Every expected value depends on the data that fixture loads. Most
 * tests get a token through SignIn first and pass it to each call. The tests cover sign-in routes,
 * storage information, the presentation lifecycle, thumbnail upload, timeline date filtering and
 * per-user project access.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AldaBex.CyvovoID;
using AldaBex.EasyAccess;
using EasyAccess_DAL.Models;
using Xunit;

namespace AldaBex.Tests
{
    /// <summary>
    /// The "stubs" collection shares one Stubs instance, started once, and xUnit does not run tests
    /// of one collection in parallel. This keeps posts and deletes from interleaving.
    /// </summary>
    [Collection("stubs")]
    public class EasyAccessTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets a fresh proxy.
        /// </summary>
        private readonly EasyAccessAPIProxy proxy = new EasyAccessAPIProxy(Stubs.EasyAccessUrl);

        private Task<string> SignIn()
        {
            return proxy.RequestAccessToken(Stubs.User, Stubs.Password);
        }

        [Fact]
        public async Task CyvovoIDSignsInWithAndWithoutSessionIdOrIdToken()
        {
            var cyvovoID = new CyvovoIDAPIProxy(Stubs.CyvovoIDUrl);
            // CurrentUrl returns the URL given to the constructor as a Uri.
            Assert.Equal(new Uri(Stubs.CyvovoIDUrl), cyvovoID.CurrentUrl());
            // The session id and id token are optional. All three forms must yield a non-empty
            // token.
            Assert.NotEmpty(await cyvovoID.RequestAccessToken(Stubs.User, Stubs.Password));
            Assert.NotEmpty(await cyvovoID.RequestAccessToken(Stubs.User, Stubs.Password, "cs-ada-1"));
            Assert.NotEmpty(await cyvovoID.RequestAccessToken(Stubs.User, Stubs.Password, "cs-ada-1", "id-ada-1"));
            // An empty session id paired with an id token other than the one accepted above is
            // refused with CyvovoIDAPIException.
            await Assert.ThrowsAsync<CyvovoIDAPIException>(() => cyvovoID.RequestAccessToken(Stubs.User, Stubs.Password, "", "id-grace-1"));
        }

        [Fact]
        public async Task EasyAccessSignsInEachWayAsThatUser()
        {
            Assert.Equal(new Uri(Stubs.EasyAccessUrl), proxy.CurrentUrl());
            // Each sign-in route's token identifies a user that GetCurrentUser resolves. The
            // session id and id token routes need no password and here belong to a second user.
            Assert.Equal("ada", (await proxy.GetCurrentUser(await SignIn())).LoginName);
            Assert.Equal("grace", (await proxy.GetCurrentUser(await proxy.RequestAccessTokenFromClientSessionId("cs-grace-1"))).LoginName);
            Assert.Equal("Grace", (await proxy.GetCurrentUser(await proxy.RequestAccessTokenFromIdToken("id-grace-1"))).FirstName);
        }

        [Fact]
        public async Task StorageInformationComesFromTheService()
        {
            string token = await SignIn();
            // Both values come from the fixture data, so the proxy has to pass them through
            // unchanged.
            Assert.Equal("presentations", (await proxy.GetStorageInformation(token)).ContainerName);
            Assert.Equal("trimbim-key", (await proxy.GetTrimbimStorageInformation(token)).StorageKey);
        }

        [Fact]
        public async Task PresentationsArePostedReadPutAndDeleted()
        {
            string token = await SignIn();
            // The service assigns the Id, since the object sent has none.
            Presentation posted = await proxy.PostPresentation("1", new Presentation { Name = "Deck walkthrough" }, token);
            Assert.False(string.IsNullOrEmpty(posted.Id));
            Assert.Equal("Deck walkthrough", (await proxy.GetPresentation("1", posted.Id, token)).Name);

            // PutPresentation sends the whole changed object, and the list afterwards must show
            // the new name under the same Id.
            posted.Name = "Deck walkthrough 2";
            Assert.Equal("Deck walkthrough 2", (await proxy.PutPresentation("1", posted, token)).Name);
            Assert.Contains(await proxy.GetPresentations("1", token), p => p.Id == posted.Id && p.Name == "Deck walkthrough 2");

            // After a successful delete, GetPresentation answers null instead of throwing, so
            // not-found maps to null.
            Assert.True(await proxy.DeletePresentation("1", posted, token));
            Assert.Null(await proxy.GetPresentation("1", posted.Id, token));
        }

        [Fact]
        public async Task ThumbnailIsServedBackFromItsUrl()
        {
            byte[] image = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            string url = await proxy.MakeThumbnail(image, await SignIn());
            // The download uses the returned URL directly without the token, and the bytes must
            // match exactly.
            Assert.Equal(image, await Stubs.Download(url));
        }

        [Fact]
        public async Task TimelineLeavesOutTransactionsOutsideTheDates()
        {
            string token = await SignIn();
            // Null bounds apply no filter, so both transactions come back in order.
            Assert.Equal(new[] { "7", "8" }, (await proxy.GetProjectTimeline("1", null, null, token)).Select(t => t.ID));

            // A bounded window keeps only the transaction inside it, along with its task and
            // feature updates.
            var june = (await proxy.GetProjectTimeline("1", new DateTime(2021, 6, 1), new DateTime(2021, 6, 30), token)).Single();
            Assert.Equal("7", june.ID);
            Assert.Equal(1, june.TaskUpdatesCount);
            Assert.Equal(2, june.FeatureUpdates.Count);

            // The same call under a German culture checks that the dates sent do not depend on the
            // thread's culture. InCulture restores the culture before the answer is awaited.
            var germanJune = await Stubs.InCulture("de-DE", () => proxy.GetProjectTimeline("1", new DateTime(2021, 6, 1), new DateTime(2021, 6, 30), token));
            Assert.Equal("7", germanJune.Single().ID);
        }

        [Fact]
        public async Task ProjectsAndAccessFollowTheSignedInUser()
        {
            string token = await SignIn();
            // The argument is passed as it stands, and the answer lists two projects in this
            // order.
            Assert.Equal(new[] { "1", "2" }, (await proxy.GetVpsProjects("pi-100", token)).Select(p => p.Id));
            Assert.Equal("Harbour bridge", (await proxy.GetProject("1", token)).Name);
            Assert.Equal("ada@example.org", (await proxy.GetCurrentUser(token)).Email);
            // HasAccessToProject takes an int id, unlike the string ids elsewhere. Access is
            // granted to project 1 but not project 2, although both are listed above.
            Assert.True(await proxy.HasAccessToProject(1, token));
            Assert.False(await proxy.HasAccessToProject(2, token));
        }
    }
}
