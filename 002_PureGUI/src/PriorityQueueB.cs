/*
 * Keeps a binary min-heap in a List: the item at i has children at 2i+1 and 2i+2, and none
 * compares lower than its parent, so the lowest sits at index 0. Push appends and sifts up; Pop
 * moves the last item to the root and sifts down.
 */
using System.Collections.Generic;

/// <summary>
/// Binary heap: Pop and Peek give the lowest item by the comparer. Setting an item through the
/// indexer moves it to its place again.
/// </summary>
public class PriorityQueueB<T>
{
	List<T> InnerList = new List<T>();
	IComparer<T> mComparer;

	public PriorityQueueB(IComparer<T> comparer)
	{
		mComparer = comparer;
	}

	public int Count
	{
		get { return InnerList.Count; }
	}

	public T this[int index]
	{
		get { return InnerList[index]; }
		set
		{
			InnerList[index] = value;
			Update(index);
		}
	}

	public void Push(T item)
	{
		InnerList.Add(item);
		SiftUp(InnerList.Count - 1);
	}

	/// <summary>
	/// Needs at least one item, since InnerList[0] throws on an empty list; with one item the list
	/// empties and no sift runs.
	/// </summary>
	public T Pop()
	{
		T result = InnerList[0];
		int last = InnerList.Count - 1;
		InnerList[0] = InnerList[last];
		InnerList.RemoveAt(last);
		if (InnerList.Count > 0)
		{
			SiftDown(0);
		}
		return result;
	}

	public T Peek()
	{
		return InnerList[0];
	}

	public void Clear()
	{
		InnerList.Clear();
	}

	void Update(int index)
	{
		// SiftUp returns where the item stopped, so SiftDown begins there; at most one of the two
		// moves it.
		SiftDown(SiftUp(index));
	}

	int SiftUp(int index)
	{
		while (index > 0)
		{
			int parent = (index - 1) / 2;
			if (mComparer.Compare(InnerList[index], InnerList[parent]) >= 0)
			{
				break;
			}
			Swap(index, parent);
			index = parent;
		}
		return index;
	}

	void SiftDown(int index)
	{
		int count = InnerList.Count;
		while (true)
		{
			int smallest = index;
			int left = index * 2 + 1;
			int right = left + 1;
			if (left < count && mComparer.Compare(InnerList[left], InnerList[smallest]) < 0)
			{
				smallest = left;
			}
			if (right < count && mComparer.Compare(InnerList[right], InnerList[smallest]) < 0)
			{
				smallest = right;
			}
			if (smallest == index)
			{
				return;
			}
			Swap(index, smallest);
			index = smallest;
		}
	}

	void Swap(int a, int b)
	{
		T temp = InnerList[a];
		InnerList[a] = InnerList[b];
		InnerList[b] = temp;
	}
}
