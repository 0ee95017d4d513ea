// Stand-in for the Android host: Android.Graphics on SkiaSharp, and Xamarin.Mobile's MediaPicker.
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using SkiaSharp;

namespace Android.Graphics
{
	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
	}

	public class Bitmap : Java.Lang.Object
	{
		internal SKBitmap Sk;

		public int Width { get { return Sk.Width; } }
		public int Height { get { return Sk.Height; } }
		public int ByteCount { get { return Sk.ByteCount; } }

		/// <summary>
		/// Empty here; Android frees the pixel memory and makes the bitmap unusable afterwards.
		/// </summary>
		public void Recycle()
		{
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			return Sk.Encode(stream, format.Format, quality);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			return new Bitmap { Sk = src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight), new SKSamplingOptions(SKFilterMode.Linear)) };
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			public static readonly CompressFormat Png = new CompressFormat { Format = SKEncodedImageFormat.Png };
			internal SKEncodedImageFormat Format;
		}
	}

	public class BitmapFactory : Java.Lang.Object
	{
		public static Bitmap DecodeFile(string pathName)
		{
			return File.Exists(pathName) ? DecodeByteArray(File.ReadAllBytes(pathName), 0, (int)new FileInfo(pathName).Length) : null;
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			return DecodeByteArray(data, offset, length, null);
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			var bm = SKBitmap.Decode(new MemoryStream(data, offset, length));
			if (bm == null)
				return null;
			if (opts != null) {
				opts.OutWidth = bm.Width;
				opts.OutHeight = bm.Height;
				if (opts.InJustDecodeBounds)
					return null;
				// The exact divisor is applied; Android rounds InSampleSize down to a power of
				// two, so 3 acts as 2 there.
				if (opts.InSampleSize > 1)
					bm = bm.Resize(new SKImageInfo(bm.Width / opts.InSampleSize, bm.Height / opts.InSampleSize), new SKSamplingOptions(SKFilterMode.Linear));
			}
			return new Bitmap { Sk = bm };
		}

		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
	}
}

namespace Xamarin.Media
{
	public class StoreCameraMediaOptions
	{
		public string Name { get; set; }
		public string Directory { get; set; }
	}

	public class MediaFile
	{
		internal MediaFile(string path)
		{
			Path = path;
		}

		public string Path { get; }
	}

	public class MediaPicker
	{
		public MediaPicker(Context context)
		{
		}

		public bool IsCameraAvailable { get { return true; } }
		public bool PhotosSupported { get { return true; } }

		/// <summary>
		/// No camera opens: a blank white 320×240 JPEG is written at the target path, where
		/// Xamarin.Mobile launches the camera app.
		/// </summary>
		public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
		{
			var dir = System.IO.Path.Combine(Device.Current.DataFolder, "Pictures", options.Directory ?? "");
			var path = System.IO.Path.Combine(System.IO.Directory.CreateDirectory(dir).FullName, options.Name ?? "photo.jpg");
			using (var bm = new SKBitmap(320, 240)) {
				bm.Erase(SKColors.White);
				using (var f = File.Create(path))
					bm.Encode(f, SKEncodedImageFormat.Jpeg, 80);
			}
			return Task.FromResult(new MediaFile(path));
		}

		public Task<MediaFile> PickPhotoAsync()
		{
			var picture = Device.Current.GalleryPicture;
			return picture == null ? Task.FromCanceled<MediaFile>(new CancellationToken(true)) : Task.FromResult(new MediaFile(System.IO.Path.GetFullPath(picture)));
		}
	}
}
