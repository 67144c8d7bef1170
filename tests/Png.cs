using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace PepsimanSurvivor.Tests
{
    // PNG files for the icon tests and pixels of the host's screenshots.
    public static class Png
    {
        public static byte[] Solid(int w, int h, byte r, byte g, byte b)
        {
            var px = new byte[w * h * 4];
            for (int i = 0; i < px.Length; i += 4) { px[i] = r; px[i + 1] = g; px[i + 2] = b; px[i + 3] = 255; }
            var s = new MemoryStream();
            new ImageWriter().WritePng(px, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, s);
            return s.ToArray();
        }

        public static ImageResult Load(string path) =>
            ImageResult.FromMemory(File.ReadAllBytes(path), StbImageSharp.ColorComponents.RedGreenBlueAlpha);

        // The pixel at x, y counted from the top left, as r, g, b.
        public static (int r, int g, int b) At(this ImageResult img, int x, int y)
        {
            int i = (y * img.Width + x) * 4;
            return (img.Data[i], img.Data[i + 1], img.Data[i + 2]);
        }
    }
}
