using Tridion.ExternalContentLibrary.V2;

namespace BynderProvider.Items
{
    /// <summary>
    /// A folder of the mount point: a metaproperty, one of its options or an "All assets" entry.
    /// </summary>
    public class MetaProperty : IContentLibraryItem
    {
        public MetaProperty(IEclUri parentUri, string itemId, string title, string subType)
        {
            Id = Bynder.HostServices.CreateEclUri(parentUri.PublicationId, parentUri.MountPointId, itemId, subType,
                EclItemTypes.Folder);
            ParentId = parentUri;
            Title = title;
        }

        public IEclUri Id { get; }
        public IEclUri ParentId { get; }
        public string Title { get; }

        public static IEclUri CreateTagFolderUri(int publicationId, string name)
        {
            return Bynder.HostServices.CreateEclUri(publicationId, Bynder.MountPointId, name, "Bynder_filter",
                EclItemTypes.Folder);
        }
    }
}
