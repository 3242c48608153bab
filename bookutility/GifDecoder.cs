/*
 * Decodes a GIF with StbImageSharp into RGBA bytes and packs them into a WriteableBitmap; any
 * other stream gives null.
 */
using System.IO;
using System.Windows.Media.Imaging;
using StbImageSharp;

namespace bookutility
{
    // GIF封面解码：WP7的BitmapImage不能显示GIF，解码成WriteableBitmap
    public static class GifDecoder
    {
        // 不是GIF时返回null，流的位置不变
        public static WriteableBitmap ToBitmap(Stream stream)
        {
            long pos = stream.Position;
            byte[] head = new byte[6];
            int n = stream.Read(head, 0, head.Length);
            stream.Position = pos;
            if (6 != n || 'G' != head[0] || 'I' != head[1] || 'F' != head[2] || '8' != head[3])
                return null;

            ImageResult image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            WriteableBitmap bmp = new WriteableBitmap(image.Width, image.Height);
            int[] pixels = bmp.Pixels;
            byte[] d = image.Data;
            for (int i = 0; i < pixels.Length; i++)
            {
                // RGBA bytes 10,20,30,255 become the ARGB int 0xFF0A141E.
                pixels[i] = (d[4 * i + 3] << 24) | (d[4 * i] << 16) | (d[4 * i + 1] << 8) | d[4 * i + 2];
            }
            return bmp;
        }
    }
}
