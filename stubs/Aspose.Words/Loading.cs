// Stand-in for Aspose.Words' loading options (Aspose.Words.Loading): the text encoding of a
// loaded document and the callback that may supply the images an HTML document refers to
// (HTMLCallBack.cs implements it).
using System.Text;

namespace Aspose.Words.Loading
{
	public class LoadOptions
	{
		/// <summary>The encoding of a text or HTML document; null means UTF-8 (a byte order mark wins).</summary>
		public Encoding Encoding { get; set; }

		public IResourceLoadingCallback ResourceLoadingCallback { get; set; }
	}

	public interface IResourceLoadingCallback
	{
		ResourceLoadingAction ResourceLoading(ResourceLoadingArgs args);
	}

	public enum ResourceType { Image }

	public enum ResourceLoadingAction { Default, UserProvided }

	public class ResourceLoadingArgs
	{
		internal byte[] Data;

		internal ResourceLoadingArgs(ResourceType resourceType, string originalUri)
		{
			ResourceType = resourceType;
			OriginalUri = originalUri;
		}

		public ResourceType ResourceType { get; }

		/// <summary>The image's address as the document writes it.</summary>
		public string OriginalUri { get; }

		public void SetData(byte[] data) { Data = data; }
	}
}
