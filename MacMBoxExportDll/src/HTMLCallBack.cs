/*
 * Supplies image data to an Aspose.Words loader while it reads HTML. When ConstantsDll.bPDFFlag1
 * is set and the image address is an absolute http or https URI, the bytes are downloaded and
 * handed over as user-provided. Any other image, and every non-image resource, is left to the
 * loader's default handling. Exceptions are logged and also fall back to the default.
 */
namespace MacMBoxExport
{
    using System;
    using System.Net;
    using Aspose.Words.Loading;

    /// <summary>
    /// Class used to supply resources referenced by the HTML file.
    /// </summary>
    public class HTMLCallBack : IResourceLoadingCallback
    {
        /// <summary>
        /// Constructor HTML Call Back
        /// </summary>
        public HTMLCallBack()
        {
        }

        /// <summary>
        /// Resource Loading used to supply resources
        /// </summary>
        /// <param name="args">Resource Loading Args</param>
        /// <returns>Action</returns>
        public ResourceLoadingAction ResourceLoading(ResourceLoadingArgs args)
        {
            try
            {
                // Non-image resources skip this block and reach the final return, so the loader
                // handles them itself.
                if (args.ResourceType == ResourceType.Image)
                {
                    Uri imageUri;
                    // All three tests must pass. A relative address such as "images/a.png" fails
                    // TryCreate with UriKind.Absolute, and a file: URI fails the scheme test, so
                    // both get Default.
                    if (ConstantsDll.bPDFFlag1
                        && Uri.TryCreate(args.OriginalUri, UriKind.Absolute, out imageUri)
                        && (imageUri.Scheme == Uri.UriSchemeHttp || imageUri.Scheme == Uri.UriSchemeHttps))
                    {
                        using (var wc = new WebClient())
                        {
                            // DownloadData blocks until the whole response is read. A network or
                            // HTTP error throws, is logged below, and Default is returned.
                            args.SetData(wc.DownloadData(imageUri));
                        }
                        return ResourceLoadingAction.UserProvided;
                    }
                    else
                    {
                        return ResourceLoadingAction.Default;
                    }
                }

            }
            catch (Exception ex)
            {
                string strError = string.Format(@"{0}", ex);
                LogDll.WriteErrorLog(@"" + strError + @"");
            }
            return ResourceLoadingAction.Default;
        }
    }
}
