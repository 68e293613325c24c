using System;
using System.IO;
using RallaLix;

// Converts the HTML file named on the command line to a PDF written next to it.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: HtmlToPdf <file.html>");
    return 2;
}
string input = Path.GetFullPath(args[0]);
string output = Path.ChangeExtension(input, ".pdf");
File.WriteAllBytes(output, Pdf.HtmlToPdf(input));
Console.WriteLine(output);
return 0;
