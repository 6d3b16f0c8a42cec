/*
 * Stamps watermark images onto a photo and saves the result. DrawWaterImage loads the photo and
 * copies it onto a new bitmap. For each WaterMarkImgInfo it loads the mark image, asks
 * GetRectangleByPosition where to draw it and how large inside the padded photo area, and draws it
 * directly or, when opacity is not 100, through the alpha attributes from GetAlphaImgAttr.
 * WaterMarkImgInfo holds one mark's settings as strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace UploadImg.Mode
{
    public class WaterMarkHelper
    {
        /// <summary>
        /// 根据水印的指定位置 計算出 small 要放置的位置
        /// </summary>
        /// <param name="big"></param>
        /// <param name="small"></param>
        /// <param name="pos">
        /// 水印出现的位置 九宫格
        /// </param>
        /// <returns></returns>
        public static Rectangle GetRectangleByPosition(Rectangle big,Rectangle small, string pos)
        {
            // The mark is sized from a fraction of big.Height and placed on a nine-cell grid named
            // by pos: nw, north, ne, west, east, sw, south or se, with any other value meaning the
            // centre. sw and se use 0.25 for a landscape photo and 0.15 for a portrait one, south
            // the reverse, and all others 0.15 or 0.12. small is a struct copy, so changing it
            // here leaves the caller's rectangle as it was.
            bool isLandscape = big.Width >= big.Height;
            var scale = 0.12;
            switch (pos)
            {
                case "sw":
                    scale = isLandscape ? 0.25 : 0.15;
                    break;
                case "south":
                    scale = isLandscape ? 0.15 : 0.25;
                    break;
                case "se":
                    scale = isLandscape ? 0.25 : 0.15;
                    break;
                default:
                    scale = isLandscape ? 0.15 : 0.12;
                    break;
            }

            // 先根据宽度等比例计算出要绘制的 水印图片的宽高 width_init 和 height_init
            double height_init = big.Height * scale;
            // Width keeps the mark's aspect ratio. Example: big 1000x800 with pos se and a 200x100
            // mark gives scale 0.25, height 200 and width 400, placed at X 600, Y 600 before big.X
            // and big.Y are added.
            double width_init = small.Width * height_init / small.Height;

            if (pos == "south")
            {
                // south first sizes the mark to the full width of big. This is integer arithmetic,
                // so the quotient is truncated before it becomes a double. Example: big 1000x800
                // and a 400x100 mark give 250, which is under 35% of 800 (280), so it is kept and
                // the width becomes 1000.
                height_init = big.Width * small.Height / small.Width;

                // 底部区域 给下面2行绘图预留 切不超过 35% 最小占位符
                height_init = big.Height * 0.35 < height_init ? big.Height * scale : height_init;
                // 根据 height_init 等比绘制宽度
                width_init = small.Width * height_init / small.Height;

                //如果是 纵向放置的照片，则重头计算
                if (false == isLandscape
                    //如果尺寸小于 10个像素 则不需要缩放
                    && big.Width - width_init <= 10
                    //当缩放尺寸 小于原始图片的 10% 的时候 则需要进行 尺寸上的缩放
                    && big.Height * 0.1 > height_init
                    )
                {
                    // Portrait photos only: a full-width mark that is within 10 pixels of the
                    // width but shorter than 10% of the height is raised to that 10%, and its
                    // width is recomputed from the ratio.
                    height_init = big.Height * 0.1;
                    width_init = small.Width * height_init / small.Height;
                }
            }

            // Fractions are truncated toward zero, so a height of 199.9 draws as 199.
            int height = (int)height_init;
            int width = (int)width_init;
            //至此宽高搞定了
            small.Width = width;
            small.Height = height;

            Rectangle rect = small;

            // Only north and the default case clamp X at 0 when the mark is wider than big; the
            // other cases can give a negative X, which puts part of the mark outside the area.
            switch (pos)
            {
                case "nw":
                    {
                        rect.X = 0;
                        rect.Y = 0;
                    }
                    break;
                case "north":
                    {
                        rect.X = big.Width >= width ? (big.Width - width) / 2 : 0;
                        rect.Y = 0;
                    }
                    break;
                case "ne":
                    {
                        rect.X = big.Width - width;
                        rect.Y = 0;
                    }
                    break;
                case "west":
                    {
                        rect.X = 0;
                        rect.Y = (big.Height - height) / 2;
                    }
                    break;
                case "east":
                    {
                        rect.X = big.Width - width;
                        rect.Y = (big.Height - height) / 2;
                    }
                    break;
                case "sw":
                    {
                        rect.X = 0;
                        rect.Y = big.Height - height;
                    }
                    break;
                case "south":
                    {
                        rect.X = (big.Width - width) / 2;
                        rect.Y = big.Height - height ;
                    }
                    break;
                case "se":
                    {
                        rect.X = big.Width - width;
                        rect.Y = big.Height - height;
                    }
                    break;
                default:
                    rect.X = big.Width >= width ? (big.Width - width) / 2 : 0;
                    rect.Y = (big.Height - height) / 2;
                    break;
            }

            // Positions so far are relative to big, so its origin is added; with DrawWaterImage's
            // padding of 1, every mark moves one pixel right and one pixel down.
            rect.X += big.X;
            rect.Y += big.Y;
            return rect;
        }

        /// <summary>
        /// 设置透明图片
        /// </summary>
        /// <param name="opacity">
        /// 透明度
        /// </param>
        /// <returns></returns>
        public static ImageAttributes GetAlphaImgAttr(int opacity)
        {
            // Only the alpha channel is scaled: the fourth diagonal entry is opacity/100, so 40
            // keeps 40% of each pixel's alpha and leaves the colour channels unchanged. Values
            // outside 0 to 100 throw.
            if (opacity < 0 || opacity > 100)
            {
                throw new ArgumentOutOfRangeException("opcity 值为 0~100");
            }

            //矩阵数组
            float[][] matrixItems =
            {
                    new float[]{1,0,0,0,0},
                    new float[]{0,1,0,0,0},
                    new float[]{0,0,1,0,0},
                    new float[]{0,0,0,(float)opacity/100,0},
                    new float[]{0,0,0,0,1}
                };

            ColorMatrix colorMatrix = new ColorMatrix(matrixItems);

            ImageAttributes imgAttributes = new ImageAttributes();

            imgAttributes.SetColorMatrix(colorMatrix,
                ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

            return imgAttributes;
        }


        /// <summary>
        /// 绘制 水印
        /// </summary>
        /// <param name="destPath">
        /// 保存的图像物理路径
        /// </param>
        /// <param name="srcPath">
        /// 要绘制的照片源路径
        /// </param>
        /// <param name="list">
        /// 水印图片参数
        /// </param>
        /// <param name="padding">
        /// 左右 上下边距
        /// </param>
        /// <param name="angle">非 0 时不绘制水印</param>
        /// <returns></returns>
        public static bool DrawWaterImage(string destPath,string srcPath,List<WaterMarkImgInfo> list,int padding = 1 ,int angle = 0)
        {
            //要返回的 保存结果
            bool save_result = false;

            //读取  原始图片信息
            Image img_origin = null;
            //水印图片信息
            Image img_wm = null;
            //创建的位图
            Image img_dest = null;
            //绘图工具
            Graphics graphics = null;

            // Returns true only when the output was saved. Any failure is logged and returns false
            // without saving, including an opacity such as 150 that makes GetAlphaImgAttr throw.
            // When angle is not 0, no marks are drawn, but the copy is still saved to destPath.
            try
            {
                img_origin = Image.FromFile(srcPath, false);

                // The source format is captured here so the output is saved in the input's format
                // even after img_origin is disposed.
                var format = img_origin.RawFormat;

                img_dest = new Bitmap(img_origin);

                graphics = Graphics.FromImage(img_dest);

                graphics.DrawImage(img_origin
                                    , new Rectangle(0, 0, img_dest.Width, img_dest.Height)
                                    , new Rectangle(0, 0, img_origin.Width, img_origin.Height)
                                    , GraphicsUnit.Pixel
                                );

                if (angle == 0)
                {
                    //依次绘制所有的图片
                    foreach (WaterMarkImgInfo info in list)
                    {
                        var path = info.watermarkImgLocalPath;
                        var location = info.watermarkImgLocation;

                        int opacity;
                        // Opacity that is missing or not an integer counts as fully opaque.
                        if (!int.TryParse(info.watermarkImgOpacity, out opacity)) opacity = 100;

                        // The drawing area is the photo inset by padding on every side: a 1000x800
                        // photo with padding 1 gives (1, 1, 998, 798).
                        Rectangle rect = new Rectangle(padding, padding, img_origin.Width - padding * 2, img_origin.Height - padding * 2);

                        // Only one mark image is held at a time. The previous one is disposed
                        // before the next is loaded, and the last one is disposed in finally.
                        if (img_wm != null) img_wm.Dispose();
                        img_wm = Image.FromFile(path, false);

                        //按9宫格计算图片放置的位置
                        Rectangle rect_wm = new Rectangle(0, 0, img_wm.Width, img_wm.Height);

                        Rectangle des_wm = GetRectangleByPosition(rect, rect_wm, location);

                        if (opacity == 100)
                        {
                            graphics.DrawImage(img_wm, des_wm
                                , rect_wm, GraphicsUnit.Pixel);
                        }
                        else
                        {
                            //设置透明度
                            ImageAttributes attributes = GetAlphaImgAttr(opacity);

                            //指定透明区域的大小
                            graphics.DrawImage(img_wm, des_wm
                                , 0, 0, rect_wm.Width, rect_wm.Height
                                , GraphicsUnit.Pixel, attributes);
                        }
                    }//foreach循环
                }

                // Image.FromFile keeps the source file locked while the image is alive, so when
                // overwriting the source (paths compared case-insensitively) it is disposed before
                // Save. Disposing it again in finally has no further effect.
                if (destPath.ToLower() == srcPath.ToLower())
                {
                    img_origin.Dispose();
                }

                img_dest.Save(destPath, format);
                save_result = true;
            }
            catch (Exception ex)
            {
                LogUtil.writeExceptionLog(ex);
            }
            finally
            {
                //关闭资源
                if (img_origin != null) img_origin.Dispose();
                if (img_dest != null) img_dest.Dispose();
                if (graphics != null) graphics.Dispose();
                if (img_wm != null) img_wm.Dispose();
            }

            return save_result;
        }
    }

    /// <summary>
    /// Holds one watermark's settings as strings, with camel-case properties over private fields.
    /// DrawWaterImage reads only the local path, the location and the opacity.
    /// watermarkImgLocalPath starts as an empty string and every other field starts as null.
    /// </summary>
    public class WaterMarkImgInfo
    {
        private string PhotoWatermarkId;
        private string AlbumId;
        private string WatermarkImgUrl;
        private string WatermarkImgProperty;
        private string WatermarkImgType;
        private string WatermarkImgOpacity;
        private string WatermarkImgVertical;
        private string WatermarkImgLevel;
        private string WatermarkImgResizeRate;
        private string WatermarkImgLocation;
        private string IsDelete;
        private string UpdateTime;
        private string CreateTime;

        private string WatermarkImgLocalPath = string.Empty;

        public string watermarkImgLocalPath
        {
            get { return WatermarkImgLocalPath; }
            set { WatermarkImgLocalPath = value; }
        }

        public string photoWatermarkId
        {
            get { return PhotoWatermarkId; }
            set { PhotoWatermarkId = value; }
        }
        public string albumId
        {
            get { return AlbumId; }
            set { AlbumId = value; }
        }
        public string watermarkImgUrl
        {
            get { return WatermarkImgUrl; }
            set { WatermarkImgUrl = value; }
        }
        public string watermarkImgProperty
        {
            get { return WatermarkImgProperty; }
            set { WatermarkImgProperty = value; }
        }
        public string watermarkImgType
        {
            get { return WatermarkImgType; }
            set { WatermarkImgType = value; }
        }
        public string watermarkImgOpacity
        {
            get { return WatermarkImgOpacity; }
            set { WatermarkImgOpacity = value; }
        }
        public string watermarkImgVertical
        {
            get { return WatermarkImgVertical; }
            set { WatermarkImgVertical = value; }
        }
        public string watermarkImgLevel
        {
            get { return WatermarkImgLevel; }
            set { WatermarkImgLevel = value; }
        }
        public string watermarkImgResizeRate
        {
            get { return WatermarkImgResizeRate; }
            set { WatermarkImgResizeRate = value; }
        }
        public string watermarkImgLocation
        {
            get { return WatermarkImgLocation; }
            set { WatermarkImgLocation = value; }
        }
        public string isDelete
        {
            get { return IsDelete; }
            set { IsDelete = value; }
        }
        public string updateTime
        {
            get { return UpdateTime; }
            set { UpdateTime = value; }
        }
        public string createTime
        {
            get { return CreateTime; }
            set { CreateTime = value; }
        }
    }
}
