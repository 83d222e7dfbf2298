/*
 * Sorts ECL URIs by their sub type: one of the asset display types, the metaproperty filter
 * folder, or the document type on its own. Every comparison is ordinal and case-sensitive, so
 * "bynder_image" matches none of them.
 */
using System.Linq;
using Tridion.ExternalContentLibrary.V2;

namespace BynderProvider.Utilities
{
    public static class EclUriExtensions
    {
        // The display type ids of Bynder.DisplayTypes that assets take as sub type.
        internal static readonly string[] BynderItemTypes =
            { "Bynder_image", "Bynder_video", "Bynder_audio", "Bynder_document", "Bynder_asset" };

        public static bool HasBynderItemType(this IEclUri eclUri)
        {
            return BynderItemTypes.Contains(eclUri.SubType);
        }

        public static bool HasBynderFilterType(this IEclUri eclUri)
        {
            return eclUri.SubType == "Bynder_filter";
        }

        public static bool HasBynderDocumentType(this IEclUri eclUri)
        {
            return eclUri.SubType == "Bynder_document";
        }
    }
}
