using System.Threading;
using PelnoVo;
using Xunit;

namespace Quad.Tests
{
	public class PelnoVoTests
	{
		[Fact]
		public void FifoQueueGivesTheOldestFirstAndStaysSignalledWhileItHoldsItems()
		{
			ZenbetecFifoQueue queue = new ZenbetecFifoQueue();
			WaitHandle signal = queue.Subscribe();
			Assert.False(signal.WaitOne(0));
			Assert.True(queue.Add("first"));
			queue.Add("second");
			Assert.Equal("first", queue.Get());
			// One item is still queued, so the handle stays set.
			Assert.True(signal.WaitOne(0));
			Assert.Equal("second", queue.Get());
			// Emptying the queue resets the handle, and Clear below must do the same.
			Assert.False(signal.WaitOne(0));
			Assert.Null(queue.Get());
			queue.Add("third");
			queue.Clear();
			Assert.False(signal.WaitOne(0));
			Assert.Null(queue.Get());
		}
		
		class NumberStack : ZenbetecSimpleStack
		{
			int m_made = 0;
			protected override object OnNewStackItem() { return "new" + (++m_made).ToString(); }
		}
		
		[Fact]
		public void SimpleStackPopsTheLastPushedAndMakesAnItemWhenEmpty()
		{
			NumberStack stack = new NumberStack();
			stack.Push("a");
			stack.Push("b");
			Assert.Equal("b", stack.Pop());
			Assert.Equal("a", stack.Pop());
			// An empty stack calls OnNewStackItem instead of returning null. m_made starts at 0,
			// so the first made item is new1.
			Assert.Equal("new1", stack.Pop());
		}
	}
}
