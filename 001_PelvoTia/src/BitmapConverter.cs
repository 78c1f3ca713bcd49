using System;
using System.IO;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Turns base64 rows of 16-bit pixels into a complete 24-bit BMP file in memory. Pixels outside
    /// the picture get the platform background colour, because 24-bit pixels have no alpha.
    /// </summary>
    public static class BitmapConverter
    {
        // True Color bitmap file information
        private static int bitsPerPixel = 24;       // bitmap is 24 Bit
        private static int headerLength = 54;       // bitmap header with 40 Byte core data
        private static int bytesPerPixel = bitsPerPixel/8;

        /// <summary>
        /// Reads rows offset to offset+height-1 of the picture data. An aspectRatio above 0 only
        /// ever enlarges the canvas and pads it. Bad arguments throw before anything is allocated.
        /// </summary>
        public static byte[] GetBitmapFromBase64String(string s, int width, int height, int offset = 0, double aspectRatio = -1)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }
            if (width <= 0 || height <= 0 || offset < 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }
            // picture data must hold all rows read below
            long requiredLength = (2L * width + 2) / 3 * 4 * ((long)height + offset);
            // Each row is its own base64 block of 2*width bytes, padded to whole groups of 4
            // characters. Width 100 gives 200 bytes and 268 characters, so height 50 with offset
            // 10 needs 16080 characters.
            if (requiredLength > s.Length)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            // make Canvas aspect ratio fit (if > 0)
            int fittedWidth = BitmapConverter.fittedWidth(aspectRatio, width, height);
            int fittedHeight = BitmapConverter.fittedHeight(aspectRatio, width, height);

            long fileSize = headerLength + ((bitsPerPixel * (long)fittedWidth + 31) / 32 * 4) * fittedHeight;
            // This long value is what the int expression below computes, so rejecting it above
            // int.MaxValue keeps the allocation from overflowing.
            if (fittedWidth <= 0 || fittedHeight <= 0 || fileSize > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            // file size = header length + row length (in bytes) * height
            byte[] bmpBytes = new byte[headerLength + rowLength(fittedWidth) * fittedHeight];

            // create BMP header in memory stream
            using (MemoryStream ms = new MemoryStream(bmpBytes))
            {
                // use binary writer for bitmap file
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // BinaryWriter writes these ASCII chars as one byte each, which gives the
                    // two-byte signature.
                    writer.Write(new char[] { 'B', 'M' });                  // magic beans
                    writer.Write(bmpBytes.Length);                          // file size INT32
                    writer.Write((int)0);                                   // reserved INT32
                    // 54 = 14-byte file header + 40-byte info header, so pixel data starts right
                    // after the headers.
                    writer.Write(headerLength);                             // data offset INT32
                    writer.Write(headerLength - 14);                        // bitmap info header size INT32
                    writer.Write(fittedWidth);                                  // INT32
                    // A positive height makes the BMP bottom-up: the first row written is the
                    // bottom row of the image.
                    writer.Write(fittedHeight);                                 // INT32
                    writer.Write((short)1);                                 // planes INT16
                    writer.Write((short)bitsPerPixel);                      // bits per pixel INT16
                    writer.Write((int)0);                                   // compression INT32
                    writer.Write(rowLength(fittedWidth) * fittedHeight);  // data size INT32
                    writer.Write((int)0);                                   // xpels per meter INT32
                    writer.Write((int)0);                                   // ypels per meter INT32
                    writer.Write((int)0);                                   // color indices INT32
                    writer.Write((int)0);                                   // color map entries INT32

                    // pixel data transfer
                    int rowOffset = (2 * width + 2) / 3 * 4;

                    // Because rows go bottom-up, the extra canvas rows are written first and end
                    // up below the picture.
                    for (int y = height; y < fittedHeight; y++)
                    {
                        for (int x = 0; x < fittedWidth; x++)
                        {
                            // write invisible
                            writeTransparentPixel(writer);
                        }
                        for (int x = fittedWidth * bytesPerPixel; x < rowLength(fittedWidth); x++)
                        {
                            writer.Write((byte)0x00);
                        }
                    }
                    for (int y = 1; y <= height; y++)
                    {
                        // y = 1 takes the last picture row first, as bottom-up order needs. Each
                        // row decodes on its own, which is why the stride is rounded to 4
                        // characters.
                        byte[] bytes = Convert.FromBase64String(s.Substring(rowOffset * (height + offset - y), rowOffset));
                        for (int x = 0; x < width; x++)
                        {
                            // read data
                            int uint16 = bytes[2 * x] | (bytes[2 * x + 1] << 8);
                            // The pixel is little-endian, with red in the top 5 bits, green in the
                            // middle 6 and blue in the low 5.
                            int blue = (int)((uint16 & 0x001F)) << 3;
                            blue = blue | blue >> 2;
                            int green = ((uint16 & 0x07E0)) >> 5;
                            // Copies the top bits into the empty low bits, so 63 becomes 255
                            // rather than 252.
                            green = green << 2 | green >> 4;
                            int red = ((uint16 & 0xF800)) >> 11;
                            // 31 becomes 248 | 7 = 255, so full red stays full.
                            red = red << 3 | red >> 2;
                            // write it
                            writer.Write((byte)blue);
                            writer.Write((byte)green);
                            // A 24-bit BMP stores each pixel as blue, green, red, so red goes
                            // last.
                            writer.Write((byte)red);
                        }
                        // Pads to the right up to the widened canvas width.
                        for (int x = width; x < fittedWidth; x++)
                        {
                            // write invisible empty pixel
                            writeTransparentPixel(writer);
                        }
                        // fill data gaps
                        for (int x = fittedWidth * bytesPerPixel; x < rowLength(fittedWidth); x++)
                        {
                            // Here x counts bytes. With width 5 the 15 pixel bytes get one zero
                            // byte, filling the row to 16.
                            writer.Write((byte)0x00);
                        }
                    }
                }
            }
            return bmpBytes;
        }

        /// <summary>
        /// Row size in bytes, rounded up to a multiple of 4 as BMP requires. Width 5 gives
        /// (120+31)/32*4 = 16, and width 4 gives 12.
        /// </summary>
        private static int rowLength(int width)
        {
            // row width to 4 bytes
            return (((bitsPerPixel * width) + 31) / 32) * 4;
        }

        private static byte[] StringToByteArray(String hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = System.Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        // fit width/height to aspect ratio or return as is
        private static int fittedWidth(double aspectRatio, int oldWidth, int oldHeight)
        {
            // <= 0 : no change
            if (aspectRatio <= 0)
            {
                return oldWidth;
            }
            // else scale x
            int scaledX = (int)Math.Round(oldHeight * aspectRatio);
            // but let picture shrink not below result size
            if (oldWidth < scaledX)
            {
                // Only widens. At 3/2, an 80x60 picture becomes 90x60, and 100x100 becomes
                // 150x100.
                return scaledX;
            }
            return oldWidth;
        }
        private static int fittedHeight(double aspectRatio, int oldWidth, int oldHeight)
        {
            // <= 0 : no change
            if (aspectRatio <= 0)
            {
                return oldHeight;
            }
            // else scale y
            int scaledY = (int)Math.Round(oldWidth / aspectRatio);
            // but let picture shrink not below result size
            if (oldHeight < scaledY)
            {
                // Only heightens. At 3/2, 90x40 becomes 90x60.
                return scaledY;
            }
            return oldHeight;
        }

        private static void writeTransparentPixel(BinaryWriter writer)
        {
            // background color depends on platform :(
            Color colorTL;
            // Off iOS, Application.Current must exist and hold a Color under "LDbackground",
            // otherwise the lookup or the cast throws.
            if (Device.RuntimePlatform == "iOS")
            {
                colorTL = Color.White;
            }
            else
            {
                colorTL = (Color)Application.Current.Resources["LDbackground"];
            }
            // colors from application
            writer.Write((byte)(colorTL.B * 0xFF));
            // Color channels are doubles from 0 to 1. The cast truncates, so 0.5 gives 127.
            writer.Write((byte)(colorTL.G * 0xFF));
            writer.Write((byte)(colorTL.R * 0xFF));
        }

        public static ImageSource GetImageSourceFromBase64String(string s, int width, int height, int offset = 0)
        {
                // The factory runs each time the image is loaded, so the bitmap is rebuilt then.
                // Bad arguments throw at load time, not here.
                return ImageSource.FromStream(
                () => new MemoryStream(BitmapConverter.GetBitmapFromBase64String(s, width, height, offset)));
        }

        public static ImageSource GetImageSourceFromBase64String_3to2(string s, int width, int height, int offset = 0)
        {
            // Widens the canvas to at least 3:2 with background pixels.
            return ImageSource.FromStream(
                () => new MemoryStream(BitmapConverter.GetBitmapFromBase64String(s, width, height, offset, (double)3 / 2)));
        }
    }
}
