/*
 * Wraps a boxed object hashtable with int-keyed Put and Get; Get returns 0 for an absent key, so a
 * stored 0 and a missing key look alike.
 */
#nullable disable
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Util
{
	public class IntHashtableTemporalImplement : Hashtable<object, object>
	{
		private const long SerialVersionUid = 1L;

		public virtual void Put(int k, int v)
		{
			base.Put(JInteger.ValueOf(k), JInteger.ValueOf(v));
		}

		public virtual int Get(int k)
		{
			int? v = (int?)base.Get(JInteger.ValueOf(k));
			if (v == null)
			{
				return 0;
			}
			return ((int?)v).Value;
		}
	}
}
