/*
 * A Hashtable of object keys and values, used as the attribute map type that element matchers
 * receive.
 */
namespace RallaLix.Engine.Css.Util
{
  using System.Runtime.CompilerServices;
  using RallaLix.Java.Lang;
  using RallaLix.Java.Util;
  public class SMap : global::RallaLix.Java.Util.Hashtable<object, object>
  {
    private const long serialVersionUID = 1L;
    public SMap() : base()
    {
    }
  }
}
