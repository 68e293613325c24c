/*
 * Holds raw ICC profile bytes of at least 128 bytes, taking and handing out copies. It reports a
 * component count from the four-character colour space signature at offset 16.
 */
using System;
using System.Text;

namespace RallaLix.Awt;

public class ICC_Profile
{
    private readonly byte[] profileData;

    private ICC_Profile(byte[] data) => profileData = data;

    /// <summary>
    /// The byte and sbyte arrays are reinterpreted through object, which the runtime allows for
    /// same-size element types.
    /// </summary>
    public static ICC_Profile GetInstance(sbyte[] data) => GetInstance((byte[])(object)data);

    public static ICC_Profile GetInstance(byte[] data)
    {
        if (data == null || data.Length < 128)
        {
            throw new ArgumentException("Invalid ICC profile data");
        }
        return new ICC_Profile((byte[])data.Clone());
    }

    public sbyte[] GetData() => (sbyte[])(object)(byte[])profileData.Clone();

    public int GetNumComponents()
    {
        string colorSpace = Encoding.ASCII.GetString(profileData, 16, 4);
        // Any unlisted signature, such as RGB, counts as three components.
        return colorSpace switch
        {
            "GRAY" => 1,
            "CMYK" => 4,
            "CMY " => 3,
            _ => 3
        };
    }
}
