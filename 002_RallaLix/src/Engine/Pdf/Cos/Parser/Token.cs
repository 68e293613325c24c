namespace RallaLix.Engine.Pdf.Cos.Parser
{
	/// <summary>
	/// Token during parsing.
	/// </summary>
	public sealed class Token
	{
		/// <summary>
		/// The type is nullable, so callers must allow for a token without a type.
		/// </summary>
		private readonly TokenType? type;
		private readonly int offset;
		private readonly string text;
		private readonly sbyte[] bytes;
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type">type
		/// </param>
		/// <param name="offset">the pdf file byte offset of the token
		/// </param>
		/// <param name="text">data read from source
		/// </param>
		public Token(TokenType? type, int offset, string text)
			: this(type, offset, text, null)
		{
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type">type
		/// </param>
		/// <param name="offset">the pdf file byte offset of the token
		/// </param>
		/// <param name="text">data read from source
		/// </param>
		/// <param name="bytes">original binary data read from source
		/// </param>
		public Token(TokenType? type, int offset, string text, sbyte[] bytes)
		{
			this.type = type;
			this.offset = offset;
			this.text = text;
			// Bytes is null when the three-argument constructor is used, so only some tokens keep
			// their raw source bytes.
			this.bytes = bytes;
		}
		public TokenType? GetType()
		{
			return type;
		}
		public int GetOffset()
		{
			return offset;
		}
		public string GetText()
		{
			return text;
		}
		/// <returns> the original binary data read from source
		/// </returns>
		public sbyte[] GetBytes()
		{
			return bytes;
		}
		public override string ToString()
		{
			// Gives text like "Type(text)@offset" for debugging, and the offset is where the token
			// starts in the file.
			return type + "(" + text + ")@" + offset;
		}
	}
}
