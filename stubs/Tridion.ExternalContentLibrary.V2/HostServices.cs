// Stand-in for the content-manager host's services: it does the host's part plainly. Display types
// and folder contents hold what they are given, icons are read from disk and thumbnails are handed
// back unscaled.
using System.Collections.Generic;
using System.IO;

namespace Tridion.ExternalContentLibrary.V2
{
    public class HostServices : IHostServices
    {
        private sealed record DisplayType(string Id, string Text) : IDisplayType;

        private sealed record FolderContent(IList<IContentLibraryListItem> ChildItems, int? PageIndex, bool IsLastPage)
            : IFolderContent;

        public IDisplayType CreateDisplayType(string id, string text, EclItemTypes itemType)
        {
            return new DisplayType(id, text);
        }

        public byte[] GetIcon(string basePath, string theme, string iconIdentifier, int iconSize)
        {
            return File.ReadAllBytes(Path.Combine(basePath, theme, iconIdentifier + "_" + iconSize + ".png"));
        }

        public IEclUri CreateEclUri(int publicationId, string mountPointId)
        {
            return new EclUri(publicationId, mountPointId, "root", "mp", EclItemTypes.MountPoint);
        }

        public IEclUri CreateEclUri(int publicationId, string mountPointId, string itemId, string subType,
            EclItemTypes itemType)
        {
            return new EclUri(publicationId, mountPointId, itemId, subType, itemType);
        }

        public IFolderContent CreateFolderContent(IEclUri parentFolderUri, IList<IContentLibraryListItem> childItems,
            bool canGetUploadMultimediaItemsUrl, bool canSearch)
        {
            // The parent URI and the upload and search flags are dropped here, while the host's
            // folder content keeps them.
            return new FolderContent(childItems, null, false);
        }

        public IFolderContent CreateFolderContent(IEclUri parentFolderUri, int pageIndex, bool isLastPage,
            IList<IContentLibraryListItem> childItems, bool canGetUploadMultimediaItemsUrl, bool canSearch)
        {
            return new FolderContent(childItems, pageIndex, isLastPage);
        }

        public byte[] CreateThumbnailImage(int maxWidth, int maxHeight, Stream imageStream, string format)
        {
            using (var bytes = new MemoryStream())
            {
                imageStream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
