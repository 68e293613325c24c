using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Doc.Render.To
{
	public class RStatus
	{
		/// <summary>
		/// OK has done and failure both false; ToString spots it by reference, so an equal new
		/// RStatus() prints the long form.
		/// </summary>
		public static readonly RStatus OK = new RStatus();

		public static readonly RStatus DONE = new RStatus(true, false);

		public static readonly RStatus FAILED = new RStatus(false, true);

		public bool done;
		public bool failure;
		public int needNewPages;
		public int continueFrom;
		public float requiredWidth;
		public bool needNewRow;

		/// <summary>Constructor for the RStatus object</summary>
		public RStatus()
		{
		}

		/// <summary>Constructor for the RStatus object</summary>
		public RStatus(bool done, bool failure)
		{
			this.done = done;
			this.failure = failure;
		}

		/// <summary>Constructor for the RStatus object</summary>
		public RStatus(Context context)
		{
			needNewPages = 1;
			// Continues at the bottom of the current page: pageTopY 1000 plus page height 800
			// gives 1800, which also becomes the break position.
			continueFrom = JavaCast.ToInt(context.pageTopY) + JavaCast.ToInt(context.GetPageHeight());
			context.pageBreakPosition = continueFrom;
		}

		/// <summary>Constructor for the RStatus object</summary>
		public RStatus(int needNewPages, Context context) : this(needNewPages, context, 0)
		{
		}

		/// <summary>Constructor for the RStatus object</summary>
		public RStatus(int needNewPages, Context context, int offset)
		{
			this.needNewPages = needNewPages;
			continueFrom = offset;
			// The break position follows the offset, so the single-argument form breaks at 0.
			context.pageBreakPosition = continueFrom;
		}

		/// <summary>Constructor for the RStatus object</summary>
		public RStatus(int consumed)
		{
			continueFrom = consumed;
		}

		/// <summary>Constructor for the RStatus object</summary>
		public RStatus(int consumed, bool needNewRow) : this(consumed)
		{
			this.needNewRow = needNewRow;
		}

		/// <summary>Constructor for the RStatus object</summary>
		public RStatus(float requiredWidth)
		{
			this.requiredWidth = requiredWidth;
		}

		public override string ToString()
		{
			return this == OK 
				? "OK"
				: "[ contFrom: " + continueFrom + " reqWidth: " + JString.ValueOf(requiredWidth) + " isNRow: " + JString.ValueOf(needNewRow);
		}
	}
}
