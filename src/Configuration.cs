/*
 * Reads the mount point's settings once, at construction, from the child elements of the
 * configuration element into read-only properties. Text settings may come back null, PageSize must
 * be present, and the two folder switches fall back to false.
 */
using System.Linq;
using System.Xml.Linq;

namespace BynderProvider
{
    /// <summary>
    /// The mount point's configuration. Child elements are matched by local name, so the host's XML
    /// namespace doesn't matter.
    /// </summary>
    public class Configuration
    {
        public Configuration(XElement configuration)
        {
            // The first child with that local name wins, and a missing one gives null, so a
            // missing text setting such as Scope becomes null and is not reported here.
            XElement Setting(string name) => configuration.Elements().FirstOrDefault(e => e.Name.LocalName == name);

            BaseUrl = (string)Setting(nameof(BaseUrl));
            ClientId = (string)Setting(nameof(ClientId));
            ClientSecret = (string)Setting(nameof(ClientSecret));
            Scope = (string)Setting(nameof(Scope));
            AssetNotFoundPlaceholderId = (string)Setting(nameof(AssetNotFoundPlaceholderId));
            // PageSize has no default: casting a missing element to int throws
            // ArgumentNullException, and a value that is not a number throws FormatException, so
            // Initialize fails without it.
            PageSize = (int)Setting(nameof(PageSize));
            // The nullable cast gives null for a missing element, which becomes false; a present
            // value must parse as an XML boolean such as "true" or "0".
            DisplayMetaPropertyFolders = (bool?)Setting(nameof(DisplayMetaPropertyFolders)) ?? false;
            HideEmptyMetaPropertyFolders = (bool?)Setting(nameof(HideEmptyMetaPropertyFolders)) ?? false;
        }

        public string BaseUrl { get; }
        public string ClientId { get; }
        public string ClientSecret { get; }
        public string Scope { get; }
        public string AssetNotFoundPlaceholderId { get; }
        public int PageSize { get; }
        public bool DisplayMetaPropertyFolders { get; }
        public bool HideEmptyMetaPropertyFolders { get; }
    }
}
