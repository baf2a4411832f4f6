using System;
using System.Collections.Concurrent;
using Galvoza.Core.Utilities;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// CSScheduler keeps its entries in a sorted list and fires them by due time; ResPath splits
	/// access targets into hops.
	/// </summary>
	public class SchedulingTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		[Fact]
		public void SchedulerFiresByDueTimeAndSkipsCancelled()
		{
			BlockingCollection<object> fired = new BlockingCollection<object>();
			CSScheduler sched = new CSScheduler(20);
			try
			{
				CSScheduleCallback cb = delegate(CSScheduleArgs args) { fired.Add(args.State); };
				sched.Schedule(TimeSpan.FromMilliseconds(1500), cb, "late");
				CSScheduleArgs cancelled = sched.Schedule(TimeSpan.FromMilliseconds(500), cb, "cancelled");
				sched.Schedule(TimeSpan.FromMilliseconds(50), cb, "early");
				sched.Cancel(cancelled);

				object first, second, third;
				Assert.True(fired.TryTake(out first, Wait));
				Assert.True(fired.TryTake(out second, Wait));
				Assert.Equal("early", first);
				Assert.Equal("late", second);
				Assert.False(fired.TryTake(out third, 300));
			}
			finally
			{
				sched.Shutdown();
			}
		}

		// A relative path's first hop has no separator before it.
		[Theory]
		[InlineData("/a/b/c", "a", "c")]
		[InlineData("a/b/c", "a", "c")]
		[InlineData("a/b/", "a", "b")]
		[InlineData("a", "a", "a")]
		public void ResPathGivesFirstAndLastToken(string strPath, string strFirst, string strLast)
		{
			ResPath path = new ResPath(strPath);
			Assert.Equal(strFirst, path[0]);
			Assert.Equal(strLast, path.IsLeaf ? path.Leaf : path.Node);
		}
	}
}
