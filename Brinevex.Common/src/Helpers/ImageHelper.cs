/*
 * Returns an image file's bytes shrunk to fit a bounding box with its aspect ratio kept, or the
 * file's own bytes when no shrinking is needed. ResizeImage loads the image and picks the smaller
 * of the two scale factors. It then draws onto a new bitmap with bicubic interpolation and encodes
 * the result with the format GetImageFormatFrom picks from the file extension.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Brinevex.Common.Helpers
{
	public static class ImageHelper
	{
		public static byte[] ResizeImage(string fileName, int width, int height)
		{
			using (Image image = Image.FromFile(fileName))
			{
				int originalWidth = image.Width;
				int originalHeight = image.Height;

				// A zero or negative bound, or an image already inside the box, returns the
				// original file bytes, so images are never enlarged.
				if (width <= 0 || height <= 0 || (originalWidth <= width && originalHeight <= height))
				{
					return File.ReadAllBytes(fileName);
				}
			        
				Size size = new Size(width, height);

                float ratio = 0;

                float ratioW = (float)size.Width / (float)originalWidth;
                float ratioH = (float)size.Height / (float)originalHeight;

                // The smaller ratio makes both sides fit: 1000x500 into 200x200 gives ratioW 0.2
                // and ratioH 0.4, so the ratio is 0.2 and the result is 200x100; the int casts
                // truncate any fraction.
                if(ratioH < ratioW)
                {
                    ratio = ratioH;
                }
                else
                {
                    ratio = ratioW;
                }
                
                int newWidth = (int)(originalWidth * ratio);
                int newHeight = (int)(originalHeight * ratio);

                using (Bitmap bmp = new Bitmap(newWidth, newHeight))
                {
                    using (Graphics gr = Graphics.FromImage(bmp))
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            gr.SmoothingMode = SmoothingMode.AntiAlias;
                            gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            gr.DrawImage(image, 0, 0, newWidth, newHeight);
                            gr.Dispose();
                            bmp.Save(stream, GetImageFormatFrom(fileName));
                            return stream.ToArray();
                        }
                    }
                }
			}
		}

		/// <summary>
		/// Matching is case-insensitive through ToUpper; a name whose only dot is its first
		/// character, and any unknown extension, fall back to PNG.
		/// </summary>
		static ImageFormat GetImageFormatFrom(string fileName)
		{
			if (fileName.IndexOf(".") > 0)
			{
				string extension = fileName.Substring(fileName.LastIndexOf(".")).ToUpper();
				switch (extension)
				{
					case ".JPG":
					case ".JPEG":
						return ImageFormat.Jpeg;
					case ".BMP":
						return ImageFormat.Bmp;
					case ".GIF":
						return ImageFormat.Gif;
					default: return ImageFormat.Png;
				}
			}

			return ImageFormat.Png;
		}
	}
}
