/*
 * Represents a PDF name as the raw bytes of its text, type code 4. Equality and hashing work on
 * those bytes, while GetName and ToString give a readable form that escapes non-Latin characters
 * and replaces spaces and slashes with PdfTokens.NAMEPREFIX and PdfTokens.NAMESEP.
 */
using System;

namespace RallaLix.Engine.Pdf.Parser.Obj;

public sealed class Name : PdfObject
{
    private readonly sbyte[] name;

    private int hashCode;

    public override string ToString()
    {
        return PdfTokens.SLASH + GetName();
    }

    /// <summary>
    /// Copies the array, so later changes by the caller do not affect the name; a null array gives
    /// an empty name.
    /// </summary>
    public Name(sbyte[] bytes)
    {
        if (bytes != null)
        {
            name = new sbyte[bytes.Length];
            RallaLix.Java.Lang.JSystem.Arraycopy((object)bytes, 0, (object)name, 0, bytes.Length);
        }
        else
        {
            name = new sbyte[0];
        }
    }

    public Name(string str)
    {
        sbyte[] bytes = null;
        try
        {
            bytes = PdfTokens.StringToByte(str);
        }
        catch (RallaLix.Java.Io.UnsupportedEncodingException)
        {
        }
        name = bytes;
    }

    public string GetName()
    {
        return RallaLix.Engine.Util.Commons.ReplaceString(RallaLix.Engine.Util.Commons.ReplaceString(RallaLix.Engine.Util.Commons.EscapeNonLatin(DecodeByteChar(name)), PdfTokens.SPACE, PdfTokens.NAMEPREFIX),
            PdfTokens.SLASH, PdfTokens.NAMESEP);
    }

    public override bool Equals(object? object_)
    {
        if (this == object_)
        {
            return true;
        }

        if (object_ == null || RallaLix.Java.Lang.JObject.GetType(this) != RallaLix.Java.Lang.JObject.GetType(object_))
        {
            return false;
        }

        return RallaLix.Java.Util.Arrays.Equals<sbyte>(this.name, ((Name)object_).name);
    }

    public override int GetHashCode()
    {
        if (hashCode == 0)
        {
            // Computed from the bytes read as ISO-8859-1 text and cached; a hash of 0 is
            // recomputed on each call.
            hashCode = RallaLix.Java.Lang.JObject.HashCodeOf(RallaLix.Java.Lang.JString.NewString(name, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
        }

        return hashCode;
    }

    /// <summary>
    /// Widens each signed byte straight to a char; EncodeByteChar keeps only the low 8 bits of each
    /// char on the way back.
    /// </summary>
    public static string DecodeByteChar(sbyte[] bytes)
    {
        char[] ch = new char[bytes.Length];
        for (int i = 0; i < bytes.Length; i++)
        {
            ch[i] = (char)bytes[i];
        }
        return new string(ch);
    }

    public static sbyte[] EncodeByteChar(string string_)
    {
        int len = string_.Length;
        sbyte[] bytes = new sbyte[len];
        for (int i = 0; i < len; i++)
        {
            bytes[i] = (sbyte)string_[i];
        }
        return bytes;
    }

    public override int GetType()
    {
        return 4;
    }
}
