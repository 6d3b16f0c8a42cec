/*
 * Builds throwaway test inputs: a uniquely named temp folder, a PNG of random pixels at a given
 * path, and a file's MD5 as hex for comparing contents.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;

namespace UploadImg.Tests
{
    /// <summary>Test data made on the spot: folders, photos of random pixels, MD5s.</summary>
    public static class TestFiles
    {
        /// <summary>
        /// Shared across calls, so successive photos get different pixels.
        /// </summary>
        private static readonly Random random = new Random();

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits without dashes, so each call names a fresh
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "UploadImgTest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Photo(string path, int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            {
                // Each pixel gets independent red, green and blue values from 0 to 255, fully
                // opaque.
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        public static string Md5(string path)
        {
            // BitConverter gives pairs like "AB-CD"; removing dashes leaves 32 uppercase hex
            // characters.
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
        }
    }
}
