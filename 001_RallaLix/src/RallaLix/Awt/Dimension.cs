/*
 * Mutable integer width and height pair with value equality, shallow cloning and a hash derived
 * from both fields.
 */
using ja;
using RallaLix.Awt;

namespace RallaLix.Awt {
    using System;

    public class Dimension : ICloneable {
        public int width;
        public int height;
        public Dimension() {
        }

        public Dimension(int width, int height) {
            this.width = width;
            this.height = height;
        }
        public Dimension(Dimension d) : this(d.width, d.height) {
        }
        public double GetWidth() {
            return width;
        }
        public double GetHeight() {
            return height;
        }
        public void SetSize(int width, int height) {
            this.width = width;
            this.height = height;
        }
        public object Clone() {
            return MemberwiseClone();
        }
        /// <summary>
        /// Matches any Dimension, subclasses included, that has the same width and height; null and
        /// every other type give false.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is Dimension d)
                return (d.width == width) && (d.height == height);
            return false;
        }
        public override int GetHashCode() {
            // Uses Cantor pairing. Width 2, height 3 gives sum 5, then 5·6/2 + 2 = 17; the
            // transposed size 3×2 gives 18, so swapped sizes hash differently.
            int sum = width + height;
            return sum * (sum + 1)/2 + width;
        }
        public override string ToString() {
            return Messages.hy() + width.ToString() + Messages.hZ() + height.ToString() + Messages.aO();
        }
    }
}
