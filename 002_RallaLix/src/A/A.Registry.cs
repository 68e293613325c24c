/*
 * Fills the conversion tables of A when the type is first used. The static constructor registers,
 * for each engine type, a factory that wraps an engine instance in its RallaLix wrapper, together
 * with that wrapper type. Register stores the factory twice: once as the typed delegate in
 * supportedCasts, and once in casts as an adapter that takes an object, keyed by the engine type.
 * It records the wrapper type in fullCasts. Because this runs in the static constructor, every
 * registration finishes before bhb, B or any other static member of A can read the tables, so
 * Register takes no lock.
 */
using System;

#nullable enable

namespace A {
	static partial class A {
		/// <summary>
		/// Holds only the registration helper. The tables it writes are static fields declared in
		/// the other part of A. Their initializers run before the static constructor body, so the
		/// tables exist when Register is called.
		/// </summary>
		static class Registry {

			/// <summary>
			/// fullType is optional. Without it the engine type gets a factory but no wrapper type,
			/// and B then types converted arrays by their first non-null element instead.
			/// </summary>
			public static void Register<T>(Func<T,object?> cast, Type? fullType = null) {
				supportedCasts.Add(cast);
				// The adapter casts back to T before calling the factory. Lookups only pass
				// objects whose type is T, derives from it or implements it, so the cast succeeds.
				// Registering the same T again replaces this entry, while supportedCasts keeps
				// both delegates.
				casts[typeof(T)] = it => cast((T)it);
				if(fullType is not null) {
					fullCasts[typeof(T)] = fullType;
				}
			}
		}

		/// <summary>
		/// The order of these calls does not matter for lookups, which go by key type. bhb walks
		/// from the most derived type upward, so a registered subclass wins over a registered base.
		/// </summary>
		static A() {
			// Each factory is static, captures nothing and builds a new wrapper on every call.
			// Reuse of one wrapper per engine instance comes from the proxies table in bhb, not
			// from here.
			Registry.Register<global::RallaLix.Engine.Constants>(static it => new RallaLix.Constants((object)it, default(bab)), typeof(RallaLix.Constants));
			Registry.Register<global::RallaLix.Engine.CustomTag>(static it => new RallaLix.CustomTag((object)it, default(bab)), typeof(RallaLix.CustomTag));
			Registry.Register<global::RallaLix.Engine.Dom.Comment>(static it => new RallaLix.Dom.Comment(it, default(bab)), typeof(RallaLix.Dom.Comment));
			Registry.Register<global::RallaLix.Engine.Dom.Document>(static it => new RallaLix.Dom.Document(it, default(bab)), typeof(RallaLix.Dom.Document));
			Registry.Register<global::RallaLix.Engine.Dom.DocumentType>(static it => new RallaLix.Dom.DocumentType(it, default(bab)), typeof(RallaLix.Dom.DocumentType));
			Registry.Register<global::RallaLix.Engine.Dom.Element>(static it => new RallaLix.Dom.Element(it, default(bab)), typeof(RallaLix.Dom.Element));
			Registry.Register<global::RallaLix.Engine.Dom.Text>(static it => new RallaLix.Dom.Text(it, default(bab)), typeof(RallaLix.Dom.Text));
			Registry.Register<global::RallaLix.Engine.PdfDocument>(static it => new RallaLix.PdfDocument((object)it, default(bab)), typeof(RallaLix.PdfDocument));
			Registry.Register<global::RallaLix.Engine.ResourceProvider>(static it => new RallaLix.ResourceProvider(it, default(bab)), typeof(RallaLix.ResourceProvider));
			Registry.Register<global::RallaLix.Engine.Pdf.Sign.CertificateUtils>(static it => new RallaLix.CertificateUtils(it, default(bab)), typeof(RallaLix.CertificateUtils));
			Registry.Register<global::RallaLix.Engine.Dom.Layout>(static it => new RallaLix.Dom.Layout(it, default(bab)), typeof(RallaLix.Dom.Layout));
			Registry.Register<global::RallaLix.Engine.Dom.LayoutBox>(static it => new RallaLix.Dom.LayoutBox(it, default(bab)), typeof(RallaLix.Dom.LayoutBox));
			Registry.Register<global::RallaLix.Engine.Pdf.Sign.Ltv.LtvOptions>(static it => new RallaLix.LtvOptions((object)it, default(bab)), typeof(RallaLix.LtvOptions));
			Registry.Register<global::RallaLix.Engine.Pdf.Sign.Ltv.LtvUpdater>(static it => new RallaLix.LtvUpdater(it, default(bab)), typeof(RallaLix.LtvUpdater));
			Registry.Register<global::RallaLix.Engine.PD4ML>(static it => new RallaLix.PD4ML((object)it, default(bab)), typeof(RallaLix.PD4ML));
			Registry.Register<global::RallaLix.Engine.PageMargins>(static it => new RallaLix.PageMargins((object)it, default(bab)), typeof(RallaLix.PageMargins));
			Registry.Register<global::RallaLix.Engine.PageSize>(static it => new RallaLix.PageSize((object)it, default(bab)), typeof(RallaLix.PageSize));
			// Wrapper names need not mirror the engine's nesting. The nested Options type here
			// maps to a flat wrapper type, and only the key type matters for lookup.
			Registry.Register<global::RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Options>(static it => new RallaLix.PdfEncryptorOptions((object)it, default(bab)), typeof(RallaLix.PdfEncryptorOptions));
			Registry.Register<global::RallaLix.Engine.Pdf.Merge.PdfMergeSource>(static it => new RallaLix.PdfMergeSource(it, default(bab)), typeof(RallaLix.PdfMergeSource));
			Registry.Register<global::RallaLix.Engine.Pdf.Merge.PdfMerger>(static it => new RallaLix.PdfMerger((object)it, default(bab)), typeof(RallaLix.PdfMerger));
			Registry.Register<global::RallaLix.Engine.Pdf.Optimizer.PdfOptimizeResult>(static it => new RallaLix.PdfOptimizeResult(it, default(bab)), typeof(RallaLix.PdfOptimizeResult));
			Registry.Register<global::RallaLix.Engine.Pdf.Optimizer.PdfOptimizer>(static it => new RallaLix.PdfOptimizer(it, default(bab)), typeof(RallaLix.PdfOptimizer));
			Registry.Register<global::RallaLix.Engine.Pdf.Optimizer.PdfOptimizer.Options>(static it => new RallaLix.PdfOptimizerOptions((object)it, default(bab)), typeof(RallaLix.PdfOptimizerOptions));
			Registry.Register<global::RallaLix.Engine.Pdf.Sign.PdfSigner>(static it => new RallaLix.PdfSigner((object)it, default(bab)), typeof(RallaLix.PdfSigner));
			Registry.Register<global::RallaLix.Engine.PdfSpec>(static it => new RallaLix.PdfSpec((object)it, default(bab)), typeof(RallaLix.PdfSpec));
			Registry.Register<global::RallaLix.Engine.Pdf.Sign.Pdf.SignResult>(static it => new RallaLix.SignResult((object)it, default(bab)), typeof(RallaLix.SignResult));
			Registry.Register<global::RallaLix.Engine.Pdf.Sign.CertificateUtils.SigningIdentity>(static it => new RallaLix.SigningIdentity(it, default(bab)), typeof(RallaLix.SigningIdentity));
			Registry.Register<global::RallaLix.Engine.Pdf.Sign.SigningOptions>(static it => new RallaLix.SigningOptions((object)it, default(bab)), typeof(RallaLix.SigningOptions));
			Registry.Register<global::RallaLix.Engine.StatusMessage>(static it => new RallaLix.StatusMessage((object)it, default(bab)), typeof(RallaLix.StatusMessage));
			Registry.Register<global::RallaLix.Engine.Pdf.Sign.VisibleSignatureOptions>(static it => new RallaLix.VisibleSignatureOptions((object)it, default(bab)), typeof(RallaLix.VisibleSignatureOptions));
			Registry.Register<global::RallaLix.Engine.Pdf.Xfdf.XfdfAnnotation>(static it => new RallaLix.XfdfAnnotation((object)it, default(bab)), typeof(RallaLix.XfdfAnnotation));
			Registry.Register<global::RallaLix.Engine.Pdf.Xfdf.XfdfDocument>(static it => new RallaLix.XfdfDocument((object)it, default(bab)), typeof(RallaLix.XfdfDocument));
			Registry.Register<global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Options>(static it => new RallaLix.XfdfExportOptions((object)it, default(bab)), typeof(RallaLix.XfdfExportOptions));
			Registry.Register<global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter>(static it => new RallaLix.XfdfExporter(it, default(bab)), typeof(RallaLix.XfdfExporter));
			Registry.Register<global::RallaLix.Engine.Pdf.Xfdf.XfdfField>(static it => new RallaLix.XfdfField((object)it, default(bab)), typeof(RallaLix.XfdfField));
			Registry.Register<global::RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Options>(static it => new RallaLix.XfdfImportOptions((object)it, default(bab)), typeof(RallaLix.XfdfImportOptions));
			Registry.Register<global::RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Result>(static it => new RallaLix.XfdfImportResult(it, default(bab)), typeof(RallaLix.XfdfImportResult));
			Registry.Register<global::RallaLix.Engine.Pdf.Xfdf.XfdfImporter>(static it => new RallaLix.XfdfImporter(it, default(bab)), typeof(RallaLix.XfdfImporter));
			Registry.Register<global::RallaLix.Engine.Pdf.Xfdf.XfdfReader>(static it => new RallaLix.XfdfReader(it, default(bab)), typeof(RallaLix.XfdfReader));
			Registry.Register<global::RallaLix.Engine.Pdf.Xfdf.XfdfWriter>(static it => new RallaLix.XfdfWriter(it, default(bab)), typeof(RallaLix.XfdfWriter));
			Registry.Register<global::RallaLix.Engine.Dimensions>(static it => new RallaLix.Dimensions(it, default(bab)), typeof(RallaLix.Dimensions));
			// An engine type missing from this list makes bhb throw InvalidOperationException and
			// makes B return the value unchanged.
			Registry.Register<global::RallaLix.Engine.ProgressListener>(static it => new RallaLix.ProgressListener(it, default(bab)), typeof(RallaLix.ProgressListener));
		}
	}
}
