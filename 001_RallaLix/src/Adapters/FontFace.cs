/*
 * Wraps one face of an in-memory font file for text layout. LoadFaces checks the header signature
 * and builds one instance per face. Each constructor copies the bytes into a HarfBuzz blob and
 * rejects faces with no units or glyphs, then reads vertical metrics, names, a character map and a
 * list of byte pairs from raw table bytes, in that order. Code points go through GetGlyphIndex or
 * MapCodePoint to a cached lookup delegate, chosen once from the best-ranked character-map
 * subtable. The Skia typeface, per-glyph advances, outline flags and the CFF tables are built
 * lazily on first request and kept for later calls.
 */
using ja;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using HarfBuzzSharp;
using Blob = HarfBuzzSharp.Blob;
using Face = HarfBuzzSharp.Face;
using Font = HarfBuzzSharp.Font;
using MemoryMode = HarfBuzzSharp.MemoryMode;
using Tag = HarfBuzzSharp.Tag;
using SkiaSharp;

namespace Adapters;

internal sealed class FontFace
{
	/// <summary>
	/// Returned by GetGlyphIndex for ignorable code points; GlyphVector's outline builder treats
	/// this value and 65534 as glyphs with no shape.
	/// </summary>
	public const int MissingGlyphId = 65535;

	private readonly byte[] fontData;

	private readonly int faceIndex;

	private readonly Blob blob;

	/// <summary>
	/// Code point to glyph id memo, filled by MapCodePoint under a lock on this dictionary.
	/// Unmapped results are stored as 0 too, so each code point is looked up in the subtable only
	/// once.
	/// </summary>
	private readonly Dictionary<int, int> glyphCache = [];

	/// <summary>
	/// Set by SelectCmap in the constructor and never null afterwards, because a face with no
	/// usable subtable gets a delegate that returns 0.
	/// </summary>
	private Func<int, int> cmapLookup;

	private SKTypeface typeface;

	/// <summary>
	/// Filled whole on the first valid GetAdvance call, one entry per glyph.
	/// </summary>
	private ushort[] advances;

	/// <summary>
	/// Per-glyph cache for HasOutline: 0 means not yet checked, 1 means no outline points, 2 means
	/// it has points.
	/// </summary>
	private sbyte[] outlineStates;

	private readonly Face face;

	private readonly Font font;

	private readonly int unitsPerEm;

	private int ascender;

	private int descender;

	/// <summary>
	/// Holds ascent minus descent plus gap as computed by ReadMetrics, not the raw gap value.
	/// </summary>
	private int lineGap;

	private bool bold;

	private bool italic;

	private string familyName;

	private string fullName;

	private string postScriptName;

	private readonly int glyphCount;

	private CffFont cffFont;

	/// <summary>
	/// Kept separate from cffFont so that a null result from CffFont.Load is also remembered and
	/// the load is not repeated.
	/// </summary>
	private bool cffLoaded;

	/// <summary>
	/// Starts empty so callers see zero pairs when ReadRecordPairs finds no usable table.
	/// </summary>
	private (int Left, int Right)[] recordPairs = [];

	public Face HbFace()
	{
		return face;
	}

	public Font HbFont()
	{
		return font;
	}

	public int UnitsPerEm()
	{
		return unitsPerEm;
	}

	public int Ascender()
	{
		return ascender;
	}

	private void SetAscender(int value)
	{
		ascender = value;
	}

	public int Descender()
	{
		return descender;
	}

	private void SetDescender(int value)
	{
		descender = value;
	}

	public int LineGap()
	{
		return lineGap;
	}

	private void SetLineGap(int value)
	{
		lineGap = value;
	}

	public bool IsBold()
	{
		return bold;
	}

	private void SetBold(bool value)
	{
		bold = value;
	}

	public bool IsItalic()
	{
		return italic;
	}

	private void SetItalic(bool value)
	{
		italic = value;
	}

	public string FamilyName()
	{
		return familyName;
	}

	private void SetFamilyName(string value)
	{
		familyName = value;
	}

	public string FullName()
	{
		return fullName;
	}

	private void SetFullName(string value)
	{
		fullName = value;
	}

	public string PostScriptName()
	{
		return postScriptName;
	}

	private void SetPostScriptName(string value)
	{
		postScriptName = value;
	}

	public int GlyphCount()
	{
		return glyphCount;
	}

	public (int Left, int Right)[] RecordPairs
	{
		get => recordPairs;
		private set => recordPairs = value;
	}

	/// <summary>
	/// The order matters. The HarfBuzz scale must be set before any advance is read, and setting it
	/// to unitsPerEm makes advances come back in design units, which GetAdvance stores unchanged.
	/// SelectCmap must run before MapCodePoint can be called. A face with zero units per em or zero
	/// glyphs is rejected before the font object is built.
	/// </summary>
	private FontFace(byte[] data, int index)
	{
		fontData = data;
		faceIndex = index;
		blob = CreateBlob(data);
		face = new Face(blob, index);
		unitsPerEm = HbFace().UnitsPerEm;
		glyphCount = HbFace().GlyphCount;
		if (UnitsPerEm() <= 0 || GlyphCount() <= 0)
		{
			throw new RallaLix.Awt.FontFormatException(Messages.gX());
		}
		font = new Font(HbFace());
		HbFont().SetScale(UnitsPerEm(), UnitsPerEm());
		ReadMetrics();
		ReadNames();
		SelectCmap();
		ReadRecordPairs();
	}

	/// <summary>
	/// Reads a 32-bit count at offset 4, then fixed 48-byte records from offset 8, keeping bytes 44
	/// and 45 of each record as the pair. The table from Messages.gY() is tried only when the first
	/// table is absent. A record that would run past the table end stops the loop: a count of 2 in
	/// a 60-byte table yields one pair, since 8+48=56 fits and 56+48=104 does not.
	/// </summary>
	private void ReadRecordPairs()
	{
		ReadOnlySpan<byte> table = GetTable(Messages.gx());
		if (table.Length == 0)
		{
			table = GetTable(Messages.gY());
		}
		if (table.Length < 8)
		{
			return;
		}
		uint count = ReadUInt32(table, 4);
		List<(int, int)> pairs = new List<(int, int)>();
		for (int i = 0; i < count; i++)
		{
			int record = 8 + i * 48;
			if (record + 48 > table.Length)
			{
				break;
			}
			pairs.Add((table[record + 44], table[record + 45]));
		}
		RecordPairs = pairs.ToArray();
	}

	/// <summary>
	/// Requires at least 12 bytes. One signature value marks a collection whose face count sits at
	/// offset 8. Three other values mark a single face, loaded at index 0. Any other value throws
	/// FontFormatException.
	/// </summary>
	public static FontFace[] LoadFaces(byte[] data)
	{
		if (data.Length < 12)
		{
			throw new RallaLix.Awt.FontFormatException(Messages.gy());
		}
		uint signature = BinaryPrimitives.ReadUInt32BigEndian(data);
		if (signature == 1953784678)
		{
			uint declaredFaceCount = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(8));
			// Each face needs a 4-byte offset after the 12-byte header, so a 20-byte buffer allows
			// at most (20-12)/4 = 2 faces. The unsigned compare also rejects counts above
			// int.MaxValue before the cast.
			if (declaredFaceCount > (uint)(data.Length - 12) / 4)
			{
				throw new RallaLix.Awt.FontFormatException(Messages.gy());
			}
			int faceCount = (int)declaredFaceCount;
			FontFace[] faces = new FontFace[faceCount];
			// All faces share the same byte array, but each gets its own unmanaged copy through
			// CreateBlob.
			for (int i = 0; i < faceCount; i++)
			{
				faces[i] = new FontFace(data, i);
			}
			return faces;
		}
		if (signature != 65536 && signature != 1330926671 && signature != 1953658213)
		{
			throw new RallaLix.Awt.FontFormatException(Messages.gy());
		}
		return [new FontFace(data, 0)];
	}

	/// <summary>
	/// Indexes element 0, so a collection that declares zero faces makes this throw
	/// IndexOutOfRangeException.
	/// </summary>
	public static FontFace LoadFirst(byte[] data)
	{
		return LoadFaces(data)[0];
	}

	/// <summary>
	/// Copies the managed bytes into unmanaged memory so HarfBuzz holds a stable pointer; the
	/// release delegate frees that memory when HarfBuzz destroys the blob.
	/// </summary>
	private static Blob CreateBlob(byte[] data)
	{
		nint ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(data.Length);
		System.Runtime.InteropServices.Marshal.Copy(data, 0, ptr, data.Length);
		return new Blob(ptr, data.Length, MemoryMode.ReadOnly, delegate
		{
			System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
		});
	}

	/// <summary>
	/// Loads lazily, with ReadTable as the table source, which hands CffFont a managed copy of each
	/// requested table.
	/// </summary>
	internal CffFont Tables()
	{
		if (!cffLoaded)
		{
			cffFont = CffFont.Load((string tag) => ReadTable(tag));
			cffLoaded = true;
		}
		return cffFont;
	}

	/// <summary>
	/// Looks a table up by its four-character tag; an absent table comes back as an empty span,
	/// which the Read helpers treat as all zeros.
	/// </summary>
	private ReadOnlySpan<byte> GetTable(string tag)
	{
		Blob tableBlob = HbFace().ReferenceTable(new Tag(tag[0], tag[1], tag[2], tag[3]));
		if (tableBlob.Length != 0)
		{
			return tableBlob.AsSpan();
		}
		return [];
	}

	/// <summary>
	/// Each Read helper returns 0 instead of throwing when the value would run past the span end. A
	/// missing or truncated table therefore parses as zeros, and loops driven by a count read from
	/// it run no iterations.
	/// </summary>
	private static short ReadInt16(ReadOnlySpan<byte> data, int offset)
	{
		if (offset + 2 > data.Length)
		{
			return 0;
		}
		return BinaryPrimitives.ReadInt16BigEndian(data[offset..]);
	}

	private static ushort ReadUInt16(ReadOnlySpan<byte> data, int offset)
	{
		if (offset + 2 > data.Length)
		{
			return 0;
		}
		return BinaryPrimitives.ReadUInt16BigEndian(data[offset..]);
	}

	private static uint ReadUInt32(ReadOnlySpan<byte> data, int offset)
	{
		if (offset + 4 > data.Length)
		{
			return 0u;
		}
		return BinaryPrimitives.ReadUInt32BigEndian(data[offset..]);
	}

	/// <summary>
	/// Starts from the signed values at offsets 4, 6 and 8 of the first table. For example, ascent
	/// 800, descent -200 and gap 90 give a stored line height of 800+200+90 = 1090.
	/// </summary>
	private void ReadMetrics()
	{
		ReadOnlySpan<byte> hhea = GetTable(Messages.gZ());
		ReadOnlySpan<byte> os2 = GetTable(Messages.gz());
		int ascent = ReadInt16(hhea, 4);
		int descent = ReadInt16(hhea, 6);
		int gap = ReadInt16(hhea, 8);
		int height = ascent - descent + gap;
		// Applies only when both first-table values are zero and the second table is at least 78
		// bytes. The signed set at 68/70/72 is used if either of the first two is non-zero;
		// otherwise the unsigned pair at 74/76 is used, with the descent negated and no gap.
		if (ascent == 0 && descent == 0 && os2.Length >= 78)
		{
			int typoAscent = ReadInt16(os2, 68);
			int typoDescent = ReadInt16(os2, 70);
			if (typoAscent != 0 || typoDescent != 0)
			{
				ascent = typoAscent;
				descent = typoDescent;
				height = ascent - descent + ReadInt16(os2, 72);
			}
			else
			{
				ascent = ReadUInt16(os2, 74);
				descent = -ReadUInt16(os2, 76);
				height = ascent - descent;
			}
		}
		// A version field other than 65535, together with bit 0x80 set in the selection word at
		// offset 62, forces the 68/70/72 set and overrides whatever was chosen above.
		if (os2.Length >= 78 && ReadUInt16(os2, 0) != 65535 && (ReadUInt16(os2, 62) & 0x80) != 0)
		{
			ascent = ReadInt16(os2, 68);
			descent = ReadInt16(os2, 70);
			height = ascent - descent + ReadInt16(os2, 72);
		}
		SetAscender(ascent);
		SetDescender(descent);
		SetLineGap(height);
		// Bold is bit 0x20 and italic is bit 1 of the same word; a table shorter than 64 bytes
		// leaves both false.
		if (os2.Length >= 64)
		{
			ushort selection = ReadUInt16(os2, 62);
			SetBold((selection & 0x20) != 0);
			SetItalic((selection & 1) != 0);
		}
	}

	/// <summary>
	/// Name ids 1, 4 and 6 fill the family, full and PostScript names. Each missing one falls back
	/// down the chain, and the PostScript fallback is the full name with Messages.BH() replaced by
	/// Messages.O().
	/// </summary>
	private void ReadNames()
	{
		NameTableData names = default(NameTableData);
		names.bytes = GetTable(Messages.HA()).ToArray();
		SetFamilyName(FindName(1, ref names) ?? Messages.O());
		SetFullName(FindName(4, ref names) ?? FamilyName());
		SetPostScriptName(FindName(6, ref names) ?? FullName().Replace(Messages.BH(), Messages.O()));
	}

	/// <summary>
	/// Each 8-byte record from offset 4 gives a platform, an encoding and a subtable offset, and
	/// subtables of format 14 are skipped. Lower rank wins and ties keep the earliest record:
	/// (3,10) ranks 0, platform 0 with encoding 4 or 6 ranks 1, (3,1) ranks 2, other platform 0
	/// encodings rank 3, (3,0) ranks 4 and (1,0) ranks 5. Any other pair ranks int.MaxValue and can
	/// never be chosen.
	/// </summary>
	private void SelectCmap()
	{
		ReadOnlySpan<byte> cmap = GetTable(Messages.Ha());
		int tableCount = ReadUInt16(cmap, 2);
		int bestOffset = -1;
		int bestRank = int.MaxValue;
		for (int i = 0; i < tableCount; i++)
		{
			int record = 4 + i * 8;
			int platformId = ReadUInt16(cmap, record);
			int encodingId = ReadUInt16(cmap, record + 2);
			int subtableOffset = (int)ReadUInt32(cmap, record + 4);
			if (ReadUInt16(cmap, subtableOffset) == 14)
			{
				continue;
			}
			int rank = ((platformId != 3) ? ((platformId != 0) ? ((platformId == 1 && encodingId == 0) ? 5 : int.MaxValue) : (((encodingId == 4 || encodingId == 6) ? 1 : 3))) : ((encodingId == 10) ? 0 : ((encodingId != 1) ? ((encodingId == 0) ? 4 : int.MaxValue) : 2)));
			if (rank < bestRank)
			{
				bestRank = rank;
				bestOffset = subtableOffset;
			}
		}
		// The whole table is copied, not just the subtable, because subtable offsets are relative
		// to the table start.
		byte[] subtableBytes = cmap.ToArray();
		cmapLookup = ((bestOffset >= 0) ? CreateCmapLookup(subtableBytes, bestOffset) : ((int _) => 0));
	}

	/// <summary>
	/// Reads the format word at the subtable start and precomputes the offsets each format needs;
	/// formats other than 0, 4, 6, 12 and 13 map every code point to 0.
	/// </summary>
	private static Func<int, int> CreateCmapLookup(byte[] data, int offset)
	{
		CmapSubtable subtable = new CmapSubtable();
		subtable.data = data;
		subtable.offset = offset;
		subtable.format = ReadUInt16(subtable.data, subtable.offset);
		int format = subtable.format;
		switch (format)
		{
		case 0:
			return subtable.LookupFormat0;
		case 4:
		{
			Format4Cmap format4 = new Format4Cmap();
			format4.subtable = subtable;
			// Format 4 keeps the segment count times two at offset 6 and end codes from offset 14.
			// Start codes follow after a 2-byte pad, then deltas, then range offsets, each array
			// segmentCountX2 bytes long.
			format4.segmentCountX2 = ReadUInt16(format4.subtable.data, format4.subtable.offset + 6);
			format4.endCodesOffset = format4.subtable.offset + 14;
			format4.startCodesOffset = format4.endCodesOffset + format4.segmentCountX2 + 2;
			format4.idDeltasOffset = format4.startCodesOffset + format4.segmentCountX2;
			format4.idRangeOffsetsOffset = format4.idDeltasOffset + format4.segmentCountX2;
			return format4.LookupFormat4;
		}
		case 6:
		{
			Format6Cmap format6 = new Format6Cmap();
			format6.subtable = subtable;
			format6.firstCode = ReadUInt16(format6.subtable.data, format6.subtable.offset + 6);
			format6.entryCount = ReadUInt16(format6.subtable.data, format6.subtable.offset + 8);
			return format6.LookupFormat6;
		}
		case 12:
		case 13:
		{
			Format12Cmap format12 = new Format12Cmap();
			format12.subtable = subtable;
			format12.groupCount = (int)ReadUInt32(format12.subtable.data, format12.subtable.offset + 12);
			return format12.LookupFormat12;
		}
		default:
			return (int _) => 0;
		}
	}

	/// <summary>
	/// Ignorable code points never reach the character map and come back as MissingGlyphId.
	/// </summary>
	public int GetGlyphIndex(int codePoint)
	{
		if (IsIgnorable(codePoint))
		{
			return 65535;
		}
		return MapCodePoint(codePoint);
	}

	/// <summary>
	/// Glyph ids at or beyond GlyphCount are turned into 0 before caching, so callers never get an
	/// id past the glyph table.
	/// </summary>
	public int MapCodePoint(int codePoint)
	{
		lock (glyphCache)
		{
			if (!glyphCache.TryGetValue(codePoint, out var glyph))
			{
				glyph = cmapLookup(codePoint);
				if (glyph >= GlyphCount())
				{
					glyph = 0;
				}
				glyphCache[codePoint] = glyph;
			}
			return glyph;
		}
	}

	/// <summary>
	/// Tab, line feed, carriage return, 133, 8232 and 8233 are treated the same as the
	/// default-ignorable list.
	/// </summary>
	public static bool IsIgnorable(int codePoint)
	{
		if (codePoint == 9 || codePoint == 10 || codePoint == 13 || codePoint == 133 || codePoint == 8232 || codePoint == 8233 || IsDefaultIgnorable(codePoint))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A fixed list of single code points and inclusive ranges; for example, 8205 lies in 8203 to
	/// 8207 and returns true.
	/// </summary>
	private static bool IsDefaultIgnorable(int codePoint)
	{
		return codePoint switch
		{
			173 => true,
			847 => true,
			1564 => true,
			4447 => true,
			4448 => true,
			6068 => true,
			6069 => true,
			_ => (codePoint >= 6155 && codePoint <= 6159) || (codePoint >= 8203 && codePoint <= 8207) || (codePoint >= 8234 && codePoint <= 8238) || (codePoint >= 8288 && codePoint <= 8303) || codePoint == 12644 || (codePoint >= 65024 && codePoint <= 65039) || codePoint == 65279 || codePoint == 65440 || (codePoint >= 113824 && codePoint <= 113827) || (codePoint >= 119155 && codePoint <= 119162) || (codePoint >= 917504 && codePoint <= 921599),
		};
	}

	/// <summary>
	/// The first valid call asks HarfBuzz for every glyph's advance at once, in design units
	/// because of the constructor's scale, each cast to ushort. Ids outside 0 to GlyphCount-1
	/// return 0 without filling the cache.
	/// </summary>
	public int GetAdvance(int glyphId)
	{
		if (glyphId < 0 || glyphId >= GlyphCount())
		{
			return 0;
		}
		if (advances == null)
		{
			ushort[] values = new ushort[GlyphCount()];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = (ushort)HbFont().GetHorizontalGlyphAdvance((uint)i);
			}
			advances = values;
		}
		return advances[glyphId];
	}

	/// <summary>
	/// The first time an id is seen, asks Skia for the glyph path at size UnitsPerEm and records
	/// whether it had any points. The lock is on the state array, so checks for different glyphs of
	/// one face run one at a time.
	/// </summary>
	public bool HasOutline(int glyphId)
	{
		if (glyphId < 0 || glyphId >= GlyphCount())
		{
			return false;
		}
		sbyte[] states = outlineStates ?? (outlineStates = new sbyte[GlyphCount()]);
		lock (states)
		{
			if (states[glyphId] == 0)
			{
				using SKFont skFont = new SKFont(Typeface(), UnitsPerEm());
				using SKPath skPath = skFont.GetGlyphPath((ushort)glyphId);
				states[glyphId] = (sbyte)(((skPath == null || skPath.PointCount <= 0) ? 1u : 2u));
			}
		}
		return states[glyphId] == 2;
	}

	/// <summary>
	/// Double-checked under a lock on this instance. Skia gets its own copy of the font bytes, and
	/// faceIndex picks the face inside a collection.
	/// </summary>
	public SKTypeface Typeface()
	{
		if (typeface == null)
		{
			lock (this)
			{
				if (typeface == null)
				{
					typeface = SKTypeface.FromData(SKData.CreateCopy(fontData), faceIndex);
				}
			}
		}
		return typeface;
	}

	private byte[] ReadTable(string tag)
	{
		return GetTable(tag).ToArray();
	}

	/// <summary>
	/// The table header has the record count at offset 2 and the string storage offset at 4, with
	/// 12-byte records from offset 6; records whose string would run past the table are skipped.
	/// Preference order: the first platform 3 record in language 1033, else the first platform 3
	/// record with encoding 0, 1 or 10, else the first platform 1 encoding 0 record. Returns null
	/// when none match.
	/// </summary>
	private static string FindName(int nameId, ref NameTableData names)
	{
		ReadOnlySpan<byte> table = names.bytes;
		string windowsName = null;
		string englishName = null;
		string macName = null;
		int count = ReadUInt16(table, 2);
		int stringOffset = ReadUInt16(table, 4);
		for (int i = 0; i < count; i++)
		{
			int record = 6 + i * 12;
			int platformId = ReadUInt16(table, record);
			int encodingId = ReadUInt16(table, record + 2);
			int languageId = ReadUInt16(table, record + 4);
			ushort recordNameId = ReadUInt16(table, record + 6);
			int length = ReadUInt16(table, record + 8);
			int start = stringOffset + ReadUInt16(table, record + 10);
			if (recordNameId != nameId || start + length > table.Length)
			{
				continue;
			}
			ReadOnlySpan<byte> bytes = table.Slice(start, length);
			if (platformId == 3)
			{
				if (encodingId == 0 || encodingId == 1 || encodingId == 10)
				{
					string text = System.Text.Encoding.BigEndianUnicode.GetString(bytes);
					if (windowsName == null)
					{
						windowsName = text;
					}
					if (languageId == 1033 && englishName == null)
					{
						englishName = text;
					}
				}
			}
			else if (platformId == 1 && encodingId == 0 && macName == null)
			{
				macName = System.Text.Encoding.Latin1.GetString(bytes);
			}
		}
		return englishName ?? windowsName ?? macName;
	}

	private sealed class CmapSubtable
	{
		public byte[] data;

		public int offset;

		public int format;

		/// <summary>
		/// Format 0 holds 256 one-byte glyph ids from offset 6; code points outside 0 to 255 map to
		/// 0.
		/// </summary>
		internal int LookupFormat0(int codePoint)
		{
			if (codePoint is < 0 or >= 256)
			{
				return 0;
			}
			return data[offset + 6 + codePoint];
		}
	}

	private sealed class Format4Cmap
	{
		public int endCodesOffset;

		public int startCodesOffset;

		public int idDeltasOffset;

		public int idRangeOffsetsOffset;

		public int segmentCountX2;

		public CmapSubtable subtable;

		/// <summary>
		/// Scans segments in order and stops at the first one whose end code is at least the code
		/// point; if that segment starts above the code point, it is unmapped.
		/// </summary>
		internal int LookupFormat4(int codePoint)
		{
			if (codePoint > 65535)
			{
				return 0;
			}
			for (int i = 0; i < segmentCountX2; i += 2)
			{
				int endCode = ReadUInt16(subtable.data, endCodesOffset + i);
				if (codePoint > endCode)
				{
					continue;
				}
				int startCode = ReadUInt16(subtable.data, startCodesOffset + i);
				if (codePoint < startCode)
				{
					return 0;
				}
				int idDelta = ReadInt16(subtable.data, idDeltasOffset + i);
				int idRangeOffset = ReadUInt16(subtable.data, idRangeOffsetsOffset + i);
				// Direct case: the delta is added modulo 65536, so code point 65 with delta -29
				// gives glyph 36.
				if (idRangeOffset == 0)
				{
					return (codePoint + idDelta) & 0xFFFF;
				}
				// Indirect case: the offset is counted from this segment's own idRangeOffset
				// entry, then advanced two bytes per code point past the start code. A zero entry
				// stays unmapped and gets no delta.
				int glyphOffset = idRangeOffsetsOffset + i + idRangeOffset + (codePoint - startCode) * 2;
				int glyph = ReadUInt16(subtable.data, glyphOffset);
				if (glyph != 0)
				{
					return (glyph + idDelta) & 0xFFFF;
				}
				return 0;
			}
			return 0;
		}
	}

	private sealed class Format6Cmap
	{
		public int firstCode;

		public int entryCount;

		public CmapSubtable subtable;

		/// <summary>
		/// Format 6 covers entryCount consecutive code points from firstCode, with 2-byte ids from
		/// offset 10; for example, firstCode 32 and code point 35 read the entry at offset 10+3*2 =
		/// 16.
		/// </summary>
		internal int LookupFormat6(int codePoint)
		{
			if (codePoint < firstCode || codePoint >= firstCode + entryCount)
			{
				return 0;
			}
			return ReadUInt16(subtable.data, subtable.offset + 10 + (codePoint - firstCode) * 2);
		}
	}

	private sealed class Format12Cmap
	{
		public int groupCount;

		public CmapSubtable subtable;

		/// <summary>
		/// Binary search over 12-byte groups from offset 16, which relies on the groups being
		/// sorted by start code. Format 12 maps in sequence: a group 0x4E00 to 0x4E0F starting at
		/// glyph 500 gives 503 for 0x4E03. Format 13 gives the start glyph to every code point in
		/// the group. The uint casts send negative code points past every group, so they return 0.
		/// </summary>
		internal int LookupFormat12(int codePoint)
		{
			int low = 0;
			int high = groupCount - 1;
			while (low <= high)
			{
				int middle = low + high >> 1;
				int group = subtable.offset + 16 + middle * 12;
				uint startChar = ReadUInt32(subtable.data, group);
				uint endChar = ReadUInt32(subtable.data, group + 4);
				if ((uint)codePoint < startChar)
				{
					high = middle - 1;
					continue;
				}
				if ((uint)codePoint > endChar)
				{
					low = middle + 1;
					continue;
				}
				uint startGlyph = ReadUInt32(subtable.data, group + 8);
				if (subtable.format == 12)
				{
					return (int)startGlyph + (codePoint - (int)startChar);
				}
				return (int)startGlyph;
			}
			return 0;
		}
	}

	/// <summary>
	/// Holds the table bytes for FindName, which takes it by ref.
	/// </summary>
	private struct NameTableData
	{
		public byte[] bytes;
	}
}
