/*
 * Wraps an engine progress listener: ProgressUpdate forwards its four arguments unchanged to the
 * engine object through bhb, and the static properties expose fixed stage numbers.
 */
using System;
using static A.A;

namespace RallaLix;

public class ProgressListener {
	internal readonly Object wrapped;

	internal ProgressListener(Object wrapped, bab marker) {
		this.wrapped = wrapped;
	}

	public override String ToString() {
		return RallaLix.Java.Lang.JObject.ToString(wrapped);
	}

	public override bool Equals(Object? obj) {
		ProgressListener? other = obj as ProgressListener;
		return other != null && Object.Equals(this.wrapped, other.wrapped);
	}

	public override int GetHashCode() {
		return RallaLix.Java.Lang.JObject.HashCode(wrapped);
	}

	[System.Runtime.CompilerServices.SpecialName]
	private RallaLix.Engine.ProgressListener Unwrap() {
		return (RallaLix.Engine.ProgressListener) wrapped;
	}

	public void ProgressUpdate(int arg0, int arg1, String arg2, long arg3) {
		// All four arguments go to the engine as given, with no checks or conversion here.
		bhb(() => Unwrap().ProgressUpdate(arg0, arg1, arg2, arg3));
	}

	public static int CONVERSION_BEGIN {
		get {
			// The stage values are literals in this wrapper, not read from the engine; they run in
			// steps of five from 0 here to CONVERSION_END at 50.
			return 0;
		}
	}

	public static int CONVERSION_END {
		get {
			return 50;
		}
	}

	public static int DOCX_PRE_RENDER_DONE {
		get {
			return 56;
		}
	}

	public static int DOC_RENDER_IN_PROGRESS {
		get {
			return 40;
		}
	}

	public static int DOC_WRITE_BEGIN {
		get {
			return 45;
		}
	}

	public static int HTML_LAYOUT_DONE {
		get {
			return 25;
		}
	}

	public static int HTML_LAYOUT_IN_PROGRESS {
		get {
			return 20;
		}
	}

	public static int HTML_PARSED {
		get {
			return 10;
		}
	}

	public static int MAIN_DOC_READ {
		get {
			return 5;
		}
	}

	public static int PAGEBREAKS_ALIGNED {
		get {
			return 30;
		}
	}

	public static int RENDERER_TREE_BUILT {
		get {
			return 15;
		}
	}

	public static int RTF_PRE_RENDER_DONE {
		get {
			// RTF_PRE_RENDER_DONE at 55 and DOCX_PRE_RENDER_DONE at 56 both lie above
			// CONVERSION_END, so code that treats 50 as the largest value would miss them.
			return 55;
		}
	}

	public static int TOC_GENERATED {
		get {
			return 35;
		}
	}
}
