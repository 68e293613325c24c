/*
 * A layout box for replaced content, holding intrinsic size data and an image that is either held
 * strongly or reloaded on demand. SetImage with a store and URI keeps only a soft reference, so
 * Image() may reload from the store after the image is collected; the single-argument SetImage
 * pins the image and drops any store link.
 */
using System.Diagnostics.CodeAnalysis;
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Paint;
using RallaLix.Java.Lang;
using RallaLix.Java.Lang.Ref;

#nullable disable

namespace RallaLix.Engine.Html.Engine.Layout
{
    public class ReplacedBox : Box
    {
        private Image image;
        private SoftReference<Image> imageRef;
        private ImageStore imageStore;
        public string imageUri;
        public int imageOrientation;
        public float intrinsicWidth;
        public float intrinsicHeight;
        public float intrinsicRatio;
        public bool ratioOnly;
        public string label;
        public bool placeholder;
        public int listRows;
        public bool atomicInline;
        public float baseline;
        public bool broken;
        public float controlExtraW;
        public float controlExtraH;
        public bool controlFullBox;
        public CustomTag customTagInstance;

        /// <summary>
        /// Checks the pinned image, then the soft reference, then asks the store for the URI and
        /// caches any result softly again; returns null when none of these yields an image.
        /// </summary>
        public virtual Image Image()
        {
            if (this.image != null)
                return this.image;
            Image img = (imageRef != null) ? imageRef.Get() : null;
            if (img == null && imageStore != null && imageUri != null)
            {
                img = imageStore.Get(imageUri);
                imageRef = (img != null) ? new SoftReference<Image>(img) : null;
            }
            return img;
        }

        /// <summary>
        /// Reports whether a source exists, not that loading it will succeed.
        /// </summary>
        public virtual bool HasImage()
        {
            return this.image != null || imageRef != null || (imageStore != null && imageUri != null);
        }

        public virtual void SetImage(Image img)
        {
            this.image = img;
            imageRef = null;
            imageStore = null;
            imageUri = null;
        }

        public virtual void SetImage(Image img, ImageStore store, string uri)
        {
            this.image = null;
            imageStore = store;
            imageUri = uri;
            imageRef = (img != null) ? new SoftReference<Image>(img) : null;
        }

        /// <summary>
        /// Intrinsic sizes and baseline start at -1, orientation at 1, and the box starts as an
        /// atomic inline.
        /// </summary>
        public ReplacedBox(ComputedStyle style, Element element) : base(style, element)
        {
            imageOrientation = 1;
            intrinsicWidth = -1;
            intrinsicHeight = -1;
            label = "";
            atomicInline = true;
            baseline = -1;
        }

        /// <summary>
        /// Block-level and atomic inline are exact opposites, both decided by atomicInline.
        /// </summary>
        public override bool IsBlockLevel()
        {
            return !atomicInline;
        }

        public override bool IsAtomicInline()
        {
            return atomicInline;
        }
    }
}
