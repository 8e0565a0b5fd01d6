/*
 * Integration tests drive TopicsAPIProxy in dev mode through create, read, update and delete
 * cycles for topics, comments, viewpoints and project settings, plus an image upload. Each test
 * first gets an access token from SignIn and passes it to every later call. Each test works in its
 * own project id, so the assertions on exact lists see only that test's records. Failed requests
 * are expected to surface as TopicsAPIException.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AldaBex.Topics;
using Topics_DAL.Models;
using Xunit;

namespace AldaBex.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another, so tests in any class marked "stubs"
    /// never reach the shared stub data at the same time.
    /// </summary>
    [Collection("stubs")]
    public class TopicsTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own proxy.
        /// </summary>
        private readonly TopicsAPIProxy proxy = new TopicsAPIProxy(dev: true);

        /// <summary>
        /// Returns the token string that the other proxy calls take as their last argument.
        /// </summary>
        private Task<string> SignIn()
        {
            return proxy.RequestAccessToken(Stubs.User, Stubs.Password);
        }

        [Fact]
        public async Task TopicsSignsInWithAndWithoutSessionId()
        {
            Assert.NotEmpty(await SignIn());
            Assert.NotEmpty(await proxy.RequestAccessToken(Stubs.User, Stubs.Password, "cs-ada-1"));
            // A different session id makes sign-in throw, so the optional third argument is
            // checked rather than ignored.
            await Assert.ThrowsAsync<TopicsAPIException>(() => proxy.RequestAccessToken(Stubs.User, Stubs.Password, "cs-grace-1"));
        }

        [Fact]
        public async Task TopicsArePostedReadPutAndDeleted()
        {
            string token = await SignIn();
            Topic posted = await proxy.PostTopic("topics", new Topic { Title = "Crack in pillar 2" }, token);
            Assert.Equal("topics", posted.ProjectId);
            Assert.Equal("Crack in pillar 2", (await proxy.GetTopic("topics", posted.Id, token)).Title);

            posted.Title = "Crack in pillar 3";
            Assert.Equal("Crack in pillar 3", (await proxy.PutTopic(posted, token)).Title);
            // The list must hold exactly this one title, which stays true only while no other test
            // posts topics under "topics".
            Assert.Equal(new[] { "Crack in pillar 3" }, (await proxy.GetTopics("topics", token)).Select(t => t.Title));

            // Deletion returns the removed topic, and reading it by id afterwards throws instead
            // of returning null.
            Assert.Equal(posted.Id, (await proxy.DeleteTopic("topics", posted.Id, token)).Id);
            Assert.Empty(await proxy.GetTopics("topics", token));
            await Assert.ThrowsAsync<TopicsAPIException>(() => proxy.GetTopic("topics", posted.Id, token));
        }

        [Fact]
        public async Task CommentsArePostedPutAndDeleted()
        {
            string token = await SignIn();
            Topic topic = await proxy.PostTopic("comments", new Topic { Title = "Railing height" }, token);
            Comment comment = await proxy.PostComment("comments", topic.Id, new Comment { Text = "Too low" }, token);
            comment.Text = "Too low by 5 cm";
            Assert.Equal("Too low by 5 cm", (await proxy.PutComment("comments", topic.Id, comment, token)).Text);
            Assert.Equal(new[] { "Too low by 5 cm" }, (await proxy.GetComments("comments", topic.Id, token)).Select(c => c.Text));

            // Unlike DeleteTopic, DeleteComment yields null on success, and deleting the same
            // comment again throws.
            Assert.Null(await proxy.DeleteComment("comments", topic.Id, comment.Id, token));
            Assert.Empty(await proxy.GetComments("comments", topic.Id, token));
            await Assert.ThrowsAsync<TopicsAPIException>(() => proxy.DeleteComment("comments", topic.Id, comment.Id, token));
        }

        [Fact]
        public async Task ViewpointsArePostedPutListedAndDeleted()
        {
            string token = await SignIn();
            Topic topic = await proxy.PostTopic("viewpoints", new Topic { Title = "Drainage" }, token);
            Comment comment = await proxy.PostComment("viewpoints", topic.Id, new Comment { Text = "See here" }, token);
            ViewPoint first = await proxy.PostViewpoint("viewpoints", topic.Id, comment.Id, new ViewPoint(), token);
            ViewPoint second = await proxy.PostViewpoint("viewpoints", topic.Id, comment.Id, new ViewPoint(), token);
            Assert.Equal(second.Id, (await proxy.PutViewpoint("viewpoints", topic.Id, comment.Id, second, token)).Id);

            Assert.Equal(new[] { first.Id, second.Id }, (await proxy.GetViewpoints("viewpoints", topic.Id, comment.Id, token)).Select(v => v.Id));
            // The project-wide listing is expected to hold only the first viewpoint, although both
            // were posted under the same comment.
            Assert.Equal(new[] { first.Id }, (await proxy.GetViewpoints("viewpoints", token)).Select(v => v.Id));

            // DeleteViewPoint returns the raw response, so the test checks for 204 No Content
            // rather than a returned object.
            Assert.Equal(HttpStatusCode.NoContent, (await proxy.DeleteViewPoint("viewpoints", topic.Id, comment.Id, first.Id, token)).StatusCode);
            Assert.Equal(new[] { second.Id }, (await proxy.GetViewpoints("viewpoints", topic.Id, comment.Id, token)).Select(v => v.Id));
        }

        [Fact]
        public async Task ProjectSettingsArePostedReadAndPut()
        {
            string token = await SignIn();
            // Reading settings before any are posted throws, so the post must come first.
            await Assert.ThrowsAsync<TopicsAPIException>(() => proxy.GetTopicProjectSettings("settings", token));
            TopicProjectSettings posted = await proxy.PostTopicProjectSettings("settings", new TopicProjectSettings(), token);
            Assert.Equal(posted.Id, (await proxy.GetTopicProjectSettings("settings", token)).Id);
            Assert.Equal(posted.Id, (await proxy.PutTopicProjectSettings("settings", posted, token)).Id);
        }

        [Fact]
        public async Task UploadedImageIsServedBackFromItsUrl()
        {
            // The test only needs these bytes to come back unchanged.
            byte[] image = { 0xFF, 0xD8, 0xFF, 0xE1, 9, 8, 7, 0xFF, 0xD9 };
            ViewPointImage uploaded = await proxy.UploadImage(image, await SignIn());
            Assert.False(string.IsNullOrEmpty(uploaded.Id));
            // Stubs.Download fetches the returned Url, and the bytes must match the upload
            // exactly.
            Assert.Equal(image, await Stubs.Download(uploaded.Url));

            // A token that did not come from sign-in is refused with TopicsAPIException.
            await Assert.ThrowsAsync<TopicsAPIException>(() => proxy.UploadImage(image, "not-a-token"));
        }
    }
}
