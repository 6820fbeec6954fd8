using System;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;

namespace EasyVideoWin.Tests
{
    /// <summary>
    /// The test thread's synchronization context while it lives, as a UI thread's is to the
    /// program: what a BackgroundWorker started on this thread posts at its end waits here until
    /// the test runs it, on this thread.
    /// </summary>
    public sealed class PostQueue : SynchronizationContext, IDisposable
    {
        private readonly SynchronizationContext _saved = Current;
        private readonly BlockingCollection<Action> _posts = new BlockingCollection<Action>();

        public PostQueue()
        {
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _posts.Add(() => d(state));
        }

        /// <summary>The next post, once it has come; the test runs it when it chooses.</summary>
        public Action Take()
        {
            Assert.True(_posts.TryTake(out Action post, 10000), "nothing was posted");
            return post;
        }

        public void RunNext()
        {
            Take()();
        }

        public void Dispose()
        {
            SetSynchronizationContext(_saved);
        }
    }
}
