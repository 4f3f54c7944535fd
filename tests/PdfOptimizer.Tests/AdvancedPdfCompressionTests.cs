/*
 * Tests AdvancedPdfCompression.CompressWithITextSharp against PDFs built on the fly. Each test
 * makes a three-page PDF with the same 200x200 colour image using the helper, writes the result
 * beside it as input + ".out.pdf", then reopens that output with PdfReader and inspects the image
 * XObjects on page 1. With grayscale on, the output must be smaller and hold DeviceGray JPEG
 * images. With it off, the images must stay DeviceRGB, and input that is not a PDF must return
 * false.
 */
using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfOptimizer.Helpers;
using SkiaSharp;
using Xunit;

namespace PdfOptimizer.Tests
{
    public class AdvancedPdfCompressionTests
    {
        // Birkaç sayfa metin ve her sayfada aynı renkli RGB görsel (Flate veya JPEG) içeren PDF üretir
        private static string RenkliPdfOlustur(bool jpeg)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            // Renkli gürültü: Flate ile küçülmez, gri JPEG ile küçülür
            byte[] rgba = new byte[200 * 200 * 4];
            // The fixed seed 1 gives the same noise on every run, so the size comparison is
            // repeatable.
            new Random(1).NextBytes(rgba);
            // In Rgba8888 every fourth byte, starting at index 3, is alpha; setting it to 255
            // matches the Opaque alpha type declared below.
            for (int i = 3; i < rgba.Length; i += 4)
                rgba[i] = 255;
            Image image;
            // Row stride 800 is 200 pixels times 4 bytes.
            using (SKImage skImage = SKImage.FromPixelCopy(new SKImageInfo(200, 200, SKColorType.Rgba8888, SKAlphaType.Opaque), rgba, 800))
            using (SKData data = jpeg ? skImage.Encode(SKEncodedImageFormat.Jpeg, 95) : skImage.Encode(SKEncodedImageFormat.Png, 100))
            {
                // PNG, iTextSharp'ta FlateDecode DeviceRGB görsel olur
                image = Image.GetInstance(data.ToArray());
            }

            using (FileStream output = new FileStream(path, FileMode.Create))
            {
                Document document = new Document();
                PdfWriter.GetInstance(document, output);
                document.Open();
                // Pages 1 to 3 give the three pages that the grayscale test asserts.
                for (int page = 1; page <= 3; page++)
                {
                    document.Add(new Paragraph($"Sayfa {page}: PDF Optimizer sıkıştırma denemesi."));
                    document.Add(image);
                    document.NewPage();
                }
                document.Close();
            }
            return path;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CompressWithITextSharp_Grayscale_WritesSmallerPdfWithGrayImage(bool jpeg)
        {
            string input = RenkliPdfOlustur(jpeg);
            string output = input + ".out.pdf";

            Assert.True(AdvancedPdfCompression.CompressWithITextSharp(input, output, convertToGrayscale: true));

            // The output must be strictly smaller than the input, not just equal.
            Assert.True(new FileInfo(output).Length < new FileInfo(input).Length);
            PdfReader reader = new PdfReader(output);
            Assert.Equal(3, reader.NumberOfPages);
            // If page 1 has no Resources or XObject dictionary, this chain throws and the test
            // fails.
            PdfDictionary xobjects = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            Assert.NotEmpty(xobjects.Keys);
            foreach (PdfName name in xobjects.Keys)
            {
                // GetPdfObject resolves the indirect reference to the image's stream dictionary.
                PdfDictionary imageDict = (PdfDictionary)PdfReader.GetPdfObject(xobjects.Get(name));
                Assert.Equal(PdfName.Devicegray, imageDict.GetAsName(PdfName.Colorspace));
                // Both Flate (PNG) and JPEG input must come out DCT-encoded.
                Assert.Equal(PdfName.Dctdecode, imageDict.GetAsName(PdfName.Filter));
            }
            reader.Close();
        }

        [Fact]
        public void CompressWithITextSharp_WithoutGrayscale_KeepsColourImages()
        {
            string input = RenkliPdfOlustur(jpeg: true);
            string output = input + ".out.pdf";

            Assert.True(AdvancedPdfCompression.CompressWithITextSharp(input, output, convertToGrayscale: false));

            PdfReader reader = new PdfReader(output);
            PdfDictionary xobjects = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            Assert.NotEmpty(xobjects.Keys);
            foreach (PdfName name in xobjects.Keys)
            {
                PdfDictionary imageDict = (PdfDictionary)PdfReader.GetPdfObject(xobjects.Get(name));
                // Only the colour space is checked here, not the filter or the file size.
                Assert.Equal(PdfName.Devicergb, imageDict.GetAsName(PdfName.Colorspace));
            }
            reader.Close();
        }

        [Fact]
        public void CompressWithITextSharp_NotAPdf_ReturnsFalse()
        {
            // GetTempFileName creates the file, and the next line overwrites it with text that has
            // no PDF header; the call must return false rather than throw.
            string input = Path.GetTempFileName();
            File.WriteAllText(input, "bu bir PDF değil");

            Assert.False(AdvancedPdfCompression.CompressWithITextSharp(input, input + ".out.pdf", convertToGrayscale: true));
        }
    }
}
