using RallaLix.Engine.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Lang.Ref;

namespace RallaLix.Engine.Cache;

public sealed partial class FileCache : Base
{
  /// <summary>
  /// An LRUMapExt subclass that cleans up the associated cached item upon removal of its LRU entry and keeps
  /// the allocated volume within the maximum when new items are added.
  /// </summary>
  /// <seealso cref="LRUMapExt" />
  public sealed class Anon_LRUMapExt_1(RallaLix.Java.Lang.Ref.WeakReference<FileCache?>? owner, int arg0__, long arg1__) : LRUMapExt(arg0__, arg1__)
  {
    protected internal override void ProcessRemovedLRU(object key, object value)
    {
      CachedItem cachedItem;

      try
      {
        // Logging failures are swallowed so the cached item is still cleaned up.
        var fileCache = (FileCache?)owner.Get();
        fileCache?.Log(32, null, baa.bgq.BUq() + JString.ValueOf(key) + baa.bgq.Ba() + JClass.GetSimpleName(JObject.GetType(value)));
      }
      catch (System.IO.IOException)
      {
      }

      // The value is a soft reference. If it was already cleared, nothing is cleaned up or
      // subtracted.
      if ((cachedItem = (CachedItem?)((SoftReference<object>)value).Get()) != null)
      {
        try
        {
          cachedItem.Cleanup();
        }
        catch (System.IO.IOException e)
        {
        }

        // The volume is tracked only when a limit was set.
        if (maxVolume != -1L)
        {
          currentVolume -= cachedItem.GetAllocatedSize();
        }
      }
    }

    public override object? Put(object key, object value)
    {
      // At most 24 eviction attempts, so the loop ends even if evicting does not bring the volume
      // under the limit. A key already present evicts nothing and just runs the count down.
      int tolerance = 24;

      while (maxVolume > 0 && currentVolume > maxVolume &&
             tolerance-- >
             0)
      {
        if (!ContainsKey(key))
        {
          RemoveLRU();
        }
      }

      return base.Put(key, value);
    }
  }
}
