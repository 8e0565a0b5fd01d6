/*
 * Checks the Topics SignalR hub through connections built by the Topics proxy, each scoped to a
 * project and a token. Handlers are attached to the hub proxy before Start, and a
 * TaskCompletionSource keeps the first value an event brings. The tests show that a posted topic
 * reaches connections of its own project, that a typing notice skips its sender, and that an
 * unissued token fails at Start.
 */
using System;
using System.Threading.Tasks;
using AldaBex.Topics;
using Microsoft.AspNet.SignalR.Client;
using Topics_DAL.Models;
using Xunit;

namespace AldaBex.Tests
{
    [Collection("stubs")]
    public class TopicsHubTests
    {
        private readonly TopicsAPIProxy proxy = new TopicsAPIProxy(dev: true);

        private static async Task<T> Arrived<T>(TaskCompletionSource<T> source)
        {
            // Waits at most 15 seconds. If the delay wins, Assert.Same fails instead of the test
            // hanging, and Result is only read once the task has completed.
            Assert.Same(source.Task, await Task.WhenAny(source.Task, Task.Delay(TimeSpan.FromSeconds(15))));
            return source.Task.Result;
        }

        private async Task<HubConnection> Connect<T>(string project, string token, string hubEvent, TaskCompletionSource<T> arrived)
        {
            HubConnection connection = proxy.CreateHubConnection(project, token);
            // The handler is attached before Start so no event is missed. TrySetResult lets later
            // events arrive without throwing.
            proxy.CreateTopicsHubProxy(connection).On<T>(hubEvent, value => arrived.TrySetResult(value));
            await connection.Start();
            return connection;
        }

        [Fact]
        public async Task NewTopicReachesTheConnectionsOfItsProjectOnly()
        {
            string token = await proxy.RequestAccessToken(Stubs.User, Stubs.Password);
            var mine = new TaskCompletionSource<Topic>();
            var other = new TaskCompletionSource<Topic>();
            // The two connections share a token but differ in project, and each waits on its own
            // source.
            using (await Connect("hub-live", token, TopicsAPIProxy.HUB_TOPIC_NEW, mine))
            using (await Connect("hub-other", token, TopicsAPIProxy.HUB_TOPIC_NEW, other))
            {
                // The topic is posted over HTTP, and the hub event must carry a topic with the Id
                // and Title the post returned.
                Topic posted = await proxy.PostTopic("hub-live", new Topic { Title = "Live topic" }, token);
                Topic received = await Arrived(mine);
                Assert.Equal(posted.Id, received.Id);
                Assert.Equal("Live topic", received.Title);

                Topic elsewhere = await proxy.PostTopic("hub-other", new Topic { Title = "Other project" }, token);
                Assert.Equal(elsewhere.Id, (await Arrived(other)).Id);
            }
        }

        [Fact]
        public async Task TypingIsRelayedToTheProjectsOtherConnections()
        {
            string token = await proxy.RequestAccessToken(Stubs.User, Stubs.Password);
            var typist = new TaskCompletionSource<string>();
            var reader = new TaskCompletionSource<string>();
            // The sender's own handler is attached before Start, so a relay back to the sender
            // would be caught.
            using (HubConnection typing = proxy.CreateHubConnection("hub-typing", token))
            {
                IHubProxy hub = proxy.CreateTopicsHubProxy(typing);
                hub.On<string>(TopicsAPIProxy.HUB_TYPING_STARTED, name => typist.TrySetResult(name));
                await typing.Start();
                using (await Connect("hub-typing", token, TopicsAPIProxy.HUB_TYPING_STARTED, reader))
                {
                    // Invoking the hub method under the event name sends the name to the project's
                    // other connection.
                    await hub.Invoke(TopicsAPIProxy.HUB_TYPING_STARTED, "ada");
                    Assert.Equal("ada", await Arrived(reader));
                }
                // The sender's own source must still be open after the other connection has
                // received the notice.
                Assert.False(typist.Task.IsCompleted);
            }
        }

        [Fact]
        public async Task HubRefusesATokenItDidNotIssue()
        {
            using (HubConnection connection = proxy.CreateHubConnection("hub-live", "not-a-token"))
            {
                // The SignalR client does not allow a hub proxy to be created once the connection
                // has started, so it is made here before Start.
                proxy.CreateTopicsHubProxy(connection);
                // ThrowsAnyAsync accepts any exception type, because the test does not fix which
                // type the client library raises.
                await Assert.ThrowsAnyAsync<Exception>(() => connection.Start());
            }
        }
    }
}
