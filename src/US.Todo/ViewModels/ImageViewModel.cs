
/*
 * Holds an image file's path, name and decoded bitmap for display; the second constructor copies
 * another instance's values, and GetBytes re-encodes the bitmap rather than returning the bytes it
 * was built from.
 */
namespace US.Todo.ViewModels
{
	public class ImageViewModel : BaseViewModel
	{
		public ImageViewModel(MyController controller, FileContents image)
			: base(controller)
		{
			Path = image.Path;
			FileName = image.FileName;
			Source = BitmapHelper.ByteArrayToBitmapImage(image.Bytes);
		}

		/// <summary>
		/// Shares the same Source bitmap object rather than decoding the image again.
		/// </summary>
		public ImageViewModel(ImageViewModel vm)
			: base(vm.Controller)
		{
			this.Path = vm.Path;
			this.FileName = vm.FileName;
			this.Source = vm.Source;
		}


		public System.Windows.Media.Imaging.BitmapSource Source { get; private set; }
		public string FileName { get; private set; }
		public string Path { get; private set; }


		public byte[] GetBytes()
		{
			return BitmapHelper.BitmapSourceToByteArray(Source);
		}

		public override string ToString()
		{
			return FileName;
		}
	}
}
