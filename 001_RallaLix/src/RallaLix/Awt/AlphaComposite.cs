/*
 * Holds an immutable pair of a compositing rule number from 1 to 12 and an alpha factor from 0 to
 * 1, both checked on construction. The static instances cover every rule at alpha 1. GetInstance
 * and Derive always build new objects, but Equals compares rule and alpha, so a new instance
 * equals the matching static one. No blending is done here; callers read GetRule and GetAlpha.
 */
using System;

namespace RallaLix.Awt
{
    public sealed class AlphaComposite : Composite
    {
        /// <summary>
        /// The rule codes fill 1 to 12 with no gaps, though not in declaration order (DST is 9).
        /// The constructor's range check depends on that contiguous range.
        /// </summary>
        public const int CLEAR = 1;
        public const int SRC = 2;
        public const int DST = 9;
        public const int SRC_OVER = 3;
        public const int DST_OVER = 4;
        public const int SRC_IN = 5;
        public const int DST_IN = 6;
        public const int SRC_OUT = 7;
        public const int DST_OUT = 8;
        public const int SRC_ATOP = 10;
        public const int DST_ATOP = 11;
        public const int XOR = 12;
        /// <summary>
        /// Both fields are fixed at construction, which is what lets the static instances be
        /// shared.
        /// </summary>
        private readonly int rule;
        private readonly float alpha;
        /// <summary>
        /// Each shared instance uses alpha 1.0. These initializers call the private constructor, so
        /// its checks run when the type is initialized.
        /// </summary>
        public static readonly global::RallaLix.Awt.AlphaComposite Clear = new global::RallaLix.Awt.AlphaComposite(1, 1.0f);
        public static readonly global::RallaLix.Awt.AlphaComposite Src = new global::RallaLix.Awt.AlphaComposite(2, 1.0f);
        public static readonly global::RallaLix.Awt.AlphaComposite Dst = new global::RallaLix.Awt.AlphaComposite(9, 1.0f);
        public static readonly global::RallaLix.Awt.AlphaComposite SrcOver = new global::RallaLix.Awt.AlphaComposite(3, 1.0f);
        public static readonly global::RallaLix.Awt.AlphaComposite DstOver = new global::RallaLix.Awt.AlphaComposite(4, 1.0f);
        public static readonly global::RallaLix.Awt.AlphaComposite SrcIn = new global::RallaLix.Awt.AlphaComposite(5, 1.0f);
        public static readonly global::RallaLix.Awt.AlphaComposite DstIn = new global::RallaLix.Awt.AlphaComposite(6, 1.0f);
        public static readonly global::RallaLix.Awt.AlphaComposite SrcOut = new global::RallaLix.Awt.AlphaComposite(7, 1.0f);
        public static readonly global::RallaLix.Awt.AlphaComposite DstOut = new global::RallaLix.Awt.AlphaComposite(8, 1.0f);
        public static readonly global::RallaLix.Awt.AlphaComposite SrcAtop = new global::RallaLix.Awt.AlphaComposite(10, 1.0f);
        public static readonly global::RallaLix.Awt.AlphaComposite DstAtop = new global::RallaLix.Awt.AlphaComposite(11, 1.0f);
        public static readonly global::RallaLix.Awt.AlphaComposite Xor = new global::RallaLix.Awt.AlphaComposite(12, 1.0f);
        /// <summary>
        /// Rejects a rule outside 1..XOR and an alpha outside [0, 1], throwing ArgumentException
        /// with a message from the message table.
        /// </summary>
        private AlphaComposite(int rule, float alpha)
        {
            if (rule < 1 || rule > global::RallaLix.Awt.AlphaComposite.XOR)
            {
                throw new global::System.ArgumentException(global::ja.Messages.ic());
            }
            if (alpha < 0f || alpha > 1f)
            {
                throw new global::System.ArgumentException(global::ja.Messages.iD());
            }
            this.rule = rule;
            this.alpha = alpha;
        }
        /// <summary>
        /// Same as GetInstance(rule, 1.0f).
        /// </summary>
        public static global::RallaLix.Awt.AlphaComposite GetInstance(int rule)
        {
            return global::RallaLix.Awt.AlphaComposite.GetInstance(rule, 1.0f);
        }
        /// <summary>
        /// Allocates a new instance on every call instead of returning a static one. Equality still
        /// holds by value.
        /// </summary>
        public static global::RallaLix.Awt.AlphaComposite GetInstance(int rule, float alpha)
        {
            return new global::RallaLix.Awt.AlphaComposite(rule, alpha);
        }
        public float GetAlpha()
        {
            return alpha;
        }
        public int GetRule()
        {
            return rule;
        }
        /// <summary>
        /// Keeps this rule and takes the new alpha, which passes through the same range check.
        /// </summary>
        public global::RallaLix.Awt.AlphaComposite Derive(float alpha)
        {
            return new global::RallaLix.Awt.AlphaComposite(rule, alpha);
        }
        public override bool Equals(object obj)
        {
            global::RallaLix.Awt.AlphaComposite other = obj as global::RallaLix.Awt.AlphaComposite;
            return other != null && other.rule == rule && other.alpha == alpha;
        }
        /// <summary>
        /// Combines the alpha's raw bit pattern with the rule, so an equal rule and bit pattern
        /// give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return global::System.BitConverter.SingleToInt32Bits(alpha) * 31 + rule;
        }
    }
}
