/*
 * Reads each image file named on the command line through one shared BarcodeXpress reader and
 * prints one line per barcode it finds, or a no-barcode line. With no arguments it prints usage
 * and returns 1.
 */
using System;
using System.IO;
using Drarivan.BarcodeXpressSdk;

// Reads the barcodes of each image file named on the command line.
if (args.Length == 0)
{
    Console.Error.WriteLine("usage: ReadBarcodes <image file>...");
    return 1;
}
using (BarcodeXpress barcodeXpress = new BarcodeXpress())
{
    foreach (string file in args)
    {
        Result[] results;
        using (FileStream stream = File.OpenRead(file))
        {
            // The stream is closed as soon as Analyze returns, before any result is printed.
            results = barcodeXpress.reader.Analyze(stream);
        }
        if (results.Length == 0)
        {
            Console.WriteLine($"{file}: no barcode found");
        }
        foreach (Result result in results)
        {
            Console.WriteLine($"{file}: {result.BarcodeName} \"{result.BarcodeValue}\" at {result.Area}, confidence {result.Confidence}");
        }
    }
}
return 0;
