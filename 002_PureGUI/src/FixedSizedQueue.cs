using System.Collections.Generic;

/// <summary>
/// A queue that holds at most Limit items: past it the oldest go.
/// </summary>
public class FixedSizedQueue<T> : Queue<T>
{
	public int Limit = int.MaxValue;

	public FixedSizedQueue()
	{
	}

	public FixedSizedQueue(int limit)
	{
		Limit = limit;
	}

	public new void Enqueue(T item)
	{
		base.Enqueue(item);
		while (Count > Limit)
		{
			Dequeue();
		}
	}

	public void EnqueueLimit(T item)
	{
		Enqueue(item);
	}
}
