using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Svg.Parser;

/// <summary>
/// A list of numbers read from an SVG attribute such as points, viewBox, stroke-dasharray or the
/// arguments of a transform step.
/// </summary>
public class Numbers
{
    public ArrayList<float?> numbers;

    /// <summary>The same numbers as an array.</summary>
    public float[] numberArray;

    public Numbers(ArrayList<float?> numbers)
    {
        this.numbers = numbers;
        numberArray = new float[numbers.Size()];
        for (int i = 0; i < numberArray.Length; i++)
        {
            numberArray[i] = numbers.Get(i).Value;
        }
    }

    public virtual float? GetNumber(int index)
    {
        return numbers.Get(index);
    }

    /// <summary>
    /// Reads the numbers of a list separated by white space or commas. A sign or a second decimal
    /// point also starts a new number, so "1-2.5.5" gives 1, -2.5 and 0.5. Reading stops at the
    /// first character that cannot belong to a number.
    /// </summary>
    public static Numbers ParseNumbers(string s)
    {
        ArrayList<float?> list = new ArrayList<float?>();
        int n = s == null ? 0 : JString.Length(s);
        int i = 0;
        while (i < n)
        {
            char c = JString.CharAt(s, i);
            if (c == ',' || JCharacter.IsWhitespace(c))
            {
                i++;
                continue;
            }
            int start = i;
            if (c == '+' || c == '-')
            {
                i++;
            }
            bool digits = false;
            bool dot = false;
            while (i < n)
            {
                c = JString.CharAt(s, i);
                if (c >= '0' && c <= '9')
                {
                    digits = true;
                }
                else if (c == '.' && !dot)
                {
                    dot = true;
                }
                else
                {
                    break;
                }
                i++;
            }
            if (!digits)
            {
                break;
            }
            if (i < n && (JString.CharAt(s, i) == 'e' || JString.CharAt(s, i) == 'E'))
            {
                int e = i + 1;
                if (e < n && (JString.CharAt(s, e) == '+' || JString.CharAt(s, e) == '-'))
                {
                    e++;
                }
                if (e < n && JString.CharAt(s, e) >= '0' && JString.CharAt(s, e) <= '9')
                {
                    while (e < n && JString.CharAt(s, e) >= '0' && JString.CharAt(s, e) <= '9')
                    {
                        e++;
                    }
                    i = e;
                }
            }
            list.Add(JFloat.ParseFloat(JString.Substring(s, start, i)));
        }
        return new Numbers(list);
    }
}
