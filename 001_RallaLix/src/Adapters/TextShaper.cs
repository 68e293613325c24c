/*
 * Shapes a char range into a GlyphVector with HarfBuzz and provides two quick character-range
 * tests for text direction and complex shaping. GetGlyphVector keeps one ShaperCache per glyph
 * strike in a weak table. It splits the range into script runs with SplitScriptBlocks and shapes
 * each run in its own buffer against the cached font. It then concatenates glyph codes, clusters
 * relative to start, and x/y positions converted from 16.16 fixed point. The cached HarfBuzz font
 * pulls glyph indices and advances from the strike's source font through delegates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarfBuzzSharp;
using RallaLix.Awt;
using Font = RallaLix.Awt.Font;

namespace Adapters;

/// <summary>
/// HarfBuzz によるグリフ列生成と文字種の判定を行う.
/// </summary>
internal static class TextShaper
{
    # region グリフ列の生成 (HarfBuzz)
    /// <summary>
    /// harfbuzz の invisible_glyph.
    /// </summary>
    private const uint invisibleGlyph = 0xffff;

    /// <summary>
    /// HarfBuzz の固定小数点で 1 を表す値 (65536).
    /// </summary>
    private const float fixedMaxValue = 65536f;

    /// <summary>
    /// カーニングのフィーチャータグ.
    /// </summary>
    private static readonly Tag kernTag = new('k', 'e', 'r', 'n');

    /// <summary>
    /// リガチャのフィーチャータグ.
    /// </summary>
    private static readonly Tag ligaTag = new('l', 'i', 'g', 'a');

    /// <summary>
    /// <see cref="GlyphTransform"/> ごとの HarfBuzz 作業用データ.
    /// </summary>
    private static readonly ConditionalWeakTable<GlyphTransform, ShaperCache> fontCaches = new();

    /// <summary>
    /// <see cref="GlyphTransform"/> ごとの HarfBuzz 作業用データ.
    /// </summary>
    private sealed class ShaperCache
    {
        /// <summary>
        /// 元になった <see cref="GlyphTransform"/>.
        /// </summary>
        public readonly GlyphTransform ShaperCacheFactoryPlaceholder;

        /// <summary>
        /// シェーピングに使う HarfBuzz の <see cref="HarfBuzzSharp.Font"/>.
        /// </summary>
        public readonly HarfBuzzSharp.Font ShapingFont;

        /// <summary>
        /// The parent font only carries the scale. The child font inherits that scale and gets the
        /// bridge delegates, and HarfBuzz falls back to the parent for any callback not set on the
        /// child.
        /// </summary>
        public ShaperCache(GlyphTransform transform)
        {
            ShaperCacheFactoryPlaceholder = transform;

            /*
             * 親フォントに目的のサイズを Scale として与え,
             * その子フォントにブリッジ関数を設定する.
             */
            var hbFont = new HarfBuzzSharp.Font(transform.Source().HbFace());
            // The point size is scaled by 65536 so HarfBuzz reports positions in 16.16 fixed
            // point; for example, 12pt gives a scale of 786432.
            var size = (int)(transform.PointSize() * fixedMaxValue);
            hbFont.SetScale(size, size);

            ShapingFont = new HarfBuzzSharp.Font(hbFont);
            ShapingFont.SetFontFunctions(CreateFontFunctions(transform));
        }
    }

    /// <summary>
    /// フォント側のグリフ情報と HarfBuzz の <see cref="HarfBuzzSharp.Font"/> のブリッジ関数を生成する.
    /// </summary>
    /// <param name="transform">対応するフォント変換情報.</param>
    /// <returns>HarfBuzz用のブリッジ関数.</returns>
    private static FontFunctions CreateFontFunctions(GlyphTransform transform)
    {
        var fontFunctions = new FontFunctions();

        // A glyph index of 0 reports "not found", so HarfBuzz treats the code point as missing.
        fontFunctions.SetNominalGlyphDelegate((HarfBuzzSharp.Font font, object _, uint codepoint, out uint glyph) =>
        {
            var result = transform.Source().GetGlyphIndex((int)codepoint);
            glyph = (uint)result;
            return result != 0;
        });
        // The strike's GetXOffset value serves as the horizontal advance, in points, scaled to the
        // same 16.16 units as the font scale.
        fontFunctions.SetHorizontalGlyphAdvanceDelegate((HarfBuzzSharp.Font font, object _, uint glyph)
            => (int)(transform.GetXOffset((int)glyph) * fixedMaxValue));

        fontFunctions.MakeImmutable();
        return fontFunctions;
    }

    /// <summary>
    /// SkiaSharp 向けのグリフ列生成.
    /// </summary>
    /// <param name="awtFont">使用しているフォント.</param>
    /// <param name="frc">使用している <see cref="FontRenderContext"/>.</param>
    /// <param name="text">対象文字列.</param>
    /// <param name="start">対象文字列の開始位置.</param>
    /// <param name="end">対象文字列の終了位置.</param>
    /// <param name="direction">ビット0が立っていれば右から左, それ以外なら左から右.</param>
    /// <returns>生成結果.</returns>
    public static GlyphVector GetGlyphVector(Font awtFont, FontRenderContext frc, char[] text, int start, int end, int direction)
    {
        // フォントの生成.
        var fontCache = fontCaches.GetValue(awtFont.GetGlyphStrike(frc), static transform => new ShaperCache(transform));

        // direction によってブロックの並びと方向を決める.
        var isRtl = (direction & 1) != 0;

        // Both features are always passed with an explicit value, so a 0 switches kerning or
        // ligatures off rather than leaving HarfBuzz's default in place.
        var features = new Feature[]
        {
            // カーニング.
            new(kernTag, awtFont.HasKerning() ? 1u : 0u),
            // リガチャ.
            new(ligaTag, awtFont.HasLigatures() ? 1u : 0u),
        };

        // poses holds an x,y pair per glyph plus a final pair for the total advance, so its length
        // is 2 × glyph count + 2.
        var glyphCodes = new List<int>();
        var glyphCluster = new List<int>();
        var poses = new List<float>();
        float advanceX = 0;
        float advanceY = 0;

        // 文字の種別ごとに分ける.
        var blocks = SplitScriptBlocks(text, start, end);
        // HarfBuzz emits each right-to-left buffer in visual order, so reversing the runs keeps
        // the whole vector ordered left to right.
        if (isRtl)
        {
            blocks.Reverse();
        }

        foreach (var block in blocks)
        {
            // The span is cut at end and the run is given as an offset and length, so shaping can
            // see context before the run. Cluster values come back as indices into text.
            using var hbBuffer = new HarfBuzzSharp.Buffer();

            // バッファ準備.
            hbBuffer.AddUtf16(text.AsSpan()[..end], block.Start, block.End - block.Start);
            hbBuffer.Direction = isRtl ? Direction.RightToLeft : Direction.LeftToRight;
            hbBuffer.Script = block.Script;
            // Monotone character clusters keep one cluster value per character, in increasing
            // logical order.
            hbBuffer.ClusterLevel = ClusterLevel.MonotoneCharacters;
            hbBuffer.InvisibleGlyph = invisibleGlyph;

            // The cached font is shared by every caller using the same strike, so Shape calls on
            // it are serialized.
            lock (fontCache)
            {
                fontCache.ShapingFont.Shape(hbBuffer, features);
            }

            var glyphInfos = hbBuffer.GlyphInfos;
            var glyphPositions = hbBuffer.GlyphPositions;
            for (var i = 0; i < glyphInfos.Length; i++)
            {
                glyphCodes.Add((int)glyphInfos[i].Codepoint);
                // Making clusters relative to start means index 0 refers to text[start].
                glyphCluster.Add((int)glyphInfos[i].Cluster - start);
                // The vertical offset is negated, so an upward HarfBuzz offset becomes a smaller
                // y. For example, an XOffset of 65536 places the glyph 1pt right of the pen.
                poses.Add(advanceX + glyphPositions[i].XOffset / fixedMaxValue);
                poses.Add(advanceY - (glyphPositions[i].YOffset / fixedMaxValue));
                advanceX += glyphPositions[i].XAdvance / fixedMaxValue;
                advanceY += glyphPositions[i].YAdvance / fixedMaxValue;
            }
        }

        // The closing pair records where the pen ends after the last glyph.
        poses.Add(advanceX);
        poses.Add(advanceY);

        return new GlyphVector(awtFont, frc, [.. glyphCodes], [.. glyphCluster], [.. poses]);
    }

    /// <summary>
    /// 文字列の指定の領域を <see cref="UnicodeFunctions"/> でスクリプトごとのブロックに分ける.
    /// </summary>
    /// <param name="chars"> 対象文字列.</param>
    /// <param name="start">開始位置.</param>
    /// <param name="end">終了位置.</param>
    private static List<(int Start, int End, Script Script)> SplitScriptBlocks(char[] chars, int start, int end)
    {
        var blocks = new List<(int, int, Script)>();
        var defaultUnicodeFunctions = UnicodeFunctions.Default;
        var blockStart = start;
        // Common, Inherited and Unknown characters never start a run. They join the current one,
        // and leading ones adopt the first real script that follows. A range with no real script
        // yields one Common run, and an empty range yields no runs.
        var blockScript = Script.Common;
        for (var cursor = start; cursor < end; cursor++)
        {
            var codePoint = (int)chars[cursor];
            var increment = 1;
            if (char.IsHighSurrogate(chars[cursor])
                && cursor + 1 < end
                && char.IsLowSurrogate(chars[cursor + 1]))
            {
                // Only a valid surrogate pair is combined. A lone surrogate is looked up as its
                // own code unit.
                codePoint = char.ConvertToUtf32(chars[cursor], chars[cursor + 1]);
                increment = 2;
            }

            var script = defaultUnicodeFunctions.GetScript(codePoint);
            if (script != Script.Common && script != Script.Inherited && script != Script.Unknown)
            {
                if (blockScript == Script.Common)
                {
                    blockScript = script;
                }
                else if (script != blockScript)
                {
                    // For "ab אב", the Hebrew letter at index 3 closes (0,3,Latin), so the space
                    // stays in the Latin run and a Hebrew run starts at 3.
                    blocks.Add((blockStart, cursor, blockScript));
                    blockStart = cursor;
                    blockScript = script;
                }
            }

            // This skips the low surrogate of a pair so the next iteration starts at the following
            // character.
            cursor += increment - 1; // -1 while loop側が +1される
        }

        if (end > blockStart)
        {
            blocks.Add((blockStart, end, blockScript));
        }

        return blocks;
    }
    #endregion グリフ列の生成 (HarfBuzz)

    #region bidiTest

    /// <summary>
    /// 指定のテキストに結合文字や複雑な字形処理が必要な文字が含まれるか判定する.
    /// </summary>
    /// <param name="text">対象テキスト.</param>
    /// <returns>含まれていれば <see langword="true"/>.</returns>
    public static bool HasCombiningMarks(string text)
    {
        foreach (var ch in text)
        {
            // The test returns true at the first character in any listed range. Any surrogate also
            // counts, so every supplementary-plane character makes this true.
            if (IsRTLCharCategoryArabic(ch))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 指定の文字が結合文字や複雑な字形処理が必要な Unicode のブロックに属するか判定する.
    /// </summary>
    /// <param name="ch">文字コード.</param>
    /// <returns>ブロックなら <see langword="true"/>.</returns>
    private static bool IsRTLCharCategoryArabic(int ch)
        => ch switch
        {
            < 0x300 => false,
            <= 0x36f => true, // Combining Diacritical Marks
            < 0x590 => false,
            <= 0x6ff => true, // Hebrew Arabic blocks
            < 0x900 => false,
            <= 0xe7f => true, // Indic Scripts, Thai
            < 0xf00 => false,
            <= 0xfff => true, // Tibetan
            < 0x1100 => false,
            < 0x11ff => true, // Hangul Jamo
            < 0x1780 => false,
            <= 0x17ff => true, // Khmer
            < 0x200c => false,
            <= 0x200d => true, // ZWNJ & ZWJ
            >= 0x202a and <= 0x202e => true, // Bidi formatting character
            >= 0x206a and <= 0x206f => true, // Deprecated format characters
            _ => char.IsSurrogate((char)ch),
        };

    /// <summary>
    /// 指定のテキストが右から左の言語(ヘブライ語, アラビア語など)で始まるか判定する.
    /// </summary>
    /// <param name="text">対象テキスト.</param>
    /// <returns>右から左判定結果.</returns>
    public static bool IsRightToLeftText(string text)
    {
        foreach (var ch in text)
        {
            // Digits, spaces and punctuation are skipped, and the first letter decides the result.
            // "12 שלום" is right to left, "abc" is not, and an empty or letter-free string gives
            // false.
            if (!(ch is >= (char)0x0590 and <= (char)0x08FF or >= (char)0xFB1D and <= (char)0xFDFF or >= (char)0xFE70 and <= (char)0xFEFF))
            {
                if (char.IsLetter(ch))
                {
                    return false;
                }

                continue;
            }

            return true;
        }

        return false;
    }
    #endregion
}
