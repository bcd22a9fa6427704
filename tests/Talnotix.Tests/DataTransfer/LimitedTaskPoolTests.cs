using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talnotix.Tools.DataTransfer.Utilities;
using Xunit;

namespace Talnotix.Tests.DataTransfer
{
    public class LimitedTaskPoolTests
    {
        [Fact]
        public async Task PoolAdmitsByItsConditionAndKeepsOnlyFailedTasks()
        {
            var release = new TaskCompletionSource<string>();
            var pool = new LimitedTaskPool<string>((item, running) => running.Length < 2);

            Assert.True(pool.TryAdd("a", _ => release.Task, CancellationToken.None));
            Assert.False(pool.TryAdd("a", _ => Task.FromResult("a"), CancellationToken.None));
            Assert.True(pool.TryAdd("b", _ => Task.FromException<string>(new InvalidOperationException("b")), CancellationToken.None));
            Assert.False(pool.TryAdd("c", _ => Task.FromResult("c"), CancellationToken.None));

            await Assert.ThrowsAsync<InvalidOperationException>(() => pool.WaitAny());
            release.SetResult("a");
            await Assert.ThrowsAsync<InvalidOperationException>(() => pool.WaitAll());
            for (var i = 0; i < 100 && pool.Tasks.Length > 1; i++)
                await Task.Delay(10);

            Assert.Equal(new[] { "b" }, pool.Tasks.Select(t => t.Key));
        }
    }
}
