/*
 * Serves pages and files embedded in the assembly. The path given to the constructor becomes a
 * manifest resource name, and that resource is copied into memory. The binary, text and icon
 * readers all build on that copy. getHeaders picks a Content-Type line from the same path's
 * extension, so each AssetManager describes one asset.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
namespace TelraNex
{
    public class AssetManager
    {
        /// <summary>
        /// Path as given, with any leading slashes; set once by the constructor and read by both
        /// the resource lookup and getHeaders.
        /// </summary>
        private string assetPath = null;
        public AssetManager(string asset)
        {
            this.assetPath = asset;
        }
        #region assets
        /// <summary>
        /// The embedded page file of this name (for example "/main.html" is the resource
        /// TelraNex.Assets.main.html); null when there is none.
        /// </summary>
        public MemoryStream getAssetStream()
        {
            // Only leading '/' characters are removed; any inner slashes stay in the resource name
            // as they are.
            string resourceName = "TelraNex.Assets." + this.assetPath.TrimStart('/');
            using (Stream stream = typeof(AssetManager).Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return null;
                // Copying into memory lets the returned stream outlive the resource stream, which
                // the using block closes on return.
                var memory = new MemoryStream();
                stream.CopyTo(memory);
                // CopyTo leaves the position at the end, so rewinding lets callers read from the
                // first byte.
                memory.Position = 0;
                return memory;
            }
        }
        public Icon getIconAsset()
        {
            using (MemoryStream stream = getAssetStream())
                return stream == null ? null : new Icon(stream);
        }
        public byte[] getBinaryAsset()
        {
            // A missing resource gives an empty array instead of null, so getTextAsset then
            // returns an empty string.
            using (MemoryStream stream = getAssetStream())
                return stream?.ToArray() ?? Array.Empty<byte>();
        }
        public string getTextAsset()
        {
            byte[] bytes = getBinaryAsset();
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        public string getHeaders()
        {
            // Suffix matching is case-sensitive, so an unlisted extension or ".HTML" returns this
            // empty string.
            string headers = "";
            if(this.assetPath.EndsWith(".html"))
            {
                headers = "Content-Type: text/html";
            }
            else if(this.assetPath.EndsWith(".jpg"))
            {
                headers = "Content-Type: image/jpeg";
            }
            else if(this.assetPath.EndsWith(".png"))
            {
                headers = "Content-Type: image/png";
            }
            else if (this.assetPath.EndsWith(".css"))
            {
                headers = "Content-Type: text/css";
            }
            else if (this.assetPath.EndsWith(".svg"))
            {
                headers = "Content-Type: image/svg+xml";
            }
            else if (this.assetPath.EndsWith(".woff"))
            {
                headers = "Content-Type: font/woff";
            }
            else if (this.assetPath.EndsWith(".woff2"))
            {
                headers = "Content-Type: font/woff2";
            }
            else if (this.assetPath.EndsWith(".js"))
            {
                headers = "Content-Type: application/javascript";
            }
            return headers;
        }
        #endregion
    }
}
