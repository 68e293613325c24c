/*
 * Turns a string of SVG transform functions into one AffineTransform, reading them from left to
 * right. ParseTransform takes one function at a time, up to its closing parenthesis. It picks a
 * branch by matching the front of the string against the prefixes returned by baa.bgq, and reads
 * the numbers between the prefix and the parenthesis with Numbers.ParseNumbers. From those it
 * builds a small transform and concatenates it onto the running result. The only state carried
 * from one pass to the next is the string itself, which gets shorter on each pass.
 */
namespace RallaLix.Engine.Svg.Parser
{
    using RallaLix.Awt;
    using RallaLix.Java.Lang;

    /** A factory for converting "transform" strings into AffineTransforms.
	* These transform strings are to appear in SVG files.
	*
	* For more information, see the specification at http://www.w3.org/TR/SVG/
	*
	* @see java.awt.AffineTransform
	*/
    public class Transform
    {
        /** Parses a string and returns the a corresponding AffineTransform.
		* Should only be called for strings consisting entirely of transform
		* data. This method will return the identity (i.e. not changing
		* anything) on failure.
		*
		* Never returns null.
		* @param s possibly null string to parse
		* @return an AffineTransform object from the given parameters
		*/
        public static AffineTransform ParseTransform(string s)
        {
            // Starts as the identity, so null input, input with no closing parenthesis, and
            // segments that match no prefix all leave it unchanged.
            var transform = new AffineTransform();
            if (s == null)
            {
                return transform;
            }

            int closedBrace;
            do
            {
                s = JString.Trim(s);
                // The first ')' ends the current function. Without one nothing more can be parsed,
                // so the result built so far is returned.
                closedBrace = JString.IndexOf(s, ')');
                if (closedBrace < 0)
                {
                    return transform;
                }

                if (JString.StartsWith(s, baa.bgq.kD()))
                {
                    // The substring runs from just past the prefix up to, but not including, the
                    // ')', so only the argument text reaches the number parser.
                    Numbers matrix =
                        Numbers.ParseNumbers(JString.Substring(s, JString.Length(baa.bgq.kD()), closedBrace));
                    // Any count other than exactly six values skips this function entirely rather
                    // than building a partial matrix.
                    if (matrix.numbers.Size() == 6)
                    {
                        var sMatrix = new AffineTransform(new[]
                                                              {
                                                                  matrix.numberArray[0], matrix.numberArray[1],
                                                                  matrix.numberArray[2], matrix.numberArray[3],
                                                                  matrix.numberArray[4], matrix.numberArray[5]
                                                              });

                        // Concatenate multiplies on the right, as in java.awt, so functions
                        // written later act on points first and the written order of the functions
                        // is kept.
                        transform.Concatenate(sMatrix);
                    }
                }
                else if (JString.StartsWith(s, baa.bgq.kd()))
                {
                    Numbers translate =
                        Numbers.ParseNumbers(JString.Substring(s, JString.Length(baa.bgq.kd()), closedBrace));
                    if (translate.numbers.Size() > 0)
                    {
                        float tx = translate.numberArray[0];
                        // With a single value the move is along x only, because ty stays 0.
                        float ty = 0;
                        if (translate.numbers.Size() > 1)
                        {
                            ty = translate.numberArray[1];
                        }

                        var temp = new AffineTransform();
                        temp.SetToTranslation(tx, ty);
                        transform.Concatenate(temp);
                    }
                }
                else if (JString.StartsWith(s, baa.bgq.kE()))
                {
                    Numbers scale =
                        Numbers.ParseNumbers(JString.Substring(s, JString.Length(baa.bgq.kE()), closedBrace));
                    if (scale.numbers.Size() > 0)
                    {
                        float sx = scale.numberArray[0];
                        // sx and sy are both set to sx if needed
                        float sy = sx;
                        if (scale.numbers.Size() > 1)
                        {
                            sy = scale.numberArray[1];
                        }

                        var temp = new AffineTransform();
                        temp.SetToScale(sx, sy);
                        transform.Concatenate(temp);
                    }
                }
                else if (JString.StartsWith(s, baa.bgq.ke()))
                {
                    Numbers rotate =
                        Numbers.ParseNumbers(JString.Substring(s, JString.Length(baa.bgq.ke()), closedBrace));
                    if (rotate.numbers.Size() > 0)
                    {
                        float theta = rotate.numberArray[0];
                        // The angle is read in degrees and converted to radians before its tangent
                        // is taken.
                        theta = (float)JMath.ToRadians(theta);
                        var temp = new AffineTransform();
                        // Shears x by tan(theta). At 45 degrees the factor is 1, so a point (x, y)
                        // maps to (x + y, y).
                        temp.SetToShear((float)JMath.Tan(theta), 0);
                        transform.Concatenate(temp);
                    }
                }
                else if (JString.StartsWith(s, baa.bgq.kF()))
                {
                    Numbers skew =
                        Numbers.ParseNumbers(JString.Substring(s, JString.Length(baa.bgq.kF()), closedBrace));
                    if (skew.numbers.Size() > 0)
                    {
                        float theta = skew.numberArray[0];
                        theta = (float)JMath.ToRadians(theta);
                        var temp = new AffineTransform();
                        // Shears y by tan(theta), mirroring the branch above. At 45 degrees a
                        // point (x, y) maps to (x, y + x).
                        temp.SetToShear(0, (float)JMath.Tan(theta));
                        transform.Concatenate(temp);
                    }
                }
                else if (JString.StartsWith(s, baa.bgq.kf()))
                {
                    Numbers rotate =
                        Numbers.ParseNumbers(JString.Substring(s, JString.Length(baa.bgq.kf()), closedBrace));
                    if (rotate.numbers.Size() > 0)
                    {
                        float theta = rotate.numberArray[0];
                        theta = (float)JMath.ToRadians(theta);
                        float cx = 0;
                        float cy = 0;
                        // The centre is used only when both of its coordinates follow the angle.
                        // With exactly two values the second is ignored and the rotation is about
                        // the origin.
                        if (rotate.numbers.Size() > 2)
                        {
                            cx = rotate.numberArray[1];
                            cy = rotate.numberArray[2];
                        }

                        if ((cx != 0) || (cy != 0))
                        {
                            var tx = new AffineTransform();
                            tx.SetToTranslation(cx, cy);
                            var temp2 = new AffineTransform();
                            temp2.SetToRotation(theta);
                            var tx2 = new AffineTransform();
                            tx2.SetToTranslation(-cx, -cy);
                            // Builds T(cx, cy) · R · T(-cx, -cy): each point is moved so the
                            // centre sits at the origin, rotated, then moved back. For 90 degrees
                            // about (10, 0), the point (20, 0) goes to (10, 0), then to (0, 10),
                            // then to (10, 10).
                            tx.Concatenate(temp2);
                            tx.Concatenate(tx2);
                            transform.Concatenate(tx);
                        }
                        else
                        {
                            var temp = new AffineTransform();
                            temp.SetToRotation(theta);
                            transform.Concatenate(temp);
                        }
                    }
                }

                // Drops the function just handled, including its ')'. This runs even when no
                // prefix matched, so an unknown function is skipped and does not stop the parse.
                s = JString.Substring(s, closedBrace + 1);
                s = JString.Trim(s);
                // Parsing stops when the trimmed remainder equals the value returned by
                // baa.bgq.M().
                if (JString.Equals(baa.bgq.M(), s))
                {
                    break;
                }

                // we have a comma like separator
                if (JString.StartsWith(s, baa.bgq.Cn()))
                {
                    // Removes exactly one character and then trims again, so whitespace on either
                    // side of the separator is accepted.
                    s = JString.Substring(s, 1);
                    s = JString.Trim(s);
                }

                // The loop goes on only while another ')' remains. If none does, any trailing text
                // is ignored and the transform built so far is returned.
                closedBrace = JString.IndexOf(s, ')');
            }
            while (closedBrace >= 0);

            return transform;
        }
    }
}
