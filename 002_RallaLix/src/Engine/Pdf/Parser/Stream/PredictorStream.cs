/*
 * Reverses a predictor that was applied to the bytes of a parent stream. The constructor reads the
 * predictor, colors, bits per component and columns from a parameter dictionary, defaulting to 1,
 * 1, 8 and 1. It rejects unsupported predictors and bad sizes. Decode runs once: it decodes the
 * parent, and then Decompress either passes the bytes through, hands predictor 2 to a separate
 * routine, or reverses the per-row PNG filters. Its result replaces this stream's bytes.
 */
using baa;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Parser.Stream;

public sealed class PredictorStream : Stream
{
    /**
     * Predictor function 
     */
    private int predictor;

    /**
     * Colors per sample
     */
    private int colors;

    /**
     * Bits per component
     */
    private int bitsPerComponent;

    /**
     * Columns
     */
    private int columns;

    /**
     * Bytes per pixel
     */
    protected internal int pixBytes;

    /**
     * Bytes per row
     */
    protected internal int rowBytes;

    public PredictorStream(Stream stream, Dict params_)
    {
        Int pr;

        pr = (Int)params_.Get(bgq.BKP());
        if ((pr == null))
        {
            predictor = 1;
        }
        else
        {
            predictor = pr.value;
        }

        // A missing or value-1 predictor means no prediction: the bytes are returned unchanged.
        if (predictor <= 1)
        {
            predictor = 1;
        }

        // Only 1, 2 and 10 to 15 are accepted; anything else aborts construction with an exception.
        if (predictor > 2)
        {
            if (predictor < 10 || predictor > 15)
            {
                throw new InvalidPdfFileFormatException(bgq.BKp() + predictor.ToString());
            }
        }

        parent = stream;
        dict = params_;

        pr = (Int)params_.Get(bgq.BKQ());
        if ((pr == null))
        {
            colors = 1;
        }
        else
        {
            colors = pr.value;
        }
        pr = (Int)params_.Get(bgq.SV());
        if ((pr == null))
        {
            bitsPerComponent = 8;
        }
        else
        {
            bitsPerComponent = pr.value;
        }
        pr = (Int)params_.Get(bgq.BKq());
        if ((pr == null))
        {
            columns = 1;
        }
        else
        {
            columns = pr.value;
        }

        // The product is computed as a long, so a row size that would overflow int is rejected
        // instead of wrapping. A zero or negative value in any field is rejected too.
        if (colors < 1 || bitsPerComponent < 1 || columns < 1
            || (long)columns * colors * bitsPerComponent + 7 > int.MaxValue)
        {
            throw new InvalidPdfFileFormatException("Invalid predictor parameters");
        }

        // Both values round bits up to whole bytes. For example, 100 columns, 3 colors and 8 bits
        // give pixBytes (24+7)>>3 = 3 and rowBytes (2400+7)>>3 = 300.
        pixBytes = (colors * bitsPerComponent + 7) >> 3;
        rowBytes = (columns * colors * bitsPerComponent + 7) >> 3;

        // decoded stays false, so the first accessor call runs Decode, which replaces these
        // values.
        bytes = parent.bytes;
        start = 0;
        length = parent.length;
        end = parent.length;
    }

    public override sbyte[] Decode()
    {
        // If Decompress throws, the bytes from the parent's Decode are kept and the error is
        // logged. The stream still counts as decoded, so the failure is not retried.
        if (!decoded)
        {
            if (parent != null)
            {
                bytes = parent.Decode();
            }
            try
            {
                bytes = Decompress();
                length = bytes.Length;
                end = start + length;
            }
            catch (System.Exception ioe)
            {
                length = bytes.Length;
                end = start + length;
                JThrowable.PrintStackTrace(ioe);
            }

            decoded = true;
        }
        return bytes;
    }

    public sbyte[] Decompress()
    {
        // Predictor 1 returns the parent's bytes unchanged, and the TIFF predictor 2 adds each
        // component to the one on its left in the row; neither has per-row filter bytes.
        if (predictor <= 2)
        {
            return predictor == 2 ? RallaLix.Engine.Pdf.Cos.Filter.Predictor.Decode(parent.bytes, 2, colors, bitsPerComponent, columns) : parent.bytes;
        }

        List<object> lines = new ArrayList<object>();
        sbyte[] prevLine = null;
        sbyte[] currLine = null;

        // Bytes per row, rounded up. For example, 100×3×8 = 2400 bits gives 300, and each input
        // row is one filter-type byte followed by those 300 bytes.
        int rs = columns * colors * bitsPerComponent;
        rs = JavaCast.ToInt(JMath.Ceil(rs / (double)8));

        // A trailing fragment shorter than one filter byte plus a full row is dropped.
        while (parent.Remains() >= rs + 1)
        {
            int filterType = parent.GetByte() & 0x00FF;
            currLine = parent.GetBytes(rs);

            switch (filterType)
            {
                case 0:             // NONE
                    break;
                case 1:             // SUB
                    ReadSubLine(currLine);
                    break;
                case 2:             // UP
                    ReadUpLine(currLine, prevLine);
                    break;
                case 3:             // AVERAGE
                    ReadAverageLine(currLine, prevLine);
                    break;
                case 4:             // PAETH
                    ReadPaethLine(currLine, prevLine);
                    break;
                // An unknown filter type leaves the row as it was read.
                default:
                    break;
            }

            lines.Add(currLine);
            // Rows are decoded in place, so Up, Average and Paeth on the next row see
            // reconstructed bytes. On the first row, previous is null and every up value counts as
            // 0.
            prevLine = currLine;
        }

        ByteArrayOutputStream baos = new ByteArrayOutputStream();
        Iterator<object> i = lines.Iterator();
        while (i.HasNext())
        {
            baos.Write((sbyte[])i.Next());
        }

        return baos.ToByteArray();
    }

    /// <summary>
    /// Works left to right, so each byte adds a byte one pixel earlier that has already been
    /// reconstructed. Bytes in the first pixel stay unchanged, and each sbyte sum wraps modulo 256.
    /// </summary>
    protected internal void ReadSubLine(sbyte[] line)
    {
        int lbpp = JavaCast.ToInt(JMath.Ceil((bitsPerComponent * colors) / (double)8));

        for (int i = 0; i < line.Length; i++)
        {
            int leftpos = i - lbpp;
            if (leftpos >= 0)
            {
                line[i] += line[leftpos];
            }
        }
    }

    protected internal void ReadUpLine(sbyte[] line, sbyte[] previous)
    {
        if (previous == null)
        {
            return;
        }

        for (int i = 0; i < line.Length; i++)
        {
            line[i] += previous[i];
        }
    }

    /// <summary>
    /// Left and up are read as unsigned 0–255 and their sum is halved. For example, left 200 and up
    /// 101 add 150.
    /// </summary>
    protected internal void ReadAverageLine(sbyte[] line, sbyte[] previous)
    {
        int lbpp = JavaCast.ToInt(JMath.Ceil((bitsPerComponent * colors) / (double)8));

        for (int i = 0; i < line.Length; i++)
        {
            int left = 0;
            int up = 0;

            int leftpos = i - lbpp;
            if (leftpos >= 0)
            {
                left = (int)(line[leftpos] & 0x00FF);
            }

            if (previous != null)
            {
                up = (int)(previous[i] & 0x00FF);
            }

            line[i] += (sbyte)((left + up) / 2);
        }
    }

    protected internal void ReadPaethLine(sbyte[] line, sbyte[] previous)
    {
        int lbpp = JavaCast.ToInt(JMath.Ceil((bitsPerComponent * colors) / (double)8));

        for (int i = 0; i < line.Length; i++)
        {
            int left = 0, up = 0, upleft = 0;

            int leftpos = i - lbpp;
            if (leftpos >= 0)
            {
                left = (int)(line[leftpos] & 0x00FF);
            }

            if (previous != null)
            {
                up = (int)(previous[i] & 0x00FF);
            }

            if (leftpos >= 0 && previous != null)
            {
                upleft = (int)(previous[leftpos] & 0x00FF);
            }

            line[i] += (sbyte)Paeth(left, up, upleft);
        }
    }

    /// <summary>
    /// Computes p = left + up − upper-left and returns the neighbour nearest to p, preferring left
    /// and then up on ties. For example, 10, 20, 15 gives p = 15 with distances 5, 5 and 0, so 15
    /// is returned.
    /// </summary>
    protected internal int Paeth(int left, int up, int lu)
    {
        int pr, p, pup, plu;

        p = left + up - lu;
        pr = JMath.Abs(p - left);
        pup = JMath.Abs(p - up);
        plu = JMath.Abs(p - lu);

        if (pr <= pup && pr <= plu)
        {
            return left;
        }

        if (pup <= plu)
        {
            return up;
        }

        return lu;
    }

    public override bool Equals(object o)
    {
        return base.Equals(o);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
} //end of  class
