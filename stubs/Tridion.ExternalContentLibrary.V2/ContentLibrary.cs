// Stand-in for the content-manager host's plug-in interfaces, which can't be had here: only the
// members that the provider implements or calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace Tridion.ExternalContentLibrary.V2
{
    [Flags]
    public enum EclItemTypes
    {
        File = 1,
        Folder = 2,
        MountPoint = 4
    }

    public interface IEclUri
    {
        int PublicationId { get; }
        string MountPointId { get; }
        string ItemId { get; }
        string SubType { get; }
        EclItemTypes ItemType { get; }
    }

    public interface IEclSession
    {
    }

    public interface IDisplayType
    {
        string Id { get; }
        string Text { get; }
    }

    public interface IContentLibraryListItem
    {
        IEclUri Id { get; }
        IEclUri ParentId { get; }
        string Title { get; }
    }

    public interface IContentLibraryItem : IContentLibraryListItem
    {
    }

    public interface IFolderContent
    {
        IList<IContentLibraryListItem> ChildItems { get; }
        // Null when the content is not paged.
        int? PageIndex { get; }
        bool IsLastPage { get; }
    }

    public interface IHostServices
    {
        IDisplayType CreateDisplayType(string id, string text, EclItemTypes itemType);
        byte[] GetIcon(string basePath, string theme, string iconIdentifier, int iconSize);
        IEclUri CreateEclUri(int publicationId, string mountPointId);
        IEclUri CreateEclUri(int publicationId, string mountPointId, string itemId, string subType, EclItemTypes itemType);
        IFolderContent CreateFolderContent(IEclUri parentFolderUri, IList<IContentLibraryListItem> childItems,
            bool canGetUploadMultimediaItemsUrl, bool canSearch);
        IFolderContent CreateFolderContent(IEclUri parentFolderUri, int pageIndex, bool isLastPage,
            IList<IContentLibraryListItem> childItems, bool canGetUploadMultimediaItemsUrl, bool canSearch);
        byte[] CreateThumbnailImage(int maxWidth, int maxHeight, Stream imageStream, string format);
    }

    public interface IContentLibrary : IDisposable
    {
        IList<IDisplayType> DisplayTypes { get; }
        IContentLibraryContext CreateContext(IEclSession session);
        byte[] GetIconImage(string theme, string iconIdentifier, int iconSize);
        void Initialize(string mountPointId, string configurationXmlElement, IHostServices hostServices);
    }

    public interface IContentLibraryContext : IDisposable
    {
        string IconIdentifier { get; }
        bool CanGetUploadMultimediaItemsUrl(int publicationId);
        bool CanSearch(int publicationId);
        IList<IContentLibraryListItem> FindItem(IEclUri eclUri);
        IFolderContent GetFolderContent(IEclUri parentFolderUri, int pageIndex, EclItemTypes itemTypes);
        IContentLibraryItem GetItem(IEclUri eclUri);
        IList<IContentLibraryItem> GetItems(IList<IEclUri> eclUris);
        byte[] GetThumbnailImage(IEclUri eclUri, int maxWidth, int maxHeight);
        string GetUploadMultimediaItemsUrl(IEclUri parentFolderUri);
        string GetViewItemUrl(IEclUri eclUri);
        IFolderContent Search(IEclUri contextUri, string searchTerm, int pageIndex, int numberOfItems);
        void StubComponentCreated(IEclUri eclUri, string tcmUri);
        void StubComponentDeleted(IEclUri eclUri, string tcmUri);
    }

    public interface IDispatchHandler
    {
        string Dispatch(string command, string payloadVersion, string payload, out string responseVersion);
    }
}
