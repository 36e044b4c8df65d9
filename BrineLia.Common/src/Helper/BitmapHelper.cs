/*
 * Converts System.Drawing images to and from byte arrays and Base64 text, and builds new bitmaps
 * by padding, stacking, re-encoding to 1 bit per pixel or filling in transparency. The drawing
 * methods paint onto a fresh Bitmap through a Graphics surface and return it, so the input is not
 * modified and disposing the result is left to the caller. Methods returning a DataResult report
 * failures as violations, while the plain converters let exceptions reach the caller.
 * SetImagePixelFormat works on encoded bytes through the WPF imaging classes instead of GDI+.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BrineLia.Common.Enum;
using BrineLia.Common.ExtendedResult;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace BrineLia.Common.Helper
{
  public static class BitmapHelper
  {
    /// <summary>
    /// Encodes the bitmap in the given format into memory; ToArray copies the buffer, so the bytes
    /// outlive the disposed stream.
    /// </summary>
    public static byte[] ConvertToBytes(Bitmap bitmap, ImageFormat imageFormat)
    {
      byte[] bitmapBytes;
      using (MemoryStream memoryStream = new MemoryStream())
      {
        bitmap.Save(memoryStream, imageFormat);
        bitmapBytes = memoryStream.ToArray();
      }

      return bitmapBytes;
    }

    /// <summary>
    /// The stream is left open: the returned bitmap reads from it for its whole life, and a
    /// MemoryStream holds nothing that needs disposing.
    /// </summary>
    public static Bitmap ConvertToBitmap(byte[] imageBytes)
    {
      MemoryStream memoryStream = new MemoryStream(imageBytes);
      return new Bitmap(memoryStream);
    }

    /// <summary>
    /// The format decides the encoding, so the same bitmap gives different strings for PNG and
    /// JPEG.
    /// </summary>
    public static string ConvertToBase64(Bitmap bitmap, ImageFormat imageFormat)
    {
      return Convert.ToBase64String(ConvertToBytes(bitmap, imageFormat));
    }

    /// <summary>
    /// Decodes the bytes as any image GDI+ can read and re-encodes it in imageFormat before Base64,
    /// so the text is of the re-encoded image, not of the input bytes.
    /// </summary>
    public static string ConvertToBase64(byte[] imageBytes, ImageFormat imageFormat = null)
    {
      // PNG is set here because ImageFormat.Png is not a compile-time constant and cannot be the
      // parameter default.
      if (imageFormat == null)
      {
        imageFormat = ImageFormat.Png;
      }

      using (var imageStream = new MemoryStream(imageBytes))
      {
        using (var outputStream = new MemoryStream())
        {
          using (Image bitmap = Image.FromStream(imageStream))
          {
            bitmap.Save(outputStream, imageFormat);
            // ToArray runs inside the using blocks, before outputStream is disposed.
            return Convert.ToBase64String(outputStream.ToArray());
          }
        }
      }
    }
    /// <summary>
    /// Pads image with white background to the aspect ratio given by width and height
    /// </summary>
    /// <param name="image">Bitmap image to be resized</param>
    public static Bitmap ResizeImage(Bitmap image, double width, double height)
    {
      int originWidth = image.Width;
      int originHeight = image.Height;
      // Only pads, never scales: e.g. a 4:3 target gives ratio 1.333; a 300x300 image has ratio 1,
      // so the first branch gives 400x300 and the image sits at x 50 with white bands on both
      // sides. Both branches yield sizes at least as large as the image.
      double ratio = (width / height);
      int newWidth;
      int newHeight;
      // When the target is relatively wider than the image the height is kept. Otherwise the
      // width is kept and the height is derived.
      if (ratio >= (double)originWidth / originHeight)
      {
        newWidth = (int)Math.Round((originHeight * ratio));
        newHeight = originHeight;
      }
      else
      {
        newHeight = (int)Math.Round((originWidth / ratio));
        newWidth = originWidth;
      }

      // A new Bitmap starts fully transparent, so the white fill is what makes the padding white.
      Bitmap background = new Bitmap(newWidth, newHeight);
      using (var g = Graphics.FromImage(background))
      {
        g.FillRectangle(Brushes.White, 0, 0, newWidth, newHeight);
        // Integer division centres the image; with an odd difference the extra pixel falls on one
        // side, e.g. width 401 around 300 leaves 50 on the left and 51 on the right.
        g.DrawImageUnscaled(image, newWidth / 2 - image.Width / 2, newHeight / 2 - image.Height / 2);
      }

      return background;
    }

    /// <summary>
    /// Stacks upImage over downImage on a canvas as wide as the wider one; null inputs return a
    /// violation and no Data.
    /// </summary>
    public static IDataResult<Bitmap> MergeTwoImages(Image upImage, Image downImage)
    {
      IDataResult<Bitmap> result = new DataResult<Bitmap>();

      if (upImage == null)
      {
        result.AddViolation("Top image cannot be empty", true);
        return result;
      }
      if (downImage == null)
      {
        result.AddViolation("Down image cannot be empty", true);
        return result;
      }

      try
      {
        int width = upImage.Width > downImage.Width ? upImage.Width : downImage.Width;

        // The +1 leaves a one-pixel row between the images that stays transparent, as the canvas
        // is never cleared. E.g. 100x40 over 80x60 gives 100x101 with the lower image at y 41; the
        // area right of the narrower image is also transparent.
        int height = upImage.Height + downImage.Height + 1;
        result.Data = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(result.Data))
        {
          // Equal source and destination rectangles draw each image at its pixel size whatever its
          // resolution.
          g.DrawImage(upImage, new Rectangle(new Point(), upImage.Size),
              new Rectangle(new Point(), upImage.Size), GraphicsUnit.Pixel);
          g.DrawImage(downImage, new Rectangle(new Point(0, upImage.Height + 1), downImage.Size),
              new Rectangle(new Point(), downImage.Size), GraphicsUnit.Pixel);
        }
      }
      catch (Exception ex)
      {
        result.AddViolation(ex.Message, true);
      }

      return result;

    }

    /// <summary>
    /// Reads every file twice: the first pass measures the canvas, the second draws the images top
    /// to bottom; the result is PNG bytes.
    /// </summary>
    public static IDataResult<byte[]> CombineImages(FileInfo[] files)
    {
      IDataResult<byte[]> result = new DataResult<byte[]>();

      try
      {
        int width = 0;
        int height = 0;
        // Marks whether the first image has been drawn.
        int flag = 0;
        foreach (FileInfo file in files)
        {
          Image loopImg = Image.FromFile(file.FullName);
          // The canvas is as wide as the widest file, and the height is the sum of all file
          // heights.
          width = Math.Max(width, loopImg.Width);
          height += loopImg.Height;
          loopImg.Dispose();
        }

        Bitmap img = new Bitmap(width, height);
        Graphics g = Graphics.FromImage(img);
        // This colour shows to the right of any image narrower than the widest.
        g.Clear(SystemColors.AppWorkspace);
        foreach (FileInfo file in files)
        {
          Image tImg = Image.FromFile(file.FullName);
          if (flag == 0)
          {
            g.DrawImage(tImg, new System.Drawing.Point(0, 0));
            flag++;
            // height is reused as the next image's y offset: for heights 100, 50 and 70 the canvas
            // is 220 high and images land at y 0, 100 and 150.
            height = tImg.Height;
          }
          else
          {
            g.DrawImage(tImg, new System.Drawing.Point(0, height));
            height += tImg.Height;
          }
          tImg.Dispose();
        }
        g.Dispose();

        MemoryStream target = new MemoryStream();

        // Output is PNG whatever the source file formats are.
        img.Save(target, ImageFormat.Png);
        result.Data = target.ToArray();

        img.Dispose();
      }
      catch (Exception ex)
      {
        // Any load, draw or encode failure ends here with a violation and no Data.
        result.AddViolation(ex, true);
      }

      return result;
    }

    public static Bitmap ConvertTo1BitDepthImage(Bitmap bitmap)
    {
      // GDI+ converts the pixels into a same-sized indexed image with a two-colour palette.
      return bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format1bppIndexed);
    }

    /// <summary>
    /// Transparent and semi-transparent pixels blend with the cleared colour beneath, giving an
    /// image of the same pixel size.
    /// </summary>
    public static Bitmap TranslateTransparentColor(Bitmap image, Color transparentTranslationColor)
    {
      Bitmap resultImage = new Bitmap(image.Width, image.Height);

      using (Graphics g = Graphics.FromImage(resultImage))
      {
        g.Clear(transparentTranslationColor);
        g.DrawImage(image, 0, 0, image.Width, image.Height);
      }

      return resultImage;
    }

    /// <summary>
    /// Decodes the bytes with WPF, converts them to the pixel format chosen by the profile and
    /// re-encodes them as JPEG or PNG.
    /// </summary>
    public static IDataResult<byte[]> SetImagePixelFormat(byte[] image, ImageFormat imageFormat, ColorProfile imageProfile)
    {
      IDataResult<byte[]> result = new DataResult<byte[]>();

      MemoryStream imageMemoryStream = null;
      MemoryStream resultMemoryStream = null;

      try
      {
        System.Windows.Media.PixelFormat newFormat = System.Windows.Media.PixelFormats.Default;
        // Any profile value not listed keeps the Default format.
        switch (imageProfile)
        {
          case ColorProfile.Cmyk:
            newFormat = System.Windows.Media.PixelFormats.Cmyk32;
            break;
          case ColorProfile.Rgb:
            newFormat = System.Windows.Media.PixelFormats.Rgba64;
            break;
          case ColorProfile.None:
            newFormat = System.Windows.Media.PixelFormats.Default;
            break;
        }
        imageMemoryStream = new MemoryStream(image);
        var bitmapFrame = System.Windows.Media.Imaging.BitmapFrame.Create(imageMemoryStream);

        System.Windows.Media.Imaging.FormatConvertedBitmap newFormattedBitmapSource = new System.Windows.Media.Imaging.FormatConvertedBitmap();
        // FormatConvertedBitmap takes Source and DestinationFormat only between BeginInit and
        // EndInit; the conversion is set up on EndInit.
        newFormattedBitmapSource.BeginInit();
        newFormattedBitmapSource.Source = bitmapFrame;
        newFormattedBitmapSource.DestinationFormat = newFormat;
        newFormattedBitmapSource.EndInit();

        resultMemoryStream = new MemoryStream();

        // Compared with object.Equals, as ImageFormat instances match by their format identifier;
        // only JPEG and PNG are encoded.
        if (object.Equals(imageFormat, ImageFormat.Jpeg))
        {
          System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();

          // Encoder frames must be BitmapFrame instances, so the converted source is wrapped in a
          // new frame.
          encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(newFormattedBitmapSource));

          encoder.Save(resultMemoryStream);
        }
        else if (object.Equals(imageFormat, ImageFormat.Png))
        {
          System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();

          encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(newFormattedBitmapSource));

          encoder.Save(resultMemoryStream);
        }
        else
        {
          result.AddViolation("Unsupported image format", true);
          return result;
        }

        result.Data = resultMemoryStream.ToArray();
      }
      catch (Exception exc)
      {
        result.AddViolation(exc, true); ;
        return result;
      }
      finally
      {
        // Runs on every path, including the early returns; Data was copied out by ToArray before
        // the streams close.
        resultMemoryStream?.Close();
        imageMemoryStream?.Close();
      }

      return result;
    }
  }
}
