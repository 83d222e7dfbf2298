using Bynder.Sdk.Model;
using Bynder.Sdk.Service;
using BynderProvider.Utilities;
using System.Collections.Generic;
using System.Linq;
using Tridion.ExternalContentLibrary.V2;

namespace BynderProvider.Items
{
    /// <summary>
    /// A Bynder media as a file of the mount point.
    /// </summary>
    public class Asset : IContentLibraryItem
    {
        public Asset(int publicationId, Media media, IBynderClient bynderClient)
        {
            // The sub type is the display type of the media's type, Bynder_asset for any other.
            var subType = "Bynder_" + media.Type;
            if (!EclUriExtensions.BynderItemTypes.Contains(subType))
            {
                subType = "Bynder_asset";
            }

            Id = Bynder.HostServices.CreateEclUri(publicationId, Bynder.MountPointId, media.Id, subType,
                EclItemTypes.File);
            ParentId = Bynder.HostServices.CreateEclUri(publicationId, Bynder.MountPointId);
            Title = media.Name;
            PropertyOptions = media.PropertyOptions;
        }

        public IEclUri Id { get; }
        public IEclUri ParentId { get; }
        public string Title { get; }
        public IList<string> PropertyOptions { get; }
    }
}
