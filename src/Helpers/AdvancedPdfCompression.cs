using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf;
using SkiaSharp;

namespace PdfOptimizer.Helpers
{
    /// <summary>
    /// iTextSharp ile gelişmiş PDF sıkıştırma işlemlerini yapan helper sınıfı
    /// </summary>
    public static class AdvancedPdfCompression
    {
        // Gri tonlamalı JPEG kalitesi
        private const int JPEG_QUALITY = 60;

        /// <summary>
        /// PDF'yi tam sıkıştırma ile yeniden yazar; convertToGrayscale ise görselleri gri tonlamalı JPEG yapar
        /// Çıktı yazılırsa true, herhangi bir hatada false döner
        /// </summary>
        public static bool CompressWithITextSharp(string inputPath, string outputPath, bool convertToGrayscale)
        {
            PdfReader reader = null;
            try
            {
                reader = new PdfReader(inputPath);

                if (convertToGrayscale)
                {
                    // Birden fazla sayfada kullanılan görsel yalnızca bir kez dönüştürülür
                    HashSet<PrStream> islenenler = new HashSet<PrStream>(ReferenceEqualityComparer.Instance);
                    for (int i = 1; i <= reader.NumberOfPages; i++)
                    {
                        PdfDictionary xobjects = reader.GetPageN(i).GetAsDict(PdfName.Resources)?.GetAsDict(PdfName.Xobject);
                        if (xobjects == null)
                            continue;

                        foreach (PdfName name in xobjects.Keys)
                        {
                            if (PdfReader.GetPdfObject(xobjects.Get(name)) is PrStream stream && islenenler.Add(stream))
                            {
                                GriTonlamayaCevir(stream);
                            }
                        }
                    }
                }

                // Sayfa içeriklerini en yüksek seviyede yeniden sıkıştır
                for (int i = 1; i <= reader.NumberOfPages; i++)
                {
                    reader.SetPageContent(i, reader.GetPageContent(i), PdfStream.BEST_COMPRESSION);
                }
                reader.RemoveUnusedObjects();

                // Nesne akışları (tam sıkıştırma) PDF 1.5 ile gelir
                using (FileStream output = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    PdfStamper stamper = new PdfStamper(reader, output, PdfWriter.VERSION_1_5);
                    stamper.Writer.CompressionLevel = PdfStream.BEST_COMPRESSION;
                    stamper.SetFullCompression();
                    stamper.Close();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                reader?.Close();
            }
        }

        /// <summary>
        /// 8 bit DeviceRGB/DeviceGray, DCTDecode/FlateDecode görseli gri tonlamalı JPEG olarak yeniden kodlar
        /// Maskeler, /Decode veya renk anahtarlı /Mask içeren görseller ve diğer renk uzayları olduğu gibi kalır
        /// </summary>
        private static void GriTonlamayaCevir(PrStream stream)
        {
            PdfName filter = stream.GetAsName(PdfName.Filter);
            PdfName colorSpace = stream.GetAsName(PdfName.Colorspace);
            PdfNumber bits = stream.GetAsNumber(PdfName.Bitspercomponent);

            if (!PdfName.Image.Equals(stream.GetAsName(PdfName.Subtype))
                || PdfBoolean.Pdftrue.Equals(stream.GetAsBoolean(PdfName.Imagemask))
                || stream.Contains(PdfName.Decode)
                || stream.GetAsArray(PdfName.Mask) != null
                || bits == null || bits.IntValue != 8
                || !(PdfName.Devicergb.Equals(colorSpace) || PdfName.Devicegray.Equals(colorSpace))
                || !(PdfName.Dctdecode.Equals(filter) || PdfName.Flatedecode.Equals(filter)))
            {
                return;
            }

            int width = stream.GetAsNumber(PdfName.Width).IntValue;
            int height = stream.GetAsNumber(PdfName.Height).IntValue;
            byte[] gray;
            int rowBytes;

            if (PdfName.Dctdecode.Equals(filter))
            {
                // JPEG baytları olduğu gibi alınıp Skia ile çözülür
                using (SKBitmap bitmap = SKBitmap.Decode(PdfReader.GetStreamBytesRaw(stream)))
                using (SKBitmap grayBitmap = bitmap.Copy(SKColorType.Gray8))
                {
                    width = grayBitmap.Width;
                    height = grayBitmap.Height;
                    gray = grayBitmap.Bytes;
                    rowBytes = grayBitmap.RowBytes;
                }
            }
            else
            {
                // Flate verisi çözülmüş ham pikseller (satır başına genişlik x bileşen sayısı)
                byte[] pixels = PdfReader.GetStreamBytes(stream);
                int components = PdfName.Devicergb.Equals(colorSpace) ? 3 : 1;
                gray = new byte[width * height];
                for (int i = 0; i < gray.Length; i++)
                {
                    int p = i * components;
                    gray[i] = components == 1
                        ? pixels[p]
                        : (byte)((pixels[p] * 299 + pixels[p + 1] * 587 + pixels[p + 2] * 114) / 1000);
                }
                rowBytes = width;
            }

            SKImageInfo info = new SKImageInfo(width, height, SKColorType.Gray8, SKAlphaType.Opaque);
            using (SKImage image = SKImage.FromPixelCopy(info, gray, rowBytes))
            using (SKData jpeg = image.Encode(SKEncodedImageFormat.Jpeg, JPEG_QUALITY))
            {
                stream.SetData(jpeg.ToArray(), false);
            }

            stream.Put(PdfName.Filter, PdfName.Dctdecode);
            stream.Put(PdfName.Colorspace, PdfName.Devicegray);
            stream.Remove(PdfName.Decodeparms);
        }
    }
}
