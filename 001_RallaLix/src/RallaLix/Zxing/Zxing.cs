/*
 * Java ZXing names over ZXing.Net, limited to QR code writing. QRCodeWriter.Encode turns the
 * Java-style hint map into ZXing.Net's hint dictionary and calls ZXing.Net's QR encoder. It wraps
 * the resulting matrix in BitMatrix and rethrows ZXing.Net's writer failure as this file's
 * WriterException. The ErrorCorrectionLevel objects carry the ZXing.Net level that hint conversion
 * passes on.
 */
using System;
using System.Collections.Generic;
using RallaLix.Java.Util;

namespace RallaLix.Zxing
{
    /*
     * Минимальный API ZXing.Net за старыми Java-именами (com.google.zxing.qrcode), чтобы код pd4ml компилировался без отдельного библиотечного порта.
     */
    public sealed class ErrorCorrectionLevel
    {
        /// <summary>
        /// The ZXing.Net level that Encode forwards for the ERROR_CORRECTION hint.
        /// </summary>
        private readonly global::ZXing.QrCode.Internal.ErrorCorrectionLevel _level;

        internal ErrorCorrectionLevel(global::ZXing.QrCode.Internal.ErrorCorrectionLevel level) { _level = level; }
        internal global::ZXing.QrCode.Internal.ErrorCorrectionLevel GetInner() => _level;

        /// <summary>
        /// The four fixed instances; outside code cannot create more, because the constructor is
        /// internal.
        /// </summary>
        public static readonly ErrorCorrectionLevel L = new ErrorCorrectionLevel(global::ZXing.QrCode.Internal.ErrorCorrectionLevel.L);
        public static readonly ErrorCorrectionLevel M = new ErrorCorrectionLevel(global::ZXing.QrCode.Internal.ErrorCorrectionLevel.M);
        public static readonly ErrorCorrectionLevel Q = new ErrorCorrectionLevel(global::ZXing.QrCode.Internal.ErrorCorrectionLevel.Q);
        public static readonly ErrorCorrectionLevel H = new ErrorCorrectionLevel(global::ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
    }

    /// <summary>
    /// The hint kinds QRCodeWriter.Encode translates to ZXing's own.
    /// </summary>
    public enum EncodeHintType
    {
        ERROR_CORRECTION,
        CHARACTER_SET,
        MARGIN
    }

    /// <summary>
    /// Only QR codes are written.
    /// </summary>
    public enum BarcodeFormat
    {
        QR_CODE
    }

    public class WriterException : Exception
    {
        public WriterException(string message) : base(message) { }

        /// <summary>
        /// The message is copied from the cause; a null cause gives a null message.
        /// </summary>
        public WriterException(Exception cause) : base(cause == null ? null : cause.Message, cause) { }
    }

    public sealed class BitMatrix
    {
        private readonly global::ZXing.Common.BitMatrix _matrix;

        internal BitMatrix(global::ZXing.Common.BitMatrix matrix) { _matrix = matrix; }

        public int GetWidth() => _matrix.Width;

        public int GetHeight() => _matrix.Height;

        /// <summary>
        /// The indexer takes the column (x) first, then the row (y). A true value marks a dark
        /// module.
        /// </summary>
        public bool Get(int x, int y) => _matrix[x, y];
    }

    public sealed class QRCodeWriter
    {
        /// <summary>
        /// The hints map may be null, and keys with no matching case are ignored. The format
        /// argument is not read; ZXing.Net is always asked for QR_CODE.
        /// </summary>
        public BitMatrix Encode(string contents, BarcodeFormat format, int width, int height, Map<EncodeHintType, object> hints)
        {
            var converted = new Dictionary<global::ZXing.EncodeHintType, object>();
            if (hints != null)
            {
                foreach (var e in hints.EntrySet())
                {
                    switch (e.GetKey())
                    {
                        case EncodeHintType.ERROR_CORRECTION:
                            // Throws InvalidCastException if the value is not this file's
                            // ErrorCorrectionLevel.
                            converted[global::ZXing.EncodeHintType.ERROR_CORRECTION] = ((ErrorCorrectionLevel) e.GetValue()).GetInner();
                            break;
                        case EncodeHintType.CHARACTER_SET:
                            // The value is passed on unchanged, for example the string "UTF-8".
                            converted[global::ZXing.EncodeHintType.CHARACTER_SET] = e.GetValue();
                            break;
                        case EncodeHintType.MARGIN:
                            // Convert.ToInt32 accepts an int, a long or a numeric string such as
                            // "4"; a value it cannot convert throws.
                            converted[global::ZXing.EncodeHintType.MARGIN] = Convert.ToInt32(e.GetValue());
                            break;
                    }
                }
            }

            try
            {
                // The width and height are passed straight to ZXing.Net, which produces the matrix
                // at that requested size.
                return new BitMatrix(new global::ZXing.QrCode.QRCodeWriter().encode(contents, global::ZXing.BarcodeFormat.QR_CODE, width, height, converted));
            }
            catch (global::ZXing.WriterException e)
            {
                // Only ZXing.Net's WriterException is translated; any other exception from the
                // encoder propagates unchanged.
                throw new WriterException(e);
            }
        }
    }
}
