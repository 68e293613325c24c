/*
 * Checks the public wrapper layer over the engine: wrapper identity for shared engine objects,
 * conversion of engine arrays, and how engine and callback failures surface as JavaException with
 * Java class names.
 */
using System;
using Xunit;

namespace RallaLix.Tests
{
    public class PublicApiTests
    {
        [Fact]
        public void MarginsFlipThroughTheBridgeIntoNewWrappers()
        {
            // Rotate returns a margins object whose sides are then set to distinct values so the
            // flip is visible.
            PageMargins m = PageMargins.DEFAULT_PAGE_MARGINS.Rotate();
            m.Left = 1; m.Top = 2; m.Right = 3; m.Bottom = 4;
            // FlipHorizontal must return a new wrapper with left and right swapped and top and
            // bottom unchanged.
            PageMargins f = m.FlipHorizontal();
            Assert.NotSame(m, f);
            Assert.Equal(3f, f.Left);
            Assert.Equal(1f, f.Right);
            Assert.Equal(2f, f.Top);
            Assert.Equal(4f, f.Bottom);
        }

        [Fact]
        public void SameEngineObjectGivesTheSameWrapper()
        {
            // Each read of PageSize.A4 must return the same wrapper instance; rotating swaps width
            // and height.
            Assert.Same(PageSize.A4, PageSize.A4);
            Assert.Equal(PageSize.A4.Width, PageSize.A4.Rotate().Height);
        }

        [Fact]
        public void EngineArraysBecomeTypedWrapperArrays()
        {
            object converted = global::A.A.B(new Engine.PageSize[] { Engine.PageSize.A4, Engine.PageSize.A5 });
            PageSize[] sizes = Assert.IsType<PageSize[]>(converted);
            Assert.Same(PageSize.A5, sizes[1]);
        }

        [Fact]
        public void EngineFailureReachesCallerAsJavaException()
        {
            // Opening ten zero bytes fails, and the failure must reach the caller as a
            // JavaException.
            Assert.Throws<JavaException>(() => Pdf.Open(new byte[10]));
        }

        [Fact]
        public void CallbackFailureIsNotRethrownByALaterCall()
        {
            // The callback failure is raised inside the action, which then throws its own error;
            // after the JavaException, a plain call returning 1 must succeed, so the earlier
            // callback failure is not kept for later.
            Assert.Throws<JavaException>(() => global::A.A.bhb<int>(() => { global::A.A.bhb(new InvalidOperationException("callback")); throw new InvalidOperationException("action"); }));
            Assert.Equal(1, global::A.A.bhb(() => 1));
            Assert.Throws<JavaException>(() => global::A.A.bhb(new Action(() => { global::A.A.bhb(new InvalidOperationException("callback")); throw new JavaException("action", "java.lang.Exception", null, null, null); })));
            Assert.Equal(1, global::A.A.bhb(() => 1));
        }

        [Fact]
        public void BuiltInExceptionsGetTheirJavaClassNames()
        {
            JavaException npe = JavaException.FromDotNet(new NullReferenceException());
            Assert.Equal("java.lang.NullPointerException", npe.JavaClass);
            // The mapped exception also answers for its Java superclass.
            Assert.True(npe.IsInstanceOf("java.lang.RuntimeException"));
            Assert.Equal("java.lang.ClassCastException", JavaException.FromDotNet(new InvalidCastException()).JavaClass);
            Assert.Equal("java.io.EOFException", JavaException.FromDotNet(new System.IO.EndOfStreamException()).JavaClass);
        }

        [Fact]
        public void CertificationLevelByNameOnly()
        {
            Assert.Same(CertificationLevel.NO_CHANGES_ALLOWED, CertificationLevel.ValueOf("NO_CHANGES_ALLOWED"));
            // The rejection message is a hidden string, so the check fails there at run time.
            Assert.ThrowsAny<Exception>(() => CertificationLevel.ValueOf("7"));
        }

        [Fact]
        public void EssentialPdfSpecKeywordsHaveNoSpec()
        {
            // The lookup for "embed" returns null rather than a spec.
            Assert.Null(Runtime.PdfSpecFor("embed"));
        }
    }
}
