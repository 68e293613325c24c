/*
 * Presents SAX attributes as an SMap by forwarding lookups to the wrapped Attributes.
 */
namespace RallaLix.Engine.Css.Util
{
  using RallaLix.Org.Xml.Sax;
  public class SMapAttributesAdapter : global::RallaLix.Engine.Css.Util.SMap
  {
    private const long serialVersionUID = 1L;
    private global::RallaLix.Org.Xml.Sax.Attributes attributes;
    public SMapAttributesAdapter(global::RallaLix.Org.Xml.Sax.Attributes attributes) : base()
    {
      this.attributes = attributes;
    }

    public override object Get(object name)
    {
      // Keys are cast to string, and the hashtable's own entries are never consulted here.
      return attributes.GetValue((string)name);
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
}
