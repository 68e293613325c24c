/*
 * Turns a font's raw tables into scaled glyph outlines, from either CFF charstrings or TrueType
 * glyf/loca data. Load fetches tables through the supplied callback and reads the em size. It uses
 * the CFF constructor when that data is present, otherwise the glyf/loca one, and each constructor
 * fills only its own format's fields. For CFF, the constructor walks the header, INDEX and DICT
 * structures once, keeping byte ranges into the shared data array plus a per-glyph font-dict
 * selector. GetGlyph then either runs a charstring through a stack machine that feeds PathBuilder,
 * or decodes glyf points and composite components straight into a GlyphMaskRasterizer.Outline.
 */
using System;
using System.Collections.Generic;

namespace Adapters {
  /// <summary>
  /// Контуры глифов шрифта: CFF (Type 2 CharStrings) или glyf/loca.
  /// </summary>
  internal sealed class CffFont {
    /// <summary>Единиц на эм (unitsPerEm из 'head').</summary>
    private readonly int unitsPerEm;

    /// <summary>Таблица 'glyf'.</summary>
    private readonly byte[] glyfData;

    /// <summary>Таблица 'loca'.</summary>
    private readonly byte[] locaData;

    /// <summary>Формат loca: true — long, иначе — short×2.</summary>
    private readonly bool longLocaFormat;

    /// <summary>Данные CFF.</summary>
    private readonly byte[] cffData;

    /// <summary>Диапазоны (старт, длина) CharStrings.</summary>
    private readonly List<(int start, int length)> charStrings;

    /// <summary>Диапазоны (старт, длина) глобальных подпрограмм.</summary>
    private readonly List<(int start, int length)> globalSubrs;

    /// <summary>Локальные подпрограммы по индексу FD.</summary>
    private readonly List<List<(int start, int length)>> fdLocalSubrs;

    /// <summary>Выбор индекса FD по индексу глифа.</summary>
    private readonly Func<int, int> fdSelector;

    /// <summary>Private DICT (смещение, длина) по индексу FD.</summary>
    private readonly List<(int start, int length)> privateRanges;

    /// <summary>Смещение charset.</summary>
    private readonly int charsetOffset;

    internal object Tag;

    // ------------------------------------------------------------------
    // Шрифт с контурами glyf/loca
    // ------------------------------------------------------------------

    private CffFont(int unitsPerEm, byte[] glyf, byte[] loca, bool longLoca) {
      // All CFF fields stay null here, so HasCffData is false and GetGlyph takes the TrueType
      // branch.
      this.unitsPerEm = unitsPerEm;
      glyfData = glyf;
      locaData = loca;
      longLocaFormat = longLoca;
    }

    // ------------------------------------------------------------------
    // Парсинг данных CFF
    // ------------------------------------------------------------------

    private CffFont(int unitsPerEm, byte[] data) {
      this.unitsPerEm = unitsPerEm;
      cffData = data;
      // Header byte 2 tells where the first INDEX starts. The four INDEX structures are read in
      // order, and the first and third are discarded, but the cursor still has to pass over them.
      int pos = data[2];
      ReadIndex(data, ref pos);
      var topDicts = ReadIndex(data, ref pos);
      ReadIndex(data, ref pos);
      globalSubrs = ReadIndex(data, ref pos);

      // Only the first top DICT is used. The type in key 1206 defaults to 2 when absent; any other
      // type, or a missing key 17, throws, and Load turns that into a null result.
      var topDict = ReadDict(data, topDicts[0].start, topDicts[0].length);
      if ((topDict.TryGetValue(1206, out var charStringType) ? (int)charStringType[0] : 2) != 2 ||
          !topDict.ContainsKey(17)) {
        throw new NotSupportedException(ja.Messages.HK());
      }

      // Key 17's operand is an absolute offset into the data. ReadIndex advances only this local
      // copy.
      int charStringsOffset = (int)topDict[17][0];
      charStrings = ReadIndex(data, ref charStringsOffset);

      fdLocalSubrs = new List<List<(int start, int length)>>();
      privateRanges = new List<(int start, int length)>();
      // Stays 0 when key 15 is absent.
      charsetOffset = topDict.TryGetValue(15, out var charset) ? (int)charset[0] : 0;
      // With key 1236, each font dict gets its own local subrs and private range, appended in step
      // so FD index i lines up in both lists. Without it, the top DICT supplies the single entry 0
      // and every glyph maps to it.
      if (topDict.TryGetValue(1236, out var fdArray)) {
        int fdArrayOffset = (int)fdArray[0];
        foreach (var (fdStart, fdLength) in ReadIndex(data, ref fdArrayOffset)) {
          var fontDict = ReadDict(data, fdStart, fdLength);
          fdLocalSubrs.Add(ReadLocalSubrs(fontDict));
          privateRanges.Add(GetPrivateRange(fontDict));
        }
        // Key 1237 must exist whenever key 1236 does; otherwise the lookup throws and Load returns
        // null.
        int fdSelectOffset = (int)topDict[1237][0];
        fdSelector = CreateFdSelector(data, fdSelectOffset, charStrings.Count);
      } else {
        fdLocalSubrs.Add(ReadLocalSubrs(topDict));
        privateRanges.Add(GetPrivateRange(topDict));
        fdSelector = _ => 0;
      }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasCffData() => cffData != null;

    [System.Runtime.CompilerServices.SpecialName]
    internal byte[] GetCffData() => cffData;

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetUnitsPerEm() => unitsPerEm;

    internal List<(int start, int length)> CharStringRanges => charStrings;

    /// <summary>
    /// Returns the global subroutine ranges read from the fourth INDEX, not the private DICT
    /// ranges.
    /// </summary>
    internal List<(int start, int length)> PrivateRanges => globalSubrs;

    internal List<List<(int start, int length)>> FdSubrRanges => fdLocalSubrs;

    /// <summary>
    /// Returns the per-FD (offset, size) pairs built by GetPrivateRange.
    /// </summary>
    internal List<(int start, int length)> DefaultSubrRanges => privateRanges;

    [System.Runtime.CompilerServices.SpecialName]
    internal Func<int, int> FdSelector() => fdSelector;

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetCharsetOffset() => charsetOffset;

    /// <summary>
    /// The entry carries size, then offset, and the pair comes back swapped as (offset, size), e.g.
    /// operands [40, 1200] give (1200, 40). A missing entry, fewer than two operands or any
    /// non-positive value gives (0, 0).
    /// </summary>
    private static (int start, int length) GetPrivateRange(Dictionary<int, List<double>> dict) {
      if (!dict.TryGetValue(18, out var values) || values.Count < 2 || values[0] <= 0 || values[1] <= 0) {
        return (0, 0);
      }
      return ((int)values[1], (int)values[0]);
    }

    // ------------------------------------------------------------------
    // Фабрика
    // ------------------------------------------------------------------

    /// <summary>Загрузка шрифта по таблицам; null, если данных нет или формат не поддержан.</summary>
    public static CffFont Load(Func<string, byte[]> getTable) {
      // Every failure, including exceptions thrown while reading a short or malformed table, ends
      // in null instead of propagating.
      try {
        byte[] head = getTable(ja.Messages.Hk());
        if (head == null || head.Length < 54) {
          return null;
        }
        // Big-endian 16-bit value from bytes 18–19. Zero is refused because it is the divisor of
        // the glyph scale.
        int unitsPerEm = head[18] << 8 | head[19];
        if (unitsPerEm == 0) {
          return null;
        }
        // If this table exists with any content, the font is refused before either outline format
        // is tried.
        byte[] unsupported = getTable(ja.Messages.HL());
        if (unsupported != null && unsupported.Length > 0) {
          return null;
        }

        // CFF data takes priority over glyf/loca, but only when it is longer than 4 bytes.
        var cff = getTable(ja.Messages.Hl());
        if (cff != null && cff.Length > 4) {
          return new CffFont(unitsPerEm, cff);
        }

        var glyf = getTable(ja.Messages.HM());
        var loca = getTable(ja.Messages.Hm());
        if (glyf != null && glyf.Length > 0 && loca != null && loca.Length > 0) {
          // Any nonzero value at bytes 50–51 selects 32-bit loca entries; zero selects 16-bit
          // entries that store halved offsets.
          bool longLoca = (head[50] << 8 | head[51]) != 0;
          return new CffFont(unitsPerEm, glyf, loca, longLoca);
        }
      } catch (Exception) { }
      return null;
    }

    /// <summary>Контур глифа в заданном масштабе.</summary>
    public GlyphMaskRasterizer.Outline GetGlyph(int glyphIndex, long size) {
      try {
        if (cffData != null) {
          // Both branches compute the same factor from size and unitsPerEm.
          long cffScale = GlyphMaskRasterizer.DivideFixed(size, unitsPerEm);
          return GetCffGlyph(glyphIndex, cffScale);
        }

        long scale = GlyphMaskRasterizer.DivideFixed(size, unitsPerEm);
        var outline = new GlyphMaskRasterizer.Outline();
        // A false result, from the depth limit or a bad point reference, discards the partly
        // filled outline. Exceptions, such as reading past an array end, also give null.
        return AppendTrueTypeGlyph(glyphIndex, scale, outline, 0) ? outline : null;
      } catch (Exception) {
        return null;
      }
    }

    /// <summary>Смещение и длина данных глифа в glyf.</summary>
    private (int offset, int length) GetGlyfRange(int glyphIndex) {
      // loca holds one entry more than there are glyphs, because each glyph ends where the next
      // entry starts. An index outside that count gives an empty range.
      int glyphCount = (longLocaFormat ? locaData.Length / 4 : locaData.Length / 2) - 1;
      if (glyphIndex < 0 || glyphIndex >= glyphCount) {
        return (0, 0);
      }
      int start, end;
      if (longLocaFormat) {
        start = (int)ReadUInt32(locaData, glyphIndex * 4);
        end = (int)ReadUInt32(locaData, glyphIndex * 4 + 4);
      } else {
        // Short entries are doubled: entries 0x0010 and 0x0020 give start 32, end 64, length 32. A
        // decreasing pair clamps the length to 0.
        start = ReadUInt16(locaData, glyphIndex * 2) * 2;
        end = ReadUInt16(locaData, glyphIndex * 2 + 2) * 2;
      }
      return (start, Math.Max(0, end - start));
    }

    /// <summary>Простой или составной глиф glyf (компоненты — рекурсивно).</summary>
    private bool AppendTrueTypeGlyph(int glyphIndex, long scale, GlyphMaskRasterizer.Outline outline, int depth) {
      // Composite nesting beyond 8 levels fails the whole glyph, not just the component.
      if (depth > 8) {
        return false;
      }
      var range = GetGlyfRange(glyphIndex);
      int offset = range.offset;
      // Fewer than 10 bytes cannot hold the header (contour count plus bounding box), so the glyph
      // counts as empty and succeeds with no points. pos then skips that 10-byte header.
      if (range.length < 10) {
        return true;
      }
      int contourCount = ReadInt16(glyfData, offset);
      int pos = offset + 10;
      if (contourCount >= 0) {
        var endPoints = new int[contourCount];
        for (int i = 0; i < contourCount; i++) {
          endPoints[i] = ReadUInt16(glyfData, pos);
          pos += 2;
        }
        // The point count is the last contour's end index plus 1. The instruction bytes are
        // skipped unread.
        int pointCount = contourCount == 0 ? 0 : endPoints[endPoints.Length - 1] + 1;
        int instructionLength = ReadUInt16(glyfData, pos);
        pos += 2 + instructionLength;

        var flags = new byte[pointCount];
        int flagIndex = 0;
        // Flag bit 8 means the next byte repeats the same flag. Repeats stop at pointCount, so a
        // larger count cannot overrun the array.
        while (flagIndex < pointCount) {
          byte flag = glyfData[pos++];
          flags[flagIndex++] = flag;
          if ((flag & 8) != 0) {
            int repeat = glyfData[pos++];
            while (repeat-- > 0 && flagIndex < pointCount) {
              flags[flagIndex++] = flag;
            }
          }
        }

        var xs = new long[pointCount];
        var ys = new long[pointCount];
        // Coordinates are deltas summed from 0. With bit 2, a one-byte magnitude follows, and bit
        // 16 set makes it positive. Without bit 2, bit 16 set keeps the value and clear reads a
        // signed 16-bit delta. Example: coord 100, flag 2|16 and byte 5 give 105.
        long coord = 0;
        for (int i = 0; i < pointCount; i++) {
          byte flag = flags[i];
          if ((flag & 2) != 0) {
            int delta = glyfData[pos++];
            coord += (flag & 16) != 0 ? delta : -delta;
          } else if ((flag & 16) == 0) {
            coord += ReadInt16(glyfData, pos);
            pos += 2;
          }
          xs[i] = coord;
        }
        coord = 0;
        // Y uses the same scheme with bits 4 and 32, read after all the x data.
        for (int i = 0; i < pointCount; i++) {
          byte flag = flags[i];
          if ((flag & 4) != 0) {
            int delta = glyfData[pos++];
            coord += (flag & 32) != 0 ? delta : -delta;
          } else if ((flag & 32) == 0) {
            coord += ReadInt16(glyfData, pos);
            pos += 2;
          }
          ys[i] = coord;
        }

        // Points are appended after whatever the outline already holds, and contour ends are
        // offset by firstPoint, so composite components share one outline. Flag bit 1 gives kind 1
        // (on-curve); other points get kind 0.
        int firstPoint = outline.PointCount();
        for (int i = 0; i < pointCount; i++) {
          outline.AddPoint(GlyphMaskRasterizer.MultiplyFixed(xs[i], scale), GlyphMaskRasterizer.MultiplyFixed(ys[i], scale), (byte)((flags[i] & 1) != 0 ? 1 : 0));
        }
        foreach (int endPoint in endPoints) {
          outline.ContourEnds.Add(firstPoint + endPoint);
        }
        return true;
      }

      // A negative contour count marks a composite. Components are read while flag bit 32 is set.
      int componentFlags;
      do {
        componentFlags = ReadUInt16(glyfData, pos);
        int componentGlyph = ReadUInt16(glyfData, pos + 2);
        pos += 4;

        long arg1, arg2;
        // Bit 1 selects 16-bit arguments, otherwise 8-bit ones. Bit 2 makes them signed offsets;
        // without it they are unsigned point numbers.
        if ((componentFlags & 1) != 0) {
          bool argsAreXy = (componentFlags & 2) != 0;
          arg1 = argsAreXy ? ReadInt16(glyfData, pos) : ReadUInt16(glyfData, pos);
          arg2 = argsAreXy ? ReadInt16(glyfData, pos + 2) : ReadUInt16(glyfData, pos + 2);
          pos += 4;
        } else {
          bool argsAreXy = (componentFlags & 2) != 0;
          arg1 = argsAreXy ? (sbyte)glyfData[pos] : glyfData[pos];
          arg2 = argsAreXy ? (sbyte)glyfData[pos + 1] : glyfData[pos + 1];
          pos += 2;
        }

        // The defaults of 65536 form the identity. Stored signed 2.14 values are shifted left by 2
        // onto that scale, so 0x4000 becomes 65536. Bit 8 gives one uniform scale, bit 64 separate
        // x and y scales, and bit 128 a full 2×2 matrix.
        long xScale = 65536, scale10 = 0, scale01 = 0, yScale = 65536;
        bool hasTransform = false;
        if ((componentFlags & 8) != 0) {
          xScale = yScale = ReadInt16(glyfData, pos) << 2;
          pos += 2;
          hasTransform = true;
        } else if ((componentFlags & 64) != 0) {
          xScale = ReadInt16(glyfData, pos) << 2;
          yScale = ReadInt16(glyfData, pos + 2) << 2;
          pos += 4;
          hasTransform = true;
        } else if ((componentFlags & 128) != 0) {
          xScale = ReadInt16(glyfData, pos) << 2;
          scale01 = ReadInt16(glyfData, pos + 2) << 2;
          scale10 = ReadInt16(glyfData, pos + 4) << 2;
          yScale = ReadInt16(glyfData, pos + 6) << 2;
          pos += 8;
          hasTransform = true;
        }

        // The component is appended recursively with the same scale. Only its own points, from
        // componentStart on, are then transformed and moved.
        int componentStart = outline.PointCount();
        if (!AppendTrueTypeGlyph(componentGlyph, scale, outline, depth + 1)) {
          return false;
        }

        if (hasTransform) {
          for (int i = componentStart; i < outline.PointCount(); i++) {
            long px = outline.XCoords[i];
            long py = outline.YCoords[i];
            outline.XCoords[i] = GlyphMaskRasterizer.MultiplyFixed(px, xScale) + GlyphMaskRasterizer.MultiplyFixed(py, scale10);
            outline.YCoords[i] = GlyphMaskRasterizer.MultiplyFixed(px, scale01) + GlyphMaskRasterizer.MultiplyFixed(py, yScale);
          }
        }

        long dx, dy;
        // Point matching: arg1 indexes the outline built so far and must lie before this
        // component. arg2 is relative to the component's first point. The offset moves the child
        // point onto the parent; both are already scaled, so no further scaling is applied.
        if ((componentFlags & 2) == 0) {
          int parentPoint = (int)arg1;
          int childPoint = componentStart + (int)arg2;
          if (parentPoint >= componentStart || childPoint >= outline.PointCount()) {
            return false;
          }
          dx = outline.XCoords[parentPoint] - outline.XCoords[childPoint];
          dy = outline.YCoords[parentPoint] - outline.YCoords[childPoint];
        } else {
          dx = arg1;
          dy = arg2;
          // The offset is in font units, so it is scaled like the points. With bit 2048 and a
          // transform, it is first multiplied by the lengths VectorLength forms from the matching
          // transform entries.
          if (dx != 0 || dy != 0) {
            if (hasTransform && (componentFlags & 2048) != 0) {
              dx = GlyphMaskRasterizer.MultiplyFixed(dx, VectorLength(xScale, scale10));
              dy = GlyphMaskRasterizer.MultiplyFixed(dy, VectorLength(yScale, scale01));
            }
            dx = GlyphMaskRasterizer.MultiplyFixed(dx, scale);
            dy = GlyphMaskRasterizer.MultiplyFixed(dy, scale);
          }
        }

        if (dx != 0 || dy != 0) {
          for (int i = componentStart; i < outline.PointCount(); i++) {
            outline.XCoords[i] += dx;
            outline.YCoords[i] += dy;
          }
        }
      } while ((componentFlags & 32) != 0);

      return true;
    }

    /// <summary>
    /// Rounded Euclidean length, e.g. (65536, 0) gives 65536, so an identity transform leaves the
    /// offset unchanged.
    /// </summary>
    private static long VectorLength(long x, long y) => (long)Math.Round(Math.Sqrt((double)x * x + (double)y * y));

    /// <summary>Контур глифа CFF.</summary>
    private GlyphMaskRasterizer.Outline GetCffGlyph(int glyphIndex, long scale) {
      if (glyphIndex < 0 || glyphIndex >= charStrings.Count) {
        return null;
      }

      var builder = new PathBuilder();
      // An FD index outside the list falls back to an empty local list, so any local subroutine
      // call then fails the glyph.
      int fd = fdSelector(glyphIndex);
      var localSubrs = fd >= 0 && fd < fdLocalSubrs.Count ? fdLocalSubrs[fd] : new List<(int start, int length)>();
      // One state is shared by the top charstring and every subroutine it calls. The operand
      // stack, hint count and width flag therefore carry across calls.
      var state = new CharStringState { globalSubrs = globalSubrs, localSubrs = localSubrs };
      if (!ExecuteCharString(charStrings[glyphIndex], state, builder, 0)) {
        return null;
      }

      // Charstrings end without an explicit close, so the last open contour is closed here.
      builder.CloseContour();
      var outline = new GlyphMaskRasterizer.Outline();
      foreach (var contour in builder.contours) {
        if (contour.Count == 0) {
          continue;
        }
        int count = contour.Count;
        // PathBuilder's closing point repeats the contour start. When that last on-curve point
        // equals the first, it is dropped so the start is not emitted twice.
        if (count > 1 && contour[count - 1].kind == 1 && contour[count - 1].x == contour[0].x && contour[count - 1].y == contour[0].y) {
          count--;
        }
        for (int i = 0; i < count; i++) {
          var point = contour[i];
          long px = point.x;
          long py = point.y;
          byte kind = point.kind;
          // Stack coordinates are 16.16. They pass through MultiplyFixed with 1024 and a 10-bit
          // shift before the em scale is applied.
          long unitX = GlyphMaskRasterizer.MultiplyFixed(px, 1024) >> 10;
          long unitY = GlyphMaskRasterizer.MultiplyFixed(py, 1024) >> 10;
          outline.AddPoint(GlyphMaskRasterizer.MultiplyFixed(unitX, scale), GlyphMaskRasterizer.MultiplyFixed(unitY, scale), kind);
        }
        outline.CloseContour();
      }
      return outline;
    }

    /// <summary>Смещение номера подпрограммы (bias) по числу подпрограмм.</summary>
    private static int GetSubrBias(int count) => count >= 1240 ? (count < 33900 ? 1131 : 32768) : 107;

    /// <summary>Исполнение Type 2 CharString (числа в стеке — 16.16).</summary>
    private bool ExecuteCharString((int start, int length) range, CharStringState state, PathBuilder path, int depth) {
      // Subroutine nesting deeper than 10 fails the glyph.
      if (depth > 10) {
        return false;
      }

      int pos = range.start;
      int end = range.start + range.length;
      long[] stack = state.stack;
      // The loop stops at the range end or once ended is set; the flag also stops every calling
      // loop.
      while (pos < end && !state.ended) {
        int op = cffData[pos++];
        // Bytes 32–246 give value − 139 (139 → 0). Bytes 247–250 and 251–254 combine with the next
        // byte (247,0 → 108; 251,0 → −108). Byte 28 reads a signed 16-bit integer. All of these
        // are shifted to 16.16; byte 255's four bytes already are 16.16.
        if (op >= 32 || op == 28) {
          long value;
          if (op == 28) {
            value = (short)(cffData[pos] << 8 | cffData[pos + 1]);
            pos += 2;
            value <<= 16;
          } else if (op <= 246) {
            value = (long)(op - 139) << 16;
          } else if (op <= 250) {
            value = (long)((op - 247) * 0x100 + cffData[pos++] + 108) << 16;
          } else if (op <= 254) {
            value = (long)(-(op - 251) * 0x100 - cffData[pos++] - 108) << 16;
          } else {
            value = cffData[pos] << 24 | cffData[pos + 1] << 16 | cffData[pos + 2] << 8 | cffData[pos + 3];
            pos += 4;
          }
          // Operands past the 513-slot stack are dropped silently.
          if (state.stackCount < stack.Length) {
            stack[state.stackCount++] = value;
          }
          continue;
        }

        switch (op) {
          // In stem hints, an odd operand count means a leading width. Each pair is one hint,
          // counted for the mask length.
          case 1:
          case 3:
          case 18:
          case 23:
            ParseWidth(state, state.stackCount % 2 == 1);
            state.hintCount += state.stackCount / 2;
            state.stackCount = 0;
            break;
          case 19:
          case 20:
            ParseWidth(state, state.stackCount % 2 == 1);
            state.hintCount += state.stackCount / 2;
            state.stackCount = 0;
            // Pending operands are counted as hints first. The mask then holds one bit per hint so
            // far, rounded up to whole bytes: 10 hints skip 2 bytes.
            pos += (state.hintCount + 7) / 8;
            break;
          case 21:
            // Moves close the current contour. A width is present when the stack holds more than 2
            // operands, or more than 1 for single-axis moves. Deltas are read from the top of the
            // stack, and StackValue supplies 0 when too few remain.
            ParseWidth(state, state.stackCount > 2);
            path.MoveTo(path.CurrentX() + StackValue(state, state.stackCount - 2), path.CurrentY() + StackValue(state, state.stackCount - 1));
            state.stackCount = 0;
            break;
          case 22:
            ParseWidth(state, state.stackCount > 1);
            path.MoveTo(path.CurrentX() + StackValue(state, state.stackCount - 1), path.CurrentY());
            state.stackCount = 0;
            break;
          case 4:
            ParseWidth(state, state.stackCount > 1);
            path.MoveTo(path.CurrentX(), path.CurrentY() + StackValue(state, state.stackCount - 1));
            state.stackCount = 0;
            break;
          case 5:
            // Pairs of relative line deltas; a trailing odd operand is ignored.
            for (int i = 0; i + 1 < state.stackCount; i += 2) {
              path.LineTo(path.CurrentX() + stack[i], path.CurrentY() + stack[i + 1]);
            }
            state.stackCount = 0;
            break;
          case 6:
          case 7: {
              // Alternating lines: 6 starts horizontal, 7 vertical, and each operand flips the
              // axis.
              bool horizontal = op == 6;
              for (int i = 0; i < state.stackCount; i++) {
                path.LineTo(horizontal ? path.CurrentX() + stack[i] : path.CurrentX(), horizontal ? path.CurrentY() : path.CurrentY() + stack[i]);
                horizontal = !horizontal;
              }
              state.stackCount = 0;
              break;
            }
          case 8:
            // Every six operands form one relative cubic; leftovers are ignored.
            for (int i = 0; i + 5 < state.stackCount; i += 6) {
              RelativeCurveTo(path, stack[i], stack[i + 1], stack[i + 2], stack[i + 3], stack[i + 4], stack[i + 5]);
            }
            state.stackCount = 0;
            break;
          case 24: {
              int i = 0;
              // Curves are drawn while at least 8 operands remain, then one line from the last
              // pair. For example, 8 operands give one curve and one line.
              for (; i + 7 < state.stackCount; i += 6) {
                RelativeCurveTo(path, stack[i], stack[i + 1], stack[i + 2], stack[i + 3], stack[i + 4], stack[i + 5]);
              }
              if (i + 1 < state.stackCount) {
                path.LineTo(path.CurrentX() + stack[i], path.CurrentY() + stack[i + 1]);
              }
              state.stackCount = 0;
              break;
            }
          case 25: {
              int i = 0;
              // The mirror case: lines while 8 or more operands remain, then one curve from the
              // last six.
              while (i + 7 < state.stackCount) {
                path.LineTo(path.CurrentX() + stack[i], path.CurrentY() + stack[i + 1]);
                i += 2;
              }
              if (i + 5 < state.stackCount) {
                RelativeCurveTo(path, stack[i], stack[i + 1], stack[i + 2], stack[i + 3], stack[i + 4], stack[i + 5]);
              }
              state.stackCount = 0;
              break;
            }
          case 26: {
              int i = 0;
              long first = 0;
              // A count of the form 4n+1 carries an extra leading value, used only by the first
              // curve. It is dx1 here and dy1 in the next case.
              if (state.stackCount % 4 == 1) {
                first = stack[0];
                i = 1;
              }
              while (i + 3 < state.stackCount) {
                RelativeCurveTo(path, first, stack[i], stack[i + 1], stack[i + 2], 0, stack[i + 3]);
                first = 0;
                i += 4;
              }
              state.stackCount = 0;
              break;
            }
          case 27: {
              int i = 0;
              long first = 0;
              if (state.stackCount % 4 == 1) {
                first = stack[0];
                i = 1;
              }
              while (i + 3 < state.stackCount) {
                RelativeCurveTo(path, stack[i], first, stack[i + 1], stack[i + 2], stack[i + 3], 0);
                first = 0;
                i += 4;
              }
              state.stackCount = 0;
              break;
            }
          case 30:
          case 31: {
              // Curve tangents alternate, with 31 starting horizontal and 30 vertical. When
              // exactly 5 operands remain, the fifth fills the last curve's otherwise zero final
              // delta.
              bool horizontal = op == 31;
              int i = 0;
              while (i + 3 < state.stackCount) {
                bool last = state.stackCount - i == 5;
                long extra = last ? stack[i + 4] : 0;
                if (horizontal) {
                  RelativeCurveTo(path, stack[i], 0, stack[i + 1], stack[i + 2], extra, stack[i + 3]);
                } else {
                  RelativeCurveTo(path, 0, stack[i], stack[i + 1], stack[i + 2], stack[i + 3], extra);
                }
                i += last ? 5 : 4;
                horizontal = !horizontal;
              }
              state.stackCount = 0;
              break;
            }
          case 10:
          case 29: {
              if (state.stackCount == 0) {
                return false;
              }
              var subrs = op == 10 ? state.localSubrs : state.globalSubrs;
              // The number is popped and biased by subroutine count: below 1240 adds 107, below
              // 33900 adds 1131, otherwise 32768. With 500 subrs, −107 selects index 0. An empty
              // stack, an out-of-range index or a failing nested call fails the glyph.
              int subrIndex = (int)(stack[--state.stackCount] >> 16) + GetSubrBias(subrs.Count);
              if (subrIndex < 0 || subrIndex >= subrs.Count || !ExecuteCharString(subrs[subrIndex], state, path, depth + 1)) {
                return false;
              }
              break;
            }
          case 11:
            // Hands control back to the calling ExecuteCharString, which continues after its call
            // operator.
            return true;
          case 14:
            // Four or five operands here make the glyph give null. Otherwise one leftover operand
            // is taken as the width, and ended stops all enclosing loops.
            if (state.stackCount == 4 || state.stackCount == 5) {
              return false;
            }
            ParseWidth(state, state.stackCount > 0);
            state.stackCount = 0;
            state.ended = true;
            return true;
          case 12: {
              // Two-byte escape; unknown escape codes make ExecuteEscape return false.
              int escapeOp = cffData[pos++];
              if (!ExecuteEscape(escapeOp, state, path)) {
                return false;
              }
              break;
            }
          default:
            // Any other operator aborts, so the glyph's outline is null.
            return false;
        }
      }
      return true;
    }

    /// <summary>
    /// A negative index gives 0, so a missing delta in a move counts as zero.
    /// </summary>
    private static long StackValue(CharStringState state, int index) => index < 0 ? 0 : state.stack[index];

    /// <summary>
    /// Only the first stack-clearing operator can carry the width; once widthParsed is set, later
    /// calls do nothing. When present, the width sits in stack[0] and is removed by shifting the
    /// rest down one slot.
    /// </summary>
    private static void ParseWidth(CharStringState state, bool hasWidth) {
      if (state.widthParsed) {
        return;
      }
      state.widthParsed = true;
      if (hasWidth) {
        Array.Copy(state.stack, 1, state.stack, 0, state.stackCount - 1);
        state.stackCount--;
      }
    }

    /// <summary>
    /// Each delta is relative to the previous point, so the two control points and the end point
    /// are built cumulatively from the current point.
    /// </summary>
    private static void RelativeCurveTo(PathBuilder path, long dx1, long dy1, long dx2, long dy2, long dx3, long dy3) {
      long x1 = path.CurrentX() + dx1;
      long y1 = path.CurrentY() + dy1;
      long x2 = x1 + dx2;
      long y2 = y1 + dy2;
      long x3 = x2 + dx3;
      long y3 = y2 + dy3;
      path.CurveTo(x1, y1, x2, y2, x3, y3);
    }

    /// <summary>Escape-операторы: dotsection и flex (flex, hflex, hflex1, flex1).</summary>
    private bool ExecuteEscape(int op, CharStringState state, PathBuilder path) {
      // Arguments are read from the stack bottom. The stack is cleared after any accepted escape.
      var args = state.stack;
      switch (op) {
        case 35:
          // Thirteen operands make two full relative curves; the thirteenth is not used.
          if (state.stackCount < 13) {
            return false;
          }
          RelativeCurveTo(path, args[0], args[1], args[2], args[3], args[4], args[5]);
          RelativeCurveTo(path, args[6], args[7], args[8], args[9], args[10], args[11]);
          break;
        case 34:
          if (state.stackCount < 7) {
            return false;
          }
          // Seven operands. Every outer y delta is 0, and the second curve's middle y delta is set
          // to bring it back to the starting y.
          long hflexStartY = path.CurrentY();
          RelativeCurveTo(path, args[0], 0, args[1], args[2], args[3], 0);
          RelativeCurveTo(path, args[4], 0, args[5], hflexStartY - path.CurrentY(), args[6], 0);
          break;
        case 36:
          if (state.stackCount < 9) {
            return false;
          }
          // Nine operands. The final y delta is derived so the second curve ends at the starting
          // y.
          long hflex1StartY = path.CurrentY();
          RelativeCurveTo(path, args[0], args[1], args[2], args[3], args[4], 0);
          RelativeCurveTo(path, args[5], 0, args[6], args[7], args[8], hflex1StartY - path.CurrentY() - args[7]);
          break;
        case 37: {
            if (state.stackCount < 11) {
              return false;
            }
            long startX = path.CurrentX();
            long startY = path.CurrentY();
            // Eleven operands. The sums of the five dx and five dy values pick the dominant axis;
            // the last operand becomes the delta on that axis, and the other axis returns to its
            // start. Sums (300, 20) make it dx and the curve ends at the start y.
            long sumX = args[0] + args[2] + args[4] + args[6] + args[8];
            long sumY = args[1] + args[3] + args[5] + args[7] + args[9];
            RelativeCurveTo(path, args[0], args[1], args[2], args[3], args[4], args[5]);
            long midX = path.CurrentX();
            long midY = path.CurrentY();
            if (Math.Abs(sumX) > Math.Abs(sumY)) {
              RelativeCurveTo(path, args[6], args[7], args[8], args[9], args[10], startY - (midY + args[7] + args[9]));
            } else {
              RelativeCurveTo(path, args[6], args[7], args[8], args[9], startX - (midX + args[6] + args[8]), args[10]);
            }
            break;
          }
        // Escape 0 draws nothing, but its operands are still cleared.
        case 0:
          break;
        default:
          return false;
      }
      state.stackCount = 0;
      return true;
    }

    // ------------------------------------------------------------------
    // INDEX/utils
    // ------------------------------------------------------------------

    private static List<(int start, int length)> ReadIndex(byte[] data, ref int pos) {
      // An INDEX has a 2-byte count, a 1-byte offset size, count+1 offsets, then data. Offsets
      // count from 1 relative to the byte before the data, hence the −1. Example: count 2 and
      // offSize 1 at pos 10 with offsets 1, 4, 9 give dataBase 15, ranges (16,3) and (19,5), and
      // pos 24.
      int count = data[pos] << 8 | data[pos + 1];
      var ranges = new List<(int start, int length)>(count);
      // An empty INDEX consists of the 2-byte count alone.
      if (count == 0) {
        pos = pos + 2;
        return ranges;
      }

      int offSize = data[pos + 2];
      int offsetsStart = pos + 3;
      int dataBase = offsetsStart + (count + 1) * offSize - 1;
      int previous = ReadOffset(data, offsetsStart, offSize);
      for (int i = 1; i <= count; i++) {
        int next = ReadOffset(data, offsetsStart + i * offSize, offSize);
        ranges.Add((dataBase + previous, next - previous));
        previous = next;
      }
      // Leaves pos just past the data, so consecutive INDEX structures can be read in sequence.
      pos = dataBase + previous;
      return ranges;
    }

    /// <summary>
    /// Big-endian unsigned read of size bytes.
    /// </summary>
    private static int ReadOffset(byte[] data, int pos, int size) {
      int value = 0;
      for (int i = 0; i < size; i++) {
        value = value << 8 | data[pos + i];
      }
      return value;
    }

    /// <summary>Разбор DICT: оператор → операнды.</summary>
    private static Dictionary<int, List<double>> ReadDict(byte[] data, int start, int length) {
      var dict = new Dictionary<int, List<double>>();
      var operands = new List<double>();
      int pos = start;
      int end = start + length;
      // Operands accumulate until an operator byte (0–21), which takes them all. A repeated
      // operator replaces the earlier entry.
      while (pos < end) {
        int b0 = data[pos++];
        if (b0 <= 21) {
          // Byte 12 is a two-byte escape stored as 1200 plus the next byte, so 12 36 becomes 1236.
          int key = b0 == 12 ? 1200 + data[pos++] : b0;
          dict[key] = operands;
          operands = new List<double>();
        } else if (b0 == 28) {
          operands.Add((short)(data[pos] << 8 | data[pos + 1]));
          pos += 2;
        } else if (b0 == 29) {
          operands.Add(data[pos] << 24 | data[pos + 1] << 16 | data[pos + 2] << 8 | data[pos + 3]);
          pos += 4;
        } else if (b0 == 30) {
          // A real number is skipped nibble by nibble up to its 0xF terminator and recorded as 0.
          while (pos < end) {
            int nibbles = data[pos++];
            if ((nibbles & 0x0F) == 0x0F || (nibbles >> 4) == 0x0F) {
              break;
            }
          }
          operands.Add(0);
        } else if (b0 >= 32 && b0 <= 246) {
          // Same integer encodings as in charstrings, without the 16.16 shift: 139 → 0, and 247
          // then 0 → 108. Bytes 22–27, 31 and 255 match no branch and are skipped.
          operands.Add(b0 - 139);
        } else if (b0 >= 247 && b0 <= 250) {
          operands.Add((b0 - 247) * 0x100 + data[pos++] + 108);
        } else if (b0 >= 251 && b0 <= 254) {
          operands.Add(-(b0 - 251) * 0x100 - data[pos++] - 108);
        }
      }
      return dict;
    }

    /// <summary>
    /// The Private entry lists size, then offset. The Subrs offset in key 19 is relative to the
    /// private DICT start: private at 1000 with Subrs 50 reads the INDEX at 1050. A missing entry
    /// gives an empty list.
    /// </summary>
    private List<(int start, int length)> ReadLocalSubrs(Dictionary<int, List<double>> dict) {
      if (!dict.TryGetValue(18, out var privateEntry) || privateEntry.Count < 2) {
        return new List<(int start, int length)>();
      }
      int size = (int)privateEntry[0];
      int offset = (int)privateEntry[1];
      var privateDict = ReadDict(cffData, offset, size);
      if (!privateDict.TryGetValue(19, out var subrs)) {
        return new List<(int start, int length)>();
      }
      int subrsOffset = offset + (int)subrs[0];
      return ReadIndex(cffData, ref subrsOffset);
    }

    /// <summary>FDSelect: индекс глифа → индекс FD (форматы 0 и 3).</summary>
    private static Func<int, int> CreateFdSelector(byte[] data, int offset, int glyphCount) {
      // Format 0 has one byte per glyph after the format byte. Glyph indices at or past the count
      // map to FD 0.
      if (data[offset] == 0) {
        int dataOffset = offset + 1;
        return glyph => glyph >= glyphCount ? 0 : data[dataOffset + glyph];
      }
      // Any other format byte is read as ranges: a 2-byte count, (2-byte first glyph, 1-byte FD)
      // triples, and a 2-byte sentinel closing the last range.
      int rangeCount = data[offset + 1] << 8 | data[offset + 2];
      var rangeStarts = new int[rangeCount + 1];
      var rangeFds = new int[rangeCount];
      int pos = offset + 3;
      for (int r = 0; r < rangeCount; r++) {
        rangeStarts[r] = data[pos] << 8 | data[pos + 1];
        rangeFds[r] = data[pos + 2];
        pos += 3;
      }
      rangeStarts[rangeCount] = data[pos] << 8 | data[pos + 1];
      // Each call searches the ranges linearly, and glyphs outside them fall back to FD 0. Ranges
      // (0→0) and (10→1) with sentinel 20 map glyph 12 to 1 and glyph 25 to 0.
      return glyph => {
        for (int r = 0; r < rangeCount; r++) {
          if (glyph >= rangeStarts[r] && glyph < rangeStarts[r + 1]) {
            return rangeFds[r];
          }
        }
        return 0;
      };
    }

    /// <summary>Big-endian UInt16.</summary>
    private static int ReadUInt16(byte[] data, int pos) => (data[pos] << 8) | data[pos + 1];

    /// <summary>Big-endian signed Int16.</summary>
    private static short ReadInt16(byte[] data, int pos) => (short)((data[pos] << 8) | data[pos + 1]);

    /// <summary>Big-endian UInt32.</summary>
    private static uint ReadUInt32(byte[] data, int pos) => (uint)data[pos] << 24 | (uint)data[pos + 1] << 16 | (uint)data[pos + 2] << 8 | data[pos + 3];

    // ------------------------------------------------------------------
    // Построитель контура и состояние CharStrings
    // ------------------------------------------------------------------

    /// <summary>Построитель контура.</summary>
    private sealed class PathBuilder {
      /// <summary>
      /// Kind 1 marks an on-curve point and kind 2 a cubic control point.
      /// </summary>
      public readonly List<List<(long x, long y, byte kind)>> contours = new List<List<(long x, long y, byte kind)>>();
      private List<(long x, long y, byte kind)> current;
      private long startX;
      private long startY;
      private long lastX;
      private long lastY;

      /// <summary>
      /// MoveTo only closes the previous contour and records the start. The list itself is created
      /// by the first line or curve, so consecutive moves leave no empty contours.
      /// </summary>
      public void MoveTo(long x, long y) {
        CloseContour();
        current = null;
        startX = lastX = x;
        startY = lastY = y;
      }

      private void EnsureContour() {
        if (current == null) {
          // The new contour opens with the pending start as an on-curve point.
          current = new List<(long x, long y, byte kind)> { (startX, startY, 1) };
          contours.Add(current);
        }
      }

      public void LineTo(long x, long y) {
        EnsureContour();
        current.Add((x, y, 1));
        lastX = x;
        lastY = y;
      }

      public void CurveTo(long x1, long y1, long x2, long y2, long x3, long y3) {
        EnsureContour();
        current.Add((x1, y1, 2));
        current.Add((x2, y2, 2));
        current.Add((x3, y3, 1));
        lastX = x3;
        lastY = y3;
      }

      public void CloseContour() {
        // A closing point back to the start is added only when the pen is elsewhere. current
        // becomes null either way, so the next drawing begins a new contour.
        if (current != null && (lastX != startX || lastY != startY)) {
          current.Add((startX, startY, 1));
          lastX = startX;
          lastY = startY;
        }
        current = null;
      }

      [System.Runtime.CompilerServices.SpecialName]
      public long CurrentX() => lastX;

      [System.Runtime.CompilerServices.SpecialName]
      public long CurrentY() => lastY;
    }

    /// <summary>Состояние исполнения CharStrings.</summary>
    private sealed class CharStringState {
      /// <summary>
      /// 513 operand slots; ExecuteCharString drops values past that.
      /// </summary>
      public readonly long[] stack = new long[0x201];
      public readonly long[] transientArray = new long[0x20];
      public int stackCount;
      /// <summary>
      /// Stem hints declared so far, across subroutines; this sets the mask byte length.
      /// </summary>
      public int hintCount;
      /// <summary>
      /// Set by the first stack-clearing operator, so the width is looked for only once per glyph.
      /// </summary>
      public bool widthParsed;
      /// <summary>
      /// Set by endchar; checked by every nested loop so execution stops at all depths.
      /// </summary>
      public bool ended;
      /// <summary>
      /// Both lists are assigned per glyph; the local one depends on the glyph's FD.
      /// </summary>
      public List<(int start, int length)> globalSubrs;
      public List<(int start, int length)> localSubrs;
    }
  }
}
