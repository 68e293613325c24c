/*
 * Capacity-bounded SequencedHashMap. When a new key arrives at capacity A, it evicts the first key
 * in sequence, rotating past values that are Base with ExpiresInCache false. ProcessRemovedLRU
 * runs after each eviction.
 */
using RallaLix.Java.Io;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Util;

public partial class LRUMap : SequencedHashMap
{
	/// <summary>The maximum number of entries.</summary>
	protected internal int A;

	public LRUMap()
		: this(100)
	{
	}

	public LRUMap(int i)
		: base(i)
	{
		A = 0;
		A = i;
	}

	public override object Get(object key)
	{
		if (!ContainsKey(key))
		{
			return null;
		}
		// Re-inserts a hit through base.Put, which bypasses this class's eviction check. Returns
		// null both for a missing key and for a key mapped to null.
		object value = Remove(key);
		base.Put(key, value);
		return value;
	}

	public override object Put(object key, object value)
	{
		// Replacing an existing key never evicts.
		if (Size() >= A && !ContainsKey(key))
		{
			RemoveLRU();
		}
		return base.Put(key, value);
	}

	protected internal virtual void RemoveLRU()
	{
		object obj = null;
		object value = null;
		// Runs Size() iterations, and only the value read in the last one is evicted. Nothing is
		// removed when all entries are protected or when that last value is null.
		int num = Size();
		do
		{
			num--;
			obj = GetFirstKey();
			if (obj == null)
			{
				return;
			}
			value = base.Get(obj);
			if (value is Base && !((Base)value).ExpiresInCache())
			{
				value = Remove(obj);
				base.Put(obj, value);
				value = null;
			}
		}
		while (num > 0);
		if (value != null)
		{
			Remove(obj);
			ProcessRemovedLRU(obj, value);
		}
	}

	protected internal virtual void ProcessRemovedLRU(object key, object value)
	{
	}

	public override void ReadExternal(ObjectInput in_)
	{
		A = in_.ReadInt();
		int num = in_.ReadInt();
		for (int i = 0; i < num; i++)
		{
			object key = in_.ReadObject();
			object value = in_.ReadObject();
			Put(key, value);
		}
	}

	public override void WriteExternal(ObjectOutput out_)
	{
		out_.WriteInt(A);
		out_.WriteInt(Size());
		Iterator<object> iterator = KeySet().Iterator();
		while (iterator.HasNext())
		{
			object obj = iterator.Next();
			out_.WriteObject(obj);
			// Uses base.Get instead of this class's Get, which would remove and re-put entries
			// during key iteration.
			object value = base.Get(obj);
			out_.WriteObject(value);
		}
	}

	public virtual int GetMaximumSize()
	{
		return A;
	}

	/// <summary>
	/// Shrinking evicts entries until the size fits the new maximum or no entry can be evicted.
	/// </summary>
	public virtual void SetMaximumSize(int maximumSize)
	{
		A = maximumSize;
		while (Size() > maximumSize)
		{
			int num = Size();
			RemoveLRU();
			if (Size() == num)
			{
				break;
			}
		}
	}

	public override bool Equals(object o)
	{
		return base.Equals(o);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}
}
