// Stand-in for the host's ECL URI: ecl:<publication>-<mount point>-<item id>-<sub type>-<item type>.
using System;

namespace Tridion.ExternalContentLibrary.V2
{
    public class EclUri : IEclUri
    {
        public EclUri(int publicationId, string mountPointId, string itemId, string subType, EclItemTypes itemType)
        {
            PublicationId = publicationId;
            MountPointId = mountPointId;
            ItemId = itemId;
            SubType = subType;
            ItemType = itemType;
        }

        public int PublicationId { get; }
        public string MountPointId { get; }
        public string ItemId { get; }
        public string SubType { get; }
        public EclItemTypes ItemType { get; }

        public override string ToString()
        {
            return $"ecl:{PublicationId}-{MountPointId}-{ItemId}-{SubType}-{ItemType.ToString().ToLowerInvariant()}";
        }

        public static EclUri Parse(string text)
        {
            // The item id may hold '-', so it is all that stands between the second and the
            // second-to-last separator.
            var parts = text.Substring("ecl:".Length).Split('-');
            var count = parts.Length;
            return new EclUri(int.Parse(parts[0]), parts[1], string.Join("-", parts, 2, count - 4),
                parts[count - 2], Enum.Parse<EclItemTypes>(parts[count - 1], true));
        }
    }
}
