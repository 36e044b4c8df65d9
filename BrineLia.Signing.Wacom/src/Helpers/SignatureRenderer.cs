/*
 * Computes the bounding box of drawable signature points, rescales or vertically flips point
 * coordinates, and draws points as pressure-weighted line segments. The size-and-DPI
 * RenderSignatureImage overload creates a bitmap and passes it to the bitmap overload. That
 * overload opens a Graphics in pixel units and calls RenderSignature, which draws a segment
 * between each pair of consecutive drawable points. The class keeps no state, but
 * FlipSignaturePoints changes the points it is given, while ResizeSignaturePoints builds new ones.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using BrineLia.Common.Drawing;
using BrineLia.Common.Helper;
using BrineLia.Signing.Wacom.Dto;

namespace BrineLia.Signing.Wacom.Helpers
{
    public static class SignatureRenderer
    {
        /// <summary>
        /// Only points that are non-empty and visible count. Nullable Min and Max yield null when
        /// none qualify, so the result is then 0,0,0,0. Example: visible points (10,20) and (50,5)
        /// give X=10, Y=5, Width=40, Height=15, since width is max minus min without adding one.
        /// </summary>
        public static Rectangle GetSignatureRectangle(IList<SignaturePoint> signaturePoints)
        {
            var minX = signaturePoints.Where(signaturePoint => !signaturePoint.IsEmpty && signaturePoint.IsVisible).Min(signaturePoint => signaturePoint.X) ?? 0;
            var maxX = signaturePoints.Where(signaturePoint => !signaturePoint.IsEmpty && signaturePoint.IsVisible).Max(signaturePoint => signaturePoint.X) ?? 0;
            var minY = signaturePoints.Where(signaturePoint => !signaturePoint.IsEmpty && signaturePoint.IsVisible).Min(signaturePoint => signaturePoint.Y) ?? 0;
            var maxY = signaturePoints.Where(signaturePoint => !signaturePoint.IsEmpty && signaturePoint.IsVisible).Max(signaturePoint => signaturePoint.Y) ?? 0;

            return new Rectangle
            {
                X = minX,
                Y = minY,
                Width = maxX - minX,
                Height = maxY - minY
            };
        }

        /// <summary>
        /// Each coordinate has the offset subtracted and is then divided by the ratio, truncated
        /// toward zero by the int cast. Example: X=250, offset 50, ratio 2 gives 100. Empty points
        /// keep their coordinates unchanged. Only X, Y, Index, Pressure and Time are copied to the
        /// new points.
        /// </summary>
        public static IList<SignaturePoint> ResizeSignaturePoints(IList<SignaturePoint> signaturePoints, double ratioX,
            double ratioY, double outputXOffset, double outputYOffset)
        {
            IList<SignaturePoint> resizedSignaturePoints = new List<SignaturePoint>();

            foreach (var signaturePoint in signaturePoints.ToList())
            {
                resizedSignaturePoints.Add(new SignaturePoint
                {
                    X = signaturePoint.IsEmpty ? signaturePoint.X : (int) (((signaturePoint.X - outputXOffset)/ratioX)),
                    Y = signaturePoint.IsEmpty ? signaturePoint.Y : (int) (((signaturePoint.Y - outputYOffset)/ratioY)),
                    Index = signaturePoint.Index,
                    Pressure = signaturePoint.Pressure,
                    Time = signaturePoint.Time
                });
            }

            return resizedSignaturePoints;
        }

        /// <summary>
        /// Changes the given points in place and returns the same list, so callers holding that
        /// list see the flip. Example: height 300 and Y=20 gives 280. Empty points are flipped too,
        /// and a null Y stays null.
        /// </summary>
        public static IList<SignaturePoint> FlipSignaturePoints(IList<SignaturePoint> signaturePoints, int imageHeight)
        {
            for (var pointIndex = 0; pointIndex < signaturePoints.Count; pointIndex++)
            {
                signaturePoints[pointIndex].Y = imageHeight - signaturePoints[pointIndex].Y;
            }

            return signaturePoints;
        }

        /// <summary>
        /// Width and height are truncated to int. The resolution is set before drawing because
        /// RenderSignature reads the Graphics DpiX to size the pen.
        /// </summary>
        public static Bitmap RenderSignatureImage(IList<SignaturePoint> signaturePoints, Color penColor,
            float outputWidth, float outputHeight, float outputXDpi, float outputYDpi, float maxPenThickness, int maxPressureLevel)
        {
            var bitmap = new Bitmap((int)outputWidth, (int)outputHeight);
            bitmap.SetResolution(outputXDpi, outputYDpi);
            RenderSignatureImage(bitmap, signaturePoints, penColor, maxPenThickness, maxPressureLevel);
            return bitmap;
        }

        /// <summary>
        /// Draws onto the caller's bitmap and returns that same instance; only the Graphics is
        /// disposed here.
        /// </summary>
        public static Bitmap RenderSignatureImage(Bitmap bitmap, IList<SignaturePoint> signaturePoints, Color penColor, float maxPenThickness, int maxPressureLevel)
        {
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.PageUnit = GraphicsUnit.Pixel;
                RenderSignature(graphics, signaturePoints, penColor, maxPenThickness, maxPressureLevel);
            }

            return bitmap;
        }
        
        /// <summary>
        /// A segment is drawn only when both its start and end points are non-empty and visible, so
        /// an empty or hidden point breaks the stroke. Lists with fewer than two points draw
        /// nothing.
        /// </summary>
        public static void RenderSignature(Graphics graphics, IList<SignaturePoint> signaturePoints, Color penColor, float maxPenThickness, int maxPressureLevel)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            for (var pointIndex = 0; pointIndex < signaturePoints.Count - 1; pointIndex++)
            {
                if (signaturePoints[pointIndex].IsEmpty || !signaturePoints[pointIndex].IsVisible)
                {
                    continue;
                }

                if (signaturePoints[pointIndex + 1].IsEmpty || !signaturePoints[pointIndex + 1].IsVisible)
                {
                    continue;
                }

                var dpiX = graphics.DpiX;
                var millimeterInPixel = (float)UnitsHelper.InchInMm/dpiX;

                // maxPenThickness divided by millimeterInPixel gives the width in pixels at full
                // pressure. That width is scaled by the start point's pressure over
                // maxPressureLevel and rounded away from zero. Example: 4 px at full pressure,
                // level 1024, pressure 512 gives 2.
                var penThickness = (int)System.Math.Round((decimal)(maxPenThickness/millimeterInPixel/maxPressureLevel*signaturePoints[pointIndex].Pressure.Value), System.MidpointRounding.AwayFromZero);

                using (var pen = new Pen(penColor, penThickness)
                {
                    StartCap = LineCap.Round,
                    EndCap = LineCap.Round,                    
                })
                {
                    pen.Alignment = PenAlignment.Right;

                    DrawLine(graphics, pen, CreateLine(signaturePoints[pointIndex], signaturePoints[pointIndex + 1]));
                }
            }            
        }

        private static void DrawLine(Graphics graphics, Pen pen, Line line)
        {
            graphics.DrawLine(pen, line.StartPixel.X, line.StartPixel.Y, line.EndPixel.X, line.EndPixel.Y);
        }

        /// <summary>
        /// Null coordinates are drawn at 0.
        /// </summary>
        private static Line CreateLine(SignaturePoint startPoint, SignaturePoint endPoint)
        {
            return new Line
            {
                StartPixel = new Pixel
                {
                    X = startPoint.X ?? 0,
                    Y = startPoint.Y ?? 0
                },
                EndPixel = new Pixel
                {
                    X = endPoint.X ?? 0,
                    Y = endPoint.Y ?? 0
                }
            };
        }
    }
}
