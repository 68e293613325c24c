/*
 * Represents a parsed DOCTYPE as an immutable node holding a name, a public id and a system id.
 * Each is stored as an empty string when null is passed, so the getters never return null. A copy
 * is rebuilt from the same three values.
 */
namespace RallaLix.Engine.Html.Engine.Dom
{
	public class DocumentType : Node
	{
		private readonly string name;

		private readonly string publicId;

		private readonly string systemId;

		public DocumentType(string name, string publicId, string systemId)
		{
			this.name = name == null ? "" : name;
			this.publicId = publicId == null ? "" : publicId;
			this.systemId = systemId == null ? "" : systemId;
		}

		public virtual string GetName()
		{
			return this.name;
		}

		public virtual string GetPublicId()
		{
			return this.publicId;
		}

		public virtual string GetSystemId()
		{
			return this.systemId;
		}

		protected internal override Node ShallowCopy()
		{
			return new DocumentType(this.name, this.publicId, this.systemId);
		}

		public override string GetNodeName()
		{
			return "#document-type";
		}
	}
}
