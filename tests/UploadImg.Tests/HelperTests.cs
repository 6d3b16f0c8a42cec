using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using UploadImg.Mode;
using Xunit;

namespace UploadImg.Tests
{
    public class HelperTests
    {
        private readonly string dir = TestFiles.NewFolder();

        private string Filled(string name, int width, int height, Color color)
        {
            string path = Path.Combine(dir, name);
            using (var bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(color);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        private static Color Pixel(string path, int x, int y)
        {
            using (var bitmap = new Bitmap(path)) return bitmap.GetPixel(x, y);
        }

        [Fact]
        public void DrawWaterImage_DrawsAtSouthEastOnly_AngleDrawsNothing_MissingSourceFails()
        {
            string photo = Filled("photo.png", 200, 100, Color.White);
            var marks = new List<WaterMarkImgInfo> { new WaterMarkImgInfo { watermarkImgLocalPath = Filled("mark.png", 40, 20, Color.Red), watermarkImgLocation = "se" } };
            string drawn = Path.Combine(dir, "drawn.png"), turned = Path.Combine(dir, "turned.png");

            Assert.True(WaterMarkHelper.DrawWaterImage(drawn, photo, marks));
            Assert.Equal(Color.Red.ToArgb(), Pixel(drawn, 190, 90).ToArgb());
            Assert.Equal(Color.White.ToArgb(), Pixel(drawn, 5, 5).ToArgb());

            Assert.True(WaterMarkHelper.DrawWaterImage(turned, photo, marks, 1, 90));
            Assert.Equal(Color.White.ToArgb(), Pixel(turned, 190, 90).ToArgb());

            Assert.False(WaterMarkHelper.DrawWaterImage(drawn, Path.Combine(dir, "none.png"), marks));
        }

        [Theory]
        [InlineData("nw", true, 100, 50, 10, 20, 90, 45)]
        [InlineData("nw", false, 100, 50, 0, 0, 96, 48)]
        [InlineData("center", true, 100, 50, 165, 147, 90, 45)]
        [InlineData("center", false, 100, 50, 102, 176, 96, 48)]
        // south: a full-width banner, unless it would be taller than 35% of the photo
        [InlineData("south", true, 200, 20, 10, 280, 400, 40)]
        [InlineData("south", true, 100, 50, 165, 275, 90, 45)]
        [InlineData("south", false, 100, 50, 50, 300, 200, 100)]
        // a portrait photo's banner is at least 10% of its height
        [InlineData("south", false, 1000, 50, -250, 360, 800, 40)]
        public void GetRectangleByPosition_PlacesWatermark(string pos, bool landscape, int w, int h, int x, int y, int width, int height)
        {
            Rectangle big = landscape ? new Rectangle(10, 20, 400, 300) : new Rectangle(0, 0, 300, 400);
            Assert.Equal(new Rectangle(x, y, width, height), WaterMarkHelper.GetRectangleByPosition(big, new Rectangle(0, 0, w, h), pos));
        }

        private static Size SizeOf(string path)
        {
            using (var image = Image.FromFile(path)) return image.Size;
        }

        [Fact]
        public void CompressImage_CopiesSmallFile_HalvesLargerOne()
        {
            string small = Filled("small.png", 50, 50, Color.Blue), copy = Path.Combine(dir, "copy.png");
            Assert.True(VM_Main.CompressImage(small, copy));
            Assert.Equal(File.ReadAllBytes(small), File.ReadAllBytes(copy));

            string large = TestFiles.Photo(Path.Combine(dir, "large.png"), 400, 200), half = Path.Combine(dir, "half.jpg");
            Assert.True(VM_Main.CompressImage(large, half, 90, 100));
            Assert.Equal(new Size(200, 100), SizeOf(half));
        }

        [Fact]
        public void CompressImageTo1440Wide_KeepsAspect()
        {
            string photo = TestFiles.Photo(Path.Combine(dir, "wide.png"), 300, 100), wide = Path.Combine(dir, "wide.jpg");
            Assert.True(VM_Main.CompressImageTo1440Wide(photo, wide, 90, 1));
            Assert.Equal(new Size(1440, 480), SizeOf(wide));
        }

        /// <summary>A JPEG with an EXIF orientation tag (none when orientation is 0).</summary>
        private string JpegWithOrientation(int orientation)
        {
            var plain = new MemoryStream();
            using (var bitmap = new Bitmap(8, 4)) bitmap.Save(plain, ImageFormat.Jpeg);
            byte[] jpeg = plain.ToArray();
            string path = Path.Combine(dir, "o" + orientation + ".jpg");
            using (var file = File.Create(path))
            {
                file.Write(jpeg, 0, 2);
                if (orientation != 0)
                {
                    // APP1 "Exif": little-endian TIFF header, IFD0 with one SHORT entry 0x0112
                    byte[] app1 = { 0xFF, 0xE1, 0, 34, 0x45, 0x78, 0x69, 0x66, 0, 0, 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0,
                        1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0 };
                    file.Write(app1, 0, app1.Length);
                }
                file.Write(jpeg, 2, jpeg.Length - 2);
            }
            return path;
        }

        [Theory]
        [InlineData(6, RotateFlipType.Rotate90FlipNone, true)]
        [InlineData(8, RotateFlipType.Rotate270FlipNone, true)]
        [InlineData(3, RotateFlipType.Rotate180FlipNone, false)]
        [InlineData(0, RotateFlipType.RotateNoneFlipNone, false)]
        public void ReadRotateFlipType_FollowsExifOrientation(int orientation, RotateFlipType expected, bool expectedRotate)
        {
            bool isRotate;
            Assert.Equal(expected, CommonUtil.ReadRotateFlipType(JpegWithOrientation(orientation), out isRotate));
            Assert.Equal(expectedRotate, isRotate);
        }

        private string[] Make(params string[] names)
        {
            foreach (string name in names)
            {
                string path = Path.Combine(dir, name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "x");
            }
            return names;
        }

        private string[] Left()
        {
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(f => f.Substring(dir.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void DeleteDirectoryFiles_DeletesPhotosOnly_ReadOnlyToo()
        {
            Make("a.jpg", "b.JPEG", "c.png", "d.txt", "sub/e.jpg");
            File.SetAttributes(Path.Combine(dir, "c.png"), FileAttributes.ReadOnly);
            CommonUtil.DeleteDirectoryFiles(dir);
            Assert.Equal(new[] { "d.txt", "sub/e.jpg" }, Left());
        }

        [Fact]
        public void DeleteSubDirectoryFiles_EmptiesYearFoldersOnly()
        {
            Make("top.jpg", "2019/x.jpg", "2019/deep/y.png", "2019/z.txt", "abc/w.jpg");
            File.SetAttributes(Path.Combine(dir, "2019", "x.jpg"), FileAttributes.ReadOnly);
            CommonUtil.DeleteSubDirectoryFiles(dir);
            Assert.Equal(new[] { "2019/z.txt", "abc/w.jpg", "top.jpg" }, Left());
        }

        [Fact]
        public void TimeConversions()
        {
            // a stamp made from a local time reads back as that local time (the tests run in UTC+8)
            Assert.Equal("2020-01-01 08:00:00", CommonUtil.GetDateFromMs(CommonUtil.ConvertDateTimeInt("2020-01-01 08:00:00").ToString()));
            Assert.Equal("", CommonUtil.GetDateFromMs("abc"));
            Assert.Equal(1577836800000, CommonUtil.ConvertDateTimeInt("2020-01-01T00:00:00Z"));
            Assert.Equal(0, CommonUtil.ConvertDateTimeInt("not a date"));
            Assert.InRange(CommonUtil.ConvertDateTimeIntByNow() - System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -5000, 5000);
        }
    }
}
