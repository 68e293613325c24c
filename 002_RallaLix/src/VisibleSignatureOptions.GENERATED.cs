namespace RallaLix
{
    public partial class VisibleSignatureOptions
    {
        /// Sets the page for the visual representation.
        ///
        /// @param page    | the page.
        /// @return        | `this` to enable method chaining.
        public VisibleSignatureOptions SetPage(int page) => global::A.A.bhb<VisibleSignatureOptions>(() =>
        {
            // The page number is passed unchecked; whether it counts from zero or one is up to the
            // engine.
            return (VisibleSignatureOptions)global::A.A.bhb(this.AsRaw().SetPage(page));
        });

        /// Sets the rectangle for the visual representation of the signature.
        /// Using this does not change the page number.
        ///
        /// @param lowerLeftX        | the lower left X.
        /// @param lowerLeftY        | the lower left Y.
        /// @param width             | the width.
        /// @param height            | the height.
        /// @return                  | `this` to enable method chaining.
        public VisibleSignatureOptions SetRectangle(float lowerLeftX, float lowerLeftY, float width, float height) => global::A.A.bhb<VisibleSignatureOptions>(() =>
        {
            // Position and size go as given; the engine decides their units and allowed range.
            return (VisibleSignatureOptions)global::A.A.bhb(this.AsRaw().SetRectangle(lowerLeftX, lowerLeftY, width, height));
        });

        /// Sets the visual signature image.
        ///
        /// @param imageFile      | the image file.
        /// @return               | `this` to enable method chaining.
        public VisibleSignatureOptions SetSignatureImage(System.IO.FileInfo? imageFile) => global::A.A.bhb<VisibleSignatureOptions>(() =>
        {
            // Only the full path is passed on, so the file is opened by the engine, not here.
            return (VisibleSignatureOptions)global::A.A.bhb(this.AsRaw().SetSignatureImage(imageFile == null ? null : new RallaLix.Java.Io.File(imageFile.FullName)));
        });

        /// Sets the visual signature image.
        ///
        /// @param signatureImage | the image stream.
        /// @return               | `this` to enable method chaining.
        public VisibleSignatureOptions SetSignatureImage(System.IO.Stream? signatureImage) => global::A.A.bhb<VisibleSignatureOptions>(() =>
        {
            // The stream is adapted, not copied, so it must stay open until the engine has read
            // it.
            return (VisibleSignatureOptions)global::A.A.bhb(this.AsRaw().SetSignatureImage((RallaLix.Java.Io.InputStream?)(signatureImage == null ? null : new RallaLix.Java.Io.InputStreamFromStream(signatureImage))));
        });

        /// Sets the visual signature text.
        ///
        /// @param visibleText    | the text.
        /// @return               | `this` to enable method chaining.
        public VisibleSignatureOptions SetVisibleText(string visibleText) => global::A.A.bhb<VisibleSignatureOptions>(() =>
        {
            // Text is passed as given; a null argument goes straight to the engine.
            return (VisibleSignatureOptions)global::A.A.bhb(this.AsRaw().SetVisibleText(visibleText));
        });

        /// Get the height of the visual representation of the signature.
        public float GetHeight() => global::A.A.bhb<float>(() =>
        {
            return this.AsRaw().GetHeight();
        });

        /// Gets the lower left X of the signature rectangle within the specified page.
        public float GetLowerLeftX() => global::A.A.bhb<float>(() =>
        {
            return this.AsRaw().GetLowerLeftX();
        });

        /// Gets the lower left Y of the signature rectangle within the specified page.
        public float GetLowerLeftY() => global::A.A.bhb<float>(() =>
        {
            return this.AsRaw().GetLowerLeftY();
        });

        /// Gets the width of the visual representation of the signature.
        public float GetWidth() => global::A.A.bhb<float>(() =>
        {
            return this.AsRaw().GetWidth();
        });

        /// Gets the page in which the visual representation should lay.
        public int GetPage() => global::A.A.bhb<int>(() =>
        {
            return this.AsRaw().GetPage();
        });

        /// Gets the visual signature text.
        public string GetVisibleText() => global::A.A.bhb<string>(() =>
        {
            return this.AsRaw().GetVisibleText();
        });
    }
}
