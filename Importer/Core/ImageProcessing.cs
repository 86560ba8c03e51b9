/*
 * Prepares JPEG photos for import. ImageTransforms decodes a stream and optionally resizes it
 * according to configuration. It then draws a text stamp in the top-left or top-right corner as
 * black glyphs with a white outline, and re-encodes the result as a new JPEG stream.
 * CreateImageStamp builds that stamp text from configuration flags and estimate fields, one item
 * per line. ResizeImage fits an image into a maximum box in one of three ways: stretching exactly,
 * scaling with preserved aspect ratio, or scaling and padding with white to the full box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DorneRen.Common;
using CoreLibrary;

namespace DorneRen.Core
{
    public class ImageProcessing
    {
        /// <summary> Transforms photo adding watermark and resizing </summary>
        public static MemoryStream ImageTransforms(MemoryStream imageStream, string imageStampStr)
        {
            // GDI+ needs the source stream to stay open while a bitmap built from it is alive.
            // imageStream must therefore not be closed until this bitmap is disposed or replaced
            // by the resized copy.
            var originalImage = new Bitmap(imageStream);

            /* Resizing */
            bool isResizeActive = GlobalInst.Config.ReadBoolSetting("AttShouldResizeImages");
            if (isResizeActive)
            {
                // Both limits are read as text. An empty or non-numeric value makes
                // Convert.ToInt32 throw, and that exception reaches the caller because this code
                // sits outside the try block.
                int maxResWidth = Convert.ToInt32(GlobalInst.Config.ReadSetting("AttResizeImageMaxWidth", ""));
                int maxResHeight = Convert.ToInt32(GlobalInst.Config.ReadSetting("AttResizeImageMaxHeight", ""));
                bool equievalentAspectRatio = GlobalInst.Config.ReadBoolSetting("AttKeepAspectRatio");
                bool addPadding = GlobalInst.Config.ReadBoolSetting("AttAddPadding");

                var resizedImage = ResizeImage(originalImage, maxResWidth, maxResHeight, equievalentAspectRatio, addPadding);
                // The resized bitmap is a separate copy, so the decoded original can be freed at
                // once and all later drawing targets the resized image.
                originalImage.Dispose();
                originalImage = resizedImage;
            }
            /*****/

            /* Adding watermark(extra data) */
            bool isRightTopOutputActive = GlobalInst.Config.ReadBoolSetting("AttRightTopOutput");
            Graphics graphics = Graphics.FromImage(originalImage);
            var graphicsPath = new GraphicsPath();
            var fontFamily = new FontFamily("Arial");
            int fontSize = ParseFontSizeFromSettings();
            var origin = new Point(20, 20);

            if (isRightTopOutputActive)
            {
                using (var measureImage = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(measureImage))
                using (var measureFont = new Font("Arial", fontSize, FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    SizeF sizeOfString = g.MeasureString(imageStampStr, measureFont);
                    // A 1x1 scratch bitmap with a pixel-unit font measures the text before
                    // drawing, and the origin is then placed 20 pixels from the right edge. For
                    // example, an image 1000 wide with text 300 wide gives x = 1000 - (300 + 20) =
                    // 680.
                    origin = new Point(originalImage.Width - ((int)sizeOfString.Width + 20), 20);
                }
            }

            // The text is added to a path rather than drawn directly, so it can be filled black
            // and then traced with a 1-pixel white pen.
            graphicsPath.AddString(imageStampStr, fontFamily, (int)FontStyle.Regular, fontSize, origin, StringFormat.GenericDefault);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.FillPath(Brushes.Black, graphicsPath);
            using (var pen = new Pen(Brushes.White, 1)) graphics.DrawPath(pen, graphicsPath);
            /*****/

            MemoryStream newImageStream = null;
            try
            {
                newImageStream = new MemoryStream();
                // Whether or not Save succeeds, the finally block disposes the graphics, path,
                // font family and bitmap. A failure is logged and rethrown.
                originalImage.Save(newImageStream, ImageFormat.Jpeg);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorFormat("Exception occured while trying to save image: {0}", ex);
                throw;
            }
            finally
            {
                graphics.Dispose();
                graphicsPath.Dispose();
                fontFamily.Dispose();
                originalImage.Dispose();
            }
            return newImageStream;
        }

        /// <summary> Creates the image stamp to be added to thumbnails</summary>
        public static string CreateImageStamp(Estimate est)
        {
            // Items are added in a fixed order: registration, job number, the date and/or time,
            // then the metadata text. They are joined with newlines, so with only the registration
            // and job flags on, the stamp is two lines with the registration on top.
            var inputStrings = new List<string>();

            /** Ini reads **/
            bool isDateStampActive = GlobalInst.Config.ReadBoolSetting("AttIncludeDateStamp");
            bool isTimeStampActive = GlobalInst.Config.ReadBoolSetting("AttIncludeTimeStamp");

            // Reg Number
            if (GlobalInst.Config.ReadBoolSetting("AttIncludeRegNumber"))
            {
                inputStrings.Add(est.CarReg);
            }

            // Job Number
            if (GlobalInst.Config.ReadBoolSetting("AttIncludeJobId"))
            {
                inputStrings.Add(est.JobNum);
            }

            // Date and Time
            if (isDateStampActive)
            {
                // With both flags on, date and time share one line. With only the time flag on,
                // the next block adds the time alone, so at most one date/time line is produced.
                inputStrings.Add(!isTimeStampActive ? DateTime.Now.ToLocalTime().ToString("dd/MM/yy") : DateTime.Now.ToLocalTime().ToString("dd/MM/yy HH:mm:ss"));
            }

            if (!isDateStampActive & isTimeStampActive)
            {
                inputStrings.Add(DateTime.Now.ToLocalTime().ToString("HH:mm:ss"));
            }

            if (GlobalInst.Config.ReadBoolSetting("Att2MetaFields"))
            {
                // Only the first two metadata entries are joined, separated by a space and each in
                // its string form. An empty result adds no line.
                var combinedMetaStrings = string.Join(" ", est.MetaData.Take(2));
                if (!string.IsNullOrEmpty(combinedMetaStrings))
                {
                    inputStrings.Add(combinedMetaStrings);
                }

            }

            return string.Join(Environment.NewLine, inputStrings);
        }

        /// <summary>
        /// Falls back to 24 when the setting is empty, non-numeric, or outside 1 to 199.
        /// </summary>
        private static int ParseFontSizeFromSettings()
        {
            int fontSize;
            try
            {
                fontSize = Convert.ToInt32(GlobalInst.Config.ReadSetting("AttFontSize", ""));
                if (fontSize <= 0 || fontSize >= 200) fontSize = 24;
            }
            catch
            {
                fontSize = 24;
            }

            return fontSize;

        }

        /// <summary> Resize the image to the specified width and height. </summary>       
        public static Bitmap ResizeImage(Bitmap originalImage, int maximumWidth, int maximumHeight, bool enforceRatio, bool addPadding)
        {
            // Without aspect enforcement these values stay as given, and the image is stretched to
            // exactly maximumWidth by maximumHeight.
            int newWidth = maximumWidth;
            int newHeight = maximumHeight;
            int resizedWidth = maximumWidth;
            int resizedHeight = maximumHeight;
            int borderWidth = 0, borderHeight = 0;

            if (enforceRatio)
            {
                double widthProportionRatio = (double)maximumWidth / originalImage.Width;
                double heightProportionRatio = (double)maximumHeight / originalImage.Height;
                // The smaller scale factor makes the image fit both limits. For example, 4000x3000
                // into 1024x768 gives 0.256 on both axes and so 1024x768. A 3000x3000 image gives
                // 0.341 and 0.256; 0.256 is picked, giving 768x768.
                double newRatio = widthProportionRatio < heightProportionRatio ? widthProportionRatio : heightProportionRatio;

                resizedHeight = (int)(originalImage.Height * newRatio);
                resizedWidth = (int)(originalImage.Width * newRatio);

                if (addPadding)
                {
                    // With padding, the canvas stays the full box and the image is centered by
                    // half the leftover space on each axis. For example, 768x768 in a 1024x768 box
                    // gives borderWidth 128 and borderHeight 0.
                    borderWidth = (int)((maximumWidth - originalImage.Width * newRatio) / 2);
                    borderHeight = (int)((maximumHeight - originalImage.Height * newRatio) / 2);
                }
                else
                {
                    newWidth = resizedWidth;
                    newHeight = resizedHeight;
                }
            }

            var newImage = new Bitmap(newWidth, newHeight);
            Graphics graphicsObject = Graphics.FromImage(newImage);

            if (enforceRatio & addPadding)
            {
                // The white fill only shows where padding leaves borders that the drawn image does
                // not cover.
                graphicsObject.Clear(Color.White);
            }

            graphicsObject.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphicsObject.SmoothingMode = SmoothingMode.HighQuality;
            graphicsObject.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphicsObject.CompositingQuality = CompositingQuality.HighQuality;

            graphicsObject.DrawImage(originalImage, borderWidth, borderHeight, resizedWidth, resizedHeight);
            // The caller owns the returned bitmap, and originalImage is left for the caller to
            // dispose.
            graphicsObject.Dispose();

            return newImage;
        }
    
    }
}
