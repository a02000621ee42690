/*
 * Reads the reply file named first as both an ErrorResponse and a ResponseParams, prints every
 * public field of each by reflection, then signs the second argument with the third as key.
 */
using System;
using System.Xml;
using Obsaza.Utility;

// Usage: Obsaza.Example.exe <reply.xml> <text> <key>
class Program
{
    static void Main(string[] args)
    {
        var error = new ErrorResponse();
        using (var reader = XmlReader.Create(args[0])) error.Parse(reader);
        var reply = new ResponseParams();
        // A new reader is needed because an XmlReader reads forward only.
        using (var reader = XmlReader.Create(args[0])) reply.Parse(reader);

        foreach (var field in typeof(ErrorResponse).GetFields())
            Console.WriteLine("ErrorResponse." + field.Name + ": " + field.GetValue(error));
        foreach (var field in typeof(ResponseParams).GetFields())
            Console.WriteLine("ResponseParams." + field.Name + ": " + field.GetValue(reply));
        Console.WriteLine("Signature: " + Crypto.doHMacSH1(args[1], args[2]));
    }
}
