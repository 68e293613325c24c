/*
 * Interns Length and BoxLengths values. Each request builds a candidate and scans the matching
 * list with IndexOf, which uses Equals; it returns the stored equal instance if there is one, and
 * otherwise stores and returns the candidate. Seeding the list with the shared constants means,
 * for example, that Instance(Type.Fixed, 0) hands back Length.DEFAULT_0 itself, so the reference
 * checks in Length's compute methods still recognise it.
 */
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Util
{
	public class LengthFactory
	{
		public List<Length> cache;

		public List<BoxLengths> boxcache;

		public LengthFactory()
		{
			cache = new ArrayList<Length>();
			boxcache = new ArrayList<BoxLengths>();
			cache.Add(Length.UNDEFINED);
			cache.Add(Length.DEFAULT_0);
			cache.Add(Length.DEFAULT_1);
			cache.Add(Length.DEFAULT_2);
			cache.Add(Length.NORMAL);
			cache.Add(Length.MAX_CONTENT);
			cache.Add(Length.FILL_AVAILABLE_INLINE);
		}

		public virtual Length Instance()
		{
			return Length.UNDEFINED;
		}

		/// <summary>
		/// A bare value is tagged Auto, so Instance(0) returns Length.UNDEFINED.
		/// </summary>
		public virtual Length Instance(float value)
		{
			return Instance(Length.Type.Auto, value);
		}

		public virtual Length Instance(Length.Type? vtype, float value)
		{
			Length length = new Length(vtype, value);
			int num = cache.IndexOf(length);
			if (num < 0)
			{
				cache.Add(length);
				return length;
			}
			return cache.Get(num);
		}

		public virtual Length Instance(Length.Type? vtype, float value, Length.PhysicalUnit? unit)
		{
			Length length = new PhysicalLength(vtype, value, unit);
			int num = cache.IndexOf(length);
			if (num < 0)
			{
				cache.Add(length);
				return length;
			}
			return cache.Get(num);
		}

		/// <summary>
		/// Doubles are narrowed to float before lookup, so values that differ only beyond float
		/// precision share one instance.
		/// </summary>
		public virtual Length Instance(Length.Type? vtype, double value)
		{
			return Instance(vtype, (float)value);
		}

		public virtual Length Instance(Length.Type? vtype, double value, Length.PhysicalUnit? unit)
		{
			return Instance(vtype, (float)value, unit);
		}

		public virtual BoxLengths Instance(Length left, Length top, Length right, Length bottom)
		{
			BoxLengths boxLengths = new BoxLengths(left, top, right, bottom);
			int num = boxcache.IndexOf(boxLengths);
			if (num < 0)
			{
				boxcache.Add(boxLengths);
				return boxLengths;
			}
			return boxcache.Get(num);
		}
	}
}
