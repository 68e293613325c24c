/*
 * Provides a byte window over an array, from start to end, with a read cursor pos. Readers can
 * take single bytes or blocks, and can peek, skip, rewind, or cut off what has been read. Streams
 * built from an array start out decoded. In subclasses that leave decoded false, each accessor
 * runs Decode first. Equality and hashing compare the content of the stream at the end of the
 * parent chain.
 */
using baa;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Parser.Stream;


//Stream Object
//A stream object, like a string object, is a sequence of bytes.
//Synopsis
//streamdictionary
//stream
//...sequence of bytes... {not hex encoded}
//endstream

//Remark: shall be an indirect object


public class Stream
{
    protected internal Stream parent;
    protected internal sbyte[] bytes;
    public int pos;
    public int start;
    public int end;
    public int length;
    public Dict dict;
    public bool decoded;

    public Stream()
    {
    }

    public Stream(sbyte[] arrayBuffer) : this(arrayBuffer, 0, arrayBuffer != null ? (int)arrayBuffer.Length : 0, null)
    {
    }

    /// <summary>
    /// A negative length means the rest of the array from start; for example, 100 bytes with start
    /// 20 gives length 80 and end 100. The array is stored, not copied.
    /// </summary>
    public Stream(sbyte[] arrayBuffer, int start, int length, Dict dict)
    {
        if (length < 0)
        {
            this.length = arrayBuffer.Length - start;
        }
        else
        {
            this.length = length;
        }
        this.bytes = arrayBuffer;
        this.start = start;
        pos = this.start;
        end = start + this.length;
        this.dict = dict;
        decoded = true;
    }

    /// <summary>
    /// Returns up to length bytes from the cursor, clamped to end, and then moves the cursor back,
    /// so the read position is unchanged.
    /// </summary>
    public virtual sbyte[] Decode()
    {
        decoded = true;
        sbyte[] bytes = GetBytes(length);
        pos -= bytes.Length;
        return bytes;
    }


    public override string ToString()
    {
        return (decoded ? bgq.M() : bgq.wV()) + bgq.wv() + length.ToString();
    }

    public virtual int Length()
    {
        if (!decoded)
        {
            Decode();
        }
        return end - start;
    }

    public virtual int Remains()
    {
        if (!decoded)
        {
            Decode();
        }
        return end - pos;
    }

    /// <summary>
    /// Bytes come back unsigned, from 0 to 255, and the result is -1 once the cursor reaches end.
    /// </summary>
    public virtual int GetByte()
    {
        if (!decoded)
        {
            Decode();
        }
        if (pos >= end)
        {
            return -1;
        }
        return (0xFF & bytes[pos++]);
    }

    public virtual sbyte[] GetBytes(int length)
    {
        if (!decoded)
        {
            Decode();
        }
        // The count is clamped to this view's end, so a read never runs into the rest of the array.
        if (length > (end - pos))
        {
            length = end - pos;
        }
        sbyte[] b = new sbyte[length];
        JSystem.Arraycopy(bytes, pos, b, 0, length);
        pos += length;
        return b;
    }

    public virtual sbyte[] GetBytes()
    {
        if (!decoded)
        {
            Decode();
        }
        return PeekBytes(end - pos);
    }

    /// <summary>
    /// Follows parent links to the stream at the end of the chain and copies from its cursor to its
    /// end. The result is null if that stream has no array.
    /// </summary>
    public virtual sbyte[] GetRawBytes()
    {
        if (parent != null)
        {
            return parent.GetRawBytes();
        }

        if (bytes != null)
        {
            sbyte[] b = new sbyte[end - pos];
            JSystem.Arraycopy(bytes, pos, b, 0, end - pos);
            return b;
        }
        return null;
    }

    public virtual sbyte[] PeekBytes(int length)
    {
        if (!decoded)
        {
            Decode();
        }
        sbyte[] bytes = GetBytes(length);
        pos -= bytes.Length;
        return bytes;
    }

    public virtual void Skip()
    {
        if (!decoded)
        {
            Decode();
        }
        pos++;
    }

    /// <summary>
    /// The cursor is not clamped. Past end, Remains goes negative and GetByte gives -1.
    /// </summary>
    public virtual void Skip(int n)
    {
        if (!decoded)
        {
            Decode();
        }
        pos += n;
    }

    public virtual void Reset()
    {
        if (!decoded)
        {
            Decode();
        }
        pos = start;
    }

    /// <summary>
    /// Drops everything before the cursor by copying the rest of the array, up to the array's own
    /// end, into a new array. For example, start 0, pos 10 and end 50 become start 0, pos 0 and end
    /// 40.
    /// </summary>
    public virtual void MoveStart()
    {
        if (!decoded)
        {
            Decode();
        }
        length -= pos - start;
        end -= pos;

        sbyte[] tmp = new sbyte[bytes.Length - pos];
        JSystem.Arraycopy(bytes, pos, tmp, 0, tmp.Length);
        bytes = tmp;
        pos = 0;
        start = 0;
    }

    /// <summary>
    /// start indexes the shared array directly, not relative to this stream's start or cursor, and
    /// the new stream refers to the same array.
    /// </summary>
    public virtual Stream MakeSubStream(int start, int length, Dict dict)
    {
        if (!decoded)
        {
            Decode();
        }
        return new Stream(bytes, start, length, dict);
    }

    public override bool Equals(object o)
    {
        if (o is Stream)
        {
            Stream s = (Stream)o;
            Stream me = this;
            while (me.parent != null)
            {
                me = me.parent;
            }
            while (s.parent != null)
            {
                s = s.parent;
            }
            if (me.length != s.length)
            {
                return false;
            }
            for (int i = 0; i < me.length; i++)
            {
                if (me.bytes[me.start + i] != s.bytes[s.start + i])
                {
                    return false;
                }
            }
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Hashes the same root content that Equals compares, starting from the length and folding in
    /// each byte as h = 31h + b, so equal streams hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        Stream me = this;
        while (me.parent != null)
        {
            me = me.parent;
        }
        int h = me.length;
        for (int i = 0; i < me.length; i++)
        {
            h = 31 * h + me.bytes[me.start + i];
        }
        return h;
    }
} //end of  class
