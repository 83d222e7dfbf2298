/*
 * Serves Bynder assets to a Tridion External Content Library (ECL) host. The constructor builds a
 * Bynder SDK client and fetches an OAuth token before anything else runs. GetFolderContent has two
 * modes. It either lists one page of assets, or it builds a folder tree from Bynder
 * metaproperties: the root, then property folders, then option folders, then linked subcategories
 * or the filtered assets themselves. Filter folder ids join a property key and option ids with
 * '|', and GetItem splits them apart again. Every SDK call blocks on its async task with .Result,
 * and the public entry points route failures through LogAndThrowIfWAFException before logging
 * them.
 */
using Bynder.Sdk.Model;
using Bynder.Sdk.Query.Asset;
using Bynder.Sdk.Service;
using Bynder.Sdk.Service.Asset;
using BynderProvider.Items;
using BynderProvider.Utilities;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using Tridion.ExternalContentLibrary.V2;

namespace BynderProvider
{
    /// <summary>
    /// Keeps one Bynder client for its lifetime and hands it to every Asset it creates. Disposing
    /// the context disposes that client.
    /// </summary>
    public class BynderContext : IContentLibraryContext, IDisposable, IDispatchHandler
    {
        /// <summary>
        /// Item id of the "All assets" folder. It is also used as the last segment of an option id,
        /// as in "color|red|all", to mark that option's own "All assets" entry.
        /// </summary>
        private const String ALL_ASSETS_ID = "all";
        private const String ALL_ASSETS_LABEL = "All assets";
        /// <summary>
        /// Joins the segments of a filter folder id, e.g. property "color" and option "red" give
        /// "color|red".
        /// </summary>
        private const char URL_SEPARATOR = '|';

        /// <summary>
        /// Both paths are relative to the application base directory and are read lazily by the two
        /// thumbnail properties below.
        /// </summary>
        private const string DEFAULT_THUMBNAIL_FILENAME = @"Placeholders/no-image.png";
        private const string ZIP_THUMBNAIL_FILENAME = @"Placeholders/zip.jpg";

        private byte[] defaultThumbnailImage;
        private byte[] zipThumbnailImage;
        /// <summary>
        /// These three settings are copied from the configuration once, in the constructor.
        /// </summary>
        private readonly bool ShowMetaProperties;
        private readonly bool ShowEmptyFolders;
        /// <summary>
        /// Bynder media id fetched by GetNotFoundPlaceholder whenever a requested asset cannot be
        /// loaded.
        /// </summary>
        private readonly String AssetNotFoundPlaceholderId;

        /// <summary>
        /// Serves two purposes: it sets the number of assets requested per media query, and
        /// CanPaginate and IsLastPage compare result counts against it.
        /// </summary>
        private readonly int _pageSize;

        private static readonly Logger _logger = LogManager.GetLogger("BynderProvider");
        public static string API_LIMIT_REACHED = "Couldn't establish a connection with Bynder API, api limit reached.";
        /// <summary>
        /// Both flags are returned by the CanGet/CanSearch members and passed to every folder
        /// content the host builds.
        /// </summary>
        private static readonly bool CanUploadAssets = false;
        private static readonly bool CanSearchOnAsset = true;

        private readonly IBynderClient _bynderClient;
        /// <summary>
        /// Created on first use through the AssetService property and then reused.
        /// </summary>
        private IAssetService _assetService;

        public string IconIdentifier => "Bynder";
        /// <summary>
        /// Loaded from disk on first access and cached, so a missing file only throws when a
        /// placeholder is first needed.
        /// </summary>
        public byte[] DefaultThumbnailImage
        {
            get
            {
                if (defaultThumbnailImage == null)
                {
                    string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_THUMBNAIL_FILENAME);
                    defaultThumbnailImage = File.ReadAllBytes(filename);
                }
                return defaultThumbnailImage;
            }
        }

        /// <summary>
        /// Same lazy load and cache as DefaultThumbnailImage, used for zip documents.
        /// </summary>
        public byte[] ZipThumbnailImage
        {
            get
            {
                if (zipThumbnailImage == null)
                {
                    string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ZIP_THUMBNAIL_FILENAME);
                    zipThumbnailImage = File.ReadAllBytes(filename);
                }
                return zipThumbnailImage;
            }
        }


        /// <summary>
        /// Lazily obtains the asset service from the client, so every metaproperty and media call
        /// shares one service instance.
        /// </summary>
        private IAssetService AssetService
        {
            get
            {
                if (_assetService == null)
                {
                    _assetService = _bynderClient.GetAssetService();
                }

                return _assetService;
            }
        }

        /// <summary>
        /// Connects to Bynder eagerly. The access token is requested synchronously here, so a wrong
        /// URL, client id or secret makes construction fail instead of a later browse call.
        /// </summary>
        public BynderContext(Configuration configuration)
        {
            try
            {
                // global:: is needed because inside this namespace the name Bynder resolves to the
                // Bynder type whose HostServices member this class uses, not to the SDK namespace.
                var clientConfiguration = new global::Bynder.Sdk.Settings.Configuration
                {
                    BaseUrl = new Uri(configuration.BaseUrl),
                    ClientId = configuration.ClientId,
                    ClientSecret = configuration.ClientSecret,
                    Scopes = configuration.Scope,
                    RedirectUri = null
                };

                // The client must exist before the token request, and any exception after it must
                // dispose it again.
                _bynderClient = ClientFactory.Create(clientConfiguration);
                _bynderClient.GetOAuthService()
                    .GetAccessTokenAsync()
                    .GetAwaiter()
                    .GetResult();

                //Get some server-side settings
                _pageSize = configuration.PageSize;
                AssetNotFoundPlaceholderId = configuration.AssetNotFoundPlaceholderId;
                ShowMetaProperties = configuration.DisplayMetaPropertyFolders;
                // The configuration flag is inverted here: when empty folders are not hidden,
                // properties and options without assets are listed too.
                ShowEmptyFolders = !configuration.HideEmptyMetaPropertyFolders;
            }
            catch (Exception ex)
            {
                // _bynderClient is still null if ClientFactory.Create itself threw, hence the
                // null-conditional.
                _bynderClient?.Dispose();
                // A WAF rejection is replaced by a generic connection exception. Any other
                // exception falls through to be logged and rethrown.
                LogAndThrowIfWAFException(ex);
                _logger.Error(ex, ex.Message + " - " + ex.InnerException?.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Returns normally unless the helper recognises a WAF exception. This lets callers go on
        /// to log and rethrow the original error themselves.
        /// </summary>
        public static void LogAndThrowIfWAFException(Exception exception)
        {
            if (BynderApiHelpers.IsWAFException(exception))
            {
                _logger.Warn("Couldn't establish a connection with Bynder API");
                throw new Exception("Couldn't establish a connection with Bynder API");
            }
        }

        /// <summary>
        /// The answer is the same constant for every publication.
        /// </summary>
        public bool CanGetUploadMultimediaItemsUrl(int publicationId)
        {
            return CanUploadAssets;
        }

        public bool CanSearch(int publicationId)
        {
            return CanSearchOnAsset;
        }

        /// <summary>
        /// This context handles no custom commands; every dispatch throws.
        /// </summary>
        public string Dispatch(string command, string payloadVersion, string payload, out string responseVersion)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Always returns null for any URI.
        /// </summary>
        public IList<IContentLibraryListItem> FindItem(IEclUri eclUri)
        {
            return null;
        }

        /// <summary>
        /// Picks what to list from the parent's item id. In flat mode, or for the "all" folder, it
        /// lists a page of assets. A "root" id lists the property folders. An id that is a
        /// metaproperty key lists that property's options. Any other id is read as a
        /// "property|option[|all]" path. Exceptions are logged and rethrown.
        /// </summary>
        public IFolderContent GetFolderContent(IEclUri parentFolderUri, int pageIndex, EclItemTypes itemTypes)
        {
            try
            {
                _logger.Debug("GetFolderContent(), folder: {folder}, pageIndex: {page}", parentFolderUri, pageIndex);

                var childItems = new List<IContentLibraryListItem>();
                // Flat mode applies when metaproperty folders are switched off, or when the "All
                // assets" folder is opened even while they are on.
                if (!ShowMetaProperties || parentFolderUri.ItemId == ALL_ASSETS_ID)
                {
                    // Outside the "all" folder, assets are listed only for a mount point, and only
                    // when the host asks for both folders and files. Any other request returns an
                    // empty list.
                    if (parentFolderUri.ItemId == ALL_ASSETS_ID ||
                        (itemTypes.HasFlag(EclItemTypes.Folder) && IsFolderUnderMountPoint(parentFolderUri, itemTypes)))
                    {
                        childItems = GetBynderAssets(parentFolderUri.PublicationId, pageIndex).ToList();
                    }
                }
                else
                {
                    //Get Metaproperties from BYNDER
                    if (parentFolderUri.ItemId == "root")
                    {
                        PopulateRootMetaCategories(parentFolderUri, ref childItems);
                    }
                    else
                    {
                        //If there is an option we must return the tags inside it
                        _logger.Debug("AssetService.GetMetapropertiesAsync()");
                        // The dictionary is keyed by property, so a hit means the parent id is a
                        // whole property key, i.e. a top-level property folder.
                        var metaProperties = AssetService.GetMetapropertiesAsync().Result;
                        metaProperties.TryGetValue(parentFolderUri.ItemId, out var parentTagFolder);
                        // For "color|red", parentOption is "red". For a single-segment id like
                        // "color", First and Last are both "color".
                        var splitParentUri = parentFolderUri.ItemId.Split(URL_SEPARATOR);
                        var parentOption = splitParentUri.Last();
                        var parentProperty = splitParentUri.First();

                        if (parentTagFolder != null)
                        {
                            // The media list is requested once here. The Select wrapping it is
                            // lazy, so each later enumeration builds new Asset objects from that
                            // same list.
                            var allAssets = GetBynderAssets(parentFolderUri.PublicationId, pageIndex);
                            PopulateMetapropertyContent(
                                parentFolderUri,
                                parentTagFolder,
                                parentOption,
                                allAssets,
                                ref childItems);
                        }
                        else
                        {
                            PopulateMetapropertyOptionContent(
                                parentFolderUri,
                                itemTypes,
                                splitParentUri,
                                metaProperties,
                                ref childItems,
                                pageIndex);
                        }
                    }
                }

                // Paging here is based only on the size of childItems, whatever kind of items they
                // are.
                return CreateFolderContent(parentFolderUri, pageIndex, childItems);
            }
            catch (Exception ex)
            {
                LogAndThrowIfWAFException(ex);
                _logger.Error(ex, ex.Message + " - " + ex.InnerException?.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Fills the root level: the "All assets" entry first, then one filter folder per
        /// metaproperty, named by its label.
        /// </summary>
        private void PopulateRootMetaCategories(
            IEclUri parentFolderUri,
            ref List<IContentLibraryListItem> items)
        {
            //Insert ALL ASSETS option folder
            _logger.Debug("AssetService.GetMetapropertiesAsync(), {}", parentFolderUri.ItemId);
            items.Add(new MetaProperty(parentFolderUri, ALL_ASSETS_ID,
                ALL_ASSETS_LABEL, "Bynder_filter"));

            foreach (var metaProperty in AssetService.GetMetapropertiesAsync().Result)
            {
                // A property with no options is listed only when empty folders are shown. A
                // property with an empty label is never listed.
                if (ShowEmptyFolders || (metaProperty.Value.Options != null && metaProperty.Value.Options.Count > 0))
                {
                    if (!String.IsNullOrEmpty(metaProperty.Value.Label))
                    {
                        // The folder id is the property's Name. GetFolderContent later looks this
                        // id up as a metaproperty dictionary key.
                        items.Add(new MetaProperty(parentFolderUri, metaProperty.Value.Name,
                            metaProperty.Value.Label, "Bynder_filter"));
                    }
                }
            }
        }

        /// <summary>
        /// Lists one folder per option of a property. Each folder's parent is the property's tag
        /// folder, and its id is the property id plus the option id, e.g. "color" and option "red"
        /// give "color|red".
        /// </summary>
        private void PopulateMetapropertyContent(
            IEclUri parentFolderUri,
            Metaproperty parentTagFolder,
            string parentOption,
            IEnumerable<IContentLibraryListItem> allAssets,
            ref List<IContentLibraryListItem> items)
        {
            foreach (var option in parentTagFolder.Options)
            {
                // The emptiness check only scans the current page of assets. An option whose
                // assets all sit on other pages is hidden when empty folders are not shown.
                if (ShowEmptyFolders || allAssets.Where(t =>
                {
                    // Each item is cast to Asset and its PropertyOptions compared with the option
                    // id. An asset with no options never matches.
                    var propOptions = (t as Asset).PropertyOptions;
                    if (propOptions == null) return false;
                    return propOptions.Where(p => p == option.Id).Count() > 0;
                }).Count() > 0)
                {
                    items.Add(new MetaProperty(
                        MetaProperty.CreateTagFolderUri(parentFolderUri.PublicationId, parentTagFolder.Name),
                        parentOption + URL_SEPARATOR + option.Id, option.Label, "Bynder_filter"));
                }
            }
        }

        /// <summary>
        /// Handles an option-path folder. If other options are linked to the selected option, it
        /// lists them as subcategories plus an "All assets" entry. Otherwise it replaces items with
        /// the assets tagged with the option, which is why the list is passed by ref.
        /// </summary>
        private void PopulateMetapropertyOptionContent(
            IEclUri parentFolderUri,
            EclItemTypes itemTypes,
            string[] splitParentUri,
            IDictionary<string, Metaproperty> metaProperties,
            ref List<IContentLibraryListItem> items,
            int pageIndex)
        {
            var parentOption = splitParentUri.Last();
            var parentProperty = splitParentUri.First();

            List<Tuple<string, MetapropertyOption>> validSubcategories = new List<Tuple<string, MetapropertyOption>>();

            // Finds the selected option inside the named property. The result is null if the
            // property or the option id no longer exists.
            var parentTag = metaProperties
                .Where(t => t.Key == parentProperty)
                .SelectMany(t => t.Value.Options)
                .Where(t => t.Id == parentOption).FirstOrDefault();

            // A last segment of "all" marks the "All assets" entry, and an option that no longer
            // exists has none. Subcategories are skipped, so the list stays empty and the branch
            // below lists assets.
            if (parentOption != ALL_ASSETS_ID && parentTag != null)
            {
                // One page of assets, used only to decide which subcategories are non-empty.
                var allAssets = GetBynderAssets(parentFolderUri.PublicationId, pageIndex);

                // Every option of every metaproperty is scanned, so subcategories can come from
                // properties other than the parent's.
                foreach (var mp in metaProperties)
                {
                    foreach (var option in mp.Value.Options)
                    {
                        //about options (aka subcategories)
                        //if the parentOption has de following linked items, then this subcategory
                        //is in the selected parentOption.
                        if (option.LinkedOptionIds.Contains(parentTag.Id))
                        {
                            //we have to check that this subcategory has some item 
                            if (ShowEmptyFolders || allAssets.Where(t =>
                            {
                                var propOptions = (t as Asset).PropertyOptions;
                                if (propOptions == null) return false;
                                return propOptions.Where(p => p == option.Id).Count() > 0;
                            }).Count() > 0)
                            {
                                // The owning property's key is kept with the option so the
                                // subfolder id can be written as "key|optionId".
                                validSubcategories.Add(new Tuple<string, MetapropertyOption>(mp.Key, option));
                            }
                        }
                    }
                }
            }

            // parentTag is not null inside this branch, because subcategories are only collected
            // after the null check above.
            if (validSubcategories.Count > 0)
            {
                // For parent "color|red" this adds "color|red|all", which is handled below when
                // that folder is opened.
                items.Add(new MetaProperty(parentFolderUri,
                    parentFolderUri.ItemId + URL_SEPARATOR + ALL_ASSETS_ID, ALL_ASSETS_LABEL,
                    "Bynder_filter"));

                foreach (var subcategory in validSubcategories)
                {
                    items.Add(new MetaProperty(
                        MetaProperty.CreateTagFolderUri(parentFolderUri.PublicationId, parentTag.Name),
                        subcategory.Item1 + URL_SEPARATOR + subcategory.Item2.Id, subcategory.Item2.Label,
                        "Bynder_filter"));
                }
            }
            else if (itemTypes.HasFlag(EclItemTypes.Folder))
            {
                // For "color|red|all" the last segment is "all", so the option is taken from the
                // segment before it: "red".
                if (parentOption == ALL_ASSETS_ID)
                {
                    parentOption = splitParentUri[splitParentUri.Length - 2];
                }

                // Assets are filtered by the single option id. The property part of the path does
                // not go into the query.
                items = GetBynderAssets(parentFolderUri.PublicationId, pageIndex, new[] { parentOption }).ToList();
            }
        }

        /// <summary>
        /// Resolves one URI to a full item. Asset URIs load media info, falling back to the
        /// configured placeholder. Filter URIs are rebuilt into folder items. Anything else, or a
        /// filter URI when metaproperty folders are off, gives null.
        /// </summary>
        public IContentLibraryItem GetItem(IEclUri eclUri)
        {
            try
            {
                _logger.Debug("GetItem: {eclUri}", eclUri.ToString());
                if (eclUri.HasBynderItemType())
                {
                    var query = new MediaInformationQuery
                    {
                        MediaId = eclUri.ItemId
                    };
                    Media bynderAsset;
                    try
                    {
                        bynderAsset = GetBynderAsset(query);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn("NotFound: {eclUri}", eclUri.ToString());
                        // If the placeholder cannot be loaded either, the item resolves to null
                        // instead of throwing.
                        bynderAsset = GetNotFoundPlaceholder();
                        if (bynderAsset == null) return null;
                    }

                    return new Asset(eclUri.PublicationId, bynderAsset, _bynderClient);
                }

                // Filter folder items are rebuilt from their id alone, checked against the current
                // metaproperties.
                if (ShowMetaProperties && eclUri.HasBynderFilterType())
                {
                    //If no property is published, send back all_assets
                    var metaProperties = AssetService.GetMetapropertiesAsync().Result;
                    // "color|red" gives property "color" and option "red". A single-segment id
                    // like "color" gives "color" for both.
                    var splitItemId = eclUri.ItemId.Split(URL_SEPARATOR);
                    var property = splitItemId[0];
                    var option = splitItemId.Length > 1 ? splitItemId[1] : splitItemId.Last();

                    // Any id whose first segment is "all" becomes a folder whose parent URI is
                    // built from the publication id and "bynder". Its title is the raw id.
                    if (property == ALL_ASSETS_ID)
                    {
                        return new MetaProperty(Bynder.HostServices.CreateEclUri(eclUri.PublicationId, "bynder"), eclUri.ItemId, eclUri.ItemId,
                            "Bynder_filter");
                    }

                    foreach (var mp in metaProperties)
                    {
                        // property equals option only for single-segment ids, so those are
                        // compared with every metaproperty. Longer ids are compared only with the
                        // property they name.
                        if (property == option || mp.Key == property)
                        {
                            // A single-segment id that is itself a property key resolves to that
                            // property's folder.
                            if (mp.Key == eclUri.ItemId)
                            {
                                return new MetaProperty(Bynder.HostServices.CreateEclUri(eclUri.PublicationId, "bynder"), eclUri.ItemId, eclUri.ItemId,
                                    "Bynder_filter");
                            }

                            //for leaf categories
                            foreach (var po in mp.Value.Options)
                            {
                                // Matches an option whose id equals either the whole item id or
                                // its second segment. A single-segment option id "red" therefore
                                // yields the folder id "red|red".
                                if (po.Id == eclUri.ItemId || po.Id == option)
                                {
                                    var folder = new MetaProperty(
                                        MetaProperty.CreateTagFolderUri(eclUri.PublicationId, mp.Key),
                                        property + URL_SEPARATOR + option, eclUri.ItemId,
                                        "Bynder_filter");
                                    // For "color|red|all" the option folder is built first, and an
                                    // "All assets" entry is returned as its child, keeping the
                                    // full id.
                                    if (splitItemId.Length > 2 && splitItemId[2] == ALL_ASSETS_ID)
                                    {
                                        return new MetaProperty(
                                            folder.Id, eclUri.ItemId, ALL_ASSETS_LABEL, "Bynder_filter");
                                    }
                                    return folder;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogAndThrowIfWAFException(ex);
                _logger.Error(ex, ex.Message + " - " + ex.InnerException?.Message);
                throw;
            }

            // Reached when the URI is neither a Bynder item nor a recognised filter, or when no
            // property or option matched.
            return null;
        }

        /// <summary>
        /// Fetches each distinct asset id once, then returns one Asset per URI carrying that id, so
        /// repeated or cross-publication URIs each get an item. Ids with neither the asset nor a
        /// placeholder are left out.
        /// </summary>
        public IList<IContentLibraryItem> GetItems(IList<IEclUri> eclUris)
        {
            try
            {
                _logger.Debug("GetItems: " + String.Join(",", eclUris));
                var retVal = new List<IContentLibraryItem>();
                //MCE calls ItemId Pattern with the same Uri twice. Why???
                foreach (var id in eclUris.Where(uri => uri.HasBynderItemType())
                    .Select(uri => uri.ItemId).Distinct())
                {
                    Media bynderAsset;
                    var query = new MediaInformationQuery
                    {
                        MediaId = id
                    };
                    try
                    {
                        bynderAsset = GetBynderAsset(query);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("NotFound: {eclUri}", id);
                        bynderAsset = GetNotFoundPlaceholder();
                        // Without a placeholder the id is left out of the answer.
                        if (bynderAsset == null) continue;
                        // The placeholder's id is overwritten with the requested id, so the
                        // returned item keeps the identity the host asked for.
                        bynderAsset.Id = id;
                    }

                    var selectedAssets =
                        eclUris.Where(uri => uri.HasBynderItemType() && uri.ItemId == id);

                    // Results are grouped by distinct id in first-seen order, then by the order of
                    // the URIs within each group.
                    retVal.AddRange(selectedAssets.Select(u => new Asset(u.PublicationId, bynderAsset, _bynderClient)));
                }

                return retVal;
            }
            catch (Exception ex)
            {
                LogAndThrowIfWAFException(ex);
                _logger.Error(ex, ex.Message + " - " + ex.InnerException?.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds a thumbnail scaled by the host. Document URIs get a local placeholder: the zip
        /// image if any extension contains "zip", otherwise the no-image file. Other assets have
        /// their Thul thumbnail downloaded. Errors other than WAF ones are logged and give null.
        /// </summary>
        public byte[] GetThumbnailImage(IEclUri eclUri, int maxWidth, int maxHeight)
        {
            try
            {
                _logger.Debug("GetThumbnailImage: {eclUri}", eclUri.ToString());
                if (eclUri.HasBynderItemType())
                {
                    var query = new MediaInformationQuery
                    {
                        MediaId = eclUri.ItemId
                    };
                    Media bynderAsset;
                    try
                    {
                        bynderAsset = GetBynderAsset(query);
                        // The document check runs only after a successful lookup. A document that
                        // is not found takes the not-found path and shows the placeholder asset's
                        // thumbnail.
                        if (eclUri.HasBynderDocumentType())
                        {
                            if (bynderAsset.Extension != null)
                            {
                                // Lower-casing makes the match case-insensitive, so "ZIP" or
                                // "zipx" both count.
                                if (bynderAsset.Extension.Any(e => e.ToLower().Contains("zip")))
                                {
                                    return GetPlaceholder(ZipThumbnailImage, maxWidth, maxHeight);
                                }
                            }

                            return GetNoImagePlaceholder(maxWidth, maxHeight);
                        }
                    }
                    catch (Exception)
                    {
                        _logger.Warn("NotFound: {eclUri}", eclUri.ToString());
                        bynderAsset = GetNotFoundPlaceholder();
                        // With no placeholder asset available, the local no-image file is returned
                        // instead.
                        if (bynderAsset != null) bynderAsset.Id = eclUri.ItemId;
                        else return GetNoImagePlaceholder(maxWidth, maxHeight);
                    }

                    // The thumbnail URL is downloaded synchronously into a read-only memory
                    // stream, and the host scales it to the requested size.
                    using (var httpClient = new HttpClient())
                    {
                        _logger.Debug("bynderAsset.Thumbnails.Thul {thul}", bynderAsset.Thumbnails.Thul);
                        using (var imageStream =
                                   new MemoryStream(httpClient.GetByteArrayAsync(bynderAsset.Thumbnails.Thul).Result,
                                       false))
                        {
                            return Bynder.HostServices.CreateThumbnailImage(maxWidth, maxHeight, imageStream, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogAndThrowIfWAFException(ex);
                _logger.Error(ex, ex.Message + " - " + ex.InnerException?.Message);
            }

            // Also returned for URIs that are not Bynder items.
            return null;
        }

        private byte[] GetNoImagePlaceholder(int maxWidth, int maxHeight)
        {
            return GetPlaceholder(DefaultThumbnailImage, maxWidth, maxHeight);
        }

        /// <summary>
        /// Wraps the cached bytes in a read-only stream for the host's thumbnail scaler.
        /// </summary>
        private byte[] GetPlaceholder(byte[] placeholder, int maxWidth, int maxHeight)
        {
            using (var imageStream = new MemoryStream(placeholder, false))
            {
                return Bynder.HostServices.CreateThumbnailImage(maxWidth, maxHeight, imageStream, null);
            }
        }

        /// <summary>
        /// Fetches the configured placeholder asset again on every call. Any failure, including a
        /// missing or unknown id, is logged and turned into null, so every caller must check for
        /// null.
        /// </summary>
        public Media GetNotFoundPlaceholder()
        {
            Media asset = null;
            try
            {
                var query = new MediaInformationQuery
                {
                    MediaId = AssetNotFoundPlaceholderId
                };
                asset = GetBynderAsset(query);
            }
            catch (Exception e)
            {
                _logger.Warn("Placeholder not found: {eclUri}", AssetNotFoundPlaceholderId);
                asset = null;
            }

            return asset;
        }

        /// <summary>
        /// No upload URL is provided, in line with CanUploadAssets being false.
        /// </summary>
        public string GetUploadMultimediaItemsUrl(IEclUri parentFolderUri)
        {
            return null;
        }

        public string GetViewItemUrl(IEclUri eclUri)
        {
            return null;
        }

        /// <summary>
        /// Searches by term with the same paging as folder listing. The page size comes from
        /// configuration.
        /// </summary>
        public IFolderContent Search(IEclUri contextUri, string searchTerm, int pageIndex, int numberOfItems)
        {
            try
            {
                _logger.Debug("Search: {searchTerm}", searchTerm);
                var items = GetBynderAssets(contextUri.PublicationId, pageIndex, searchTerm).ToList();
                return CreateFolderContent(contextUri, pageIndex, items);
            }
            catch (Exception ex)
            {
                LogAndThrowIfWAFException(ex);
                _logger.Error(ex, ex.Message + " - " + ex.InnerException?.Message);
                throw;
            }
        }

        /// <summary>
        /// Stub component creation and deletion need no action here.
        /// </summary>
        public void StubComponentCreated(IEclUri eclUri, string tcmUri)
        {
        }

        public void StubComponentDeleted(IEclUri eclUri, string tcmUri)
        {
        }

        #region IDisposable Support
        /// <summary>
        /// Ensures the Bynder client is disposed at most once.
        /// </summary>
        private bool disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _bynderClient.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Returns an unpaged folder when everything fits on the first page, otherwise a page with
        /// a last-page flag. With page size 50: page 0 with 20 items is unpaged, page 0 with 50 is
        /// paged and not last, and page 2 with 10 is paged and last.
        /// </summary>
        private IFolderContent CreateFolderContent(IEclUri eclUri, Int32 pageIndex,
            IList<IContentLibraryListItem> items)
        {
            _logger.Debug("CreateFolderContent eclUri: {eclUri}, pageIndex: {pageIndex}.", eclUri.ToString(), pageIndex);
            if (!CanPaginate(items, pageIndex))
            {
                //return all items
                return Bynder.HostServices.CreateFolderContent(eclUri, items, CanUploadAssets, CanSearchOnAsset);
            }

            return Bynder.HostServices.CreateFolderContent(eclUri, pageIndex, IsLastPage(items), items,
                CanUploadAssets, CanSearchOnAsset);
        }

        /// <summary>
        /// .Result blocks on the SDK call, so failures arrive wrapped in an AggregateException.
        /// That is why the log lines also print the InnerException message.
        /// </summary>
        private Media GetBynderAsset(MediaInformationQuery query)
        {
            _logger.Debug("RequestMediaInfoAsync query:" + JsonConvert.SerializeObject(query, Formatting.None));
            return AssetService.GetMediaInfoAsync(query).Result;
        }

        /// <summary>
        /// The query is serialised to JSON only for the debug log before the list request is sent.
        /// </summary>
        private IList<Media> GetBynderAssets(MediaQuery query)
        {
            _logger.Debug("RequestMediaListAsync query:" + JsonConvert.SerializeObject(query, Formatting.None));
            return AssetService.GetMediaListAsync(query).Result;
        }

        /// <summary>
        /// Like the two overloads below, it runs the media query at once and lazily wraps each
        /// result as an Asset for the given publication.
        /// </summary>
        private IEnumerable<IContentLibraryListItem> GetBynderAssets(Int32 publicationId, Int32 pageIndex)
        {
            _logger.Debug("GetBynderAssets publicationId: {publicationId}, pageIndex: {pageIndex}.", publicationId,
                pageIndex);
            return GetBynderAssets(BynderApiHelpers.PrepareMediaQuery(pageIndex, _pageSize))
                .Select(bynderAsset => new Asset(publicationId, bynderAsset, _bynderClient));
        }

        /// <summary>
        /// The search term is passed into the prepared media query along with page index and page
        /// size.
        /// </summary>
        private IEnumerable<IContentLibraryListItem> GetBynderAssets(Int32 publicationId, Int32 pageIndex,
            String searchTerm)
        {
            _logger.Debug("GetBynderAssets publicationId: {publicationId}, pageIndex: {pageIndex}, searchTerm: {searchTerm}.",
                publicationId, pageIndex, searchTerm);
            return GetBynderAssets(BynderApiHelpers.PrepareMediaQuery(pageIndex, _pageSize, searchTerm))
                .Select(bynderAsset => new Asset(publicationId, bynderAsset, _bynderClient));
        }

        /// <summary>
        /// Restricts the page to assets tagged with the given property option ids.
        /// </summary>
        private IEnumerable<IContentLibraryListItem> GetBynderAssets(
            Int32 publicationId,
            Int32 pageIndex,
            IList<string> propertyOptions)
        {
            _logger.Debug("GetBynderAssets with propertyOptions, publicationId: {publicationId}, pageIndex: {pageIndex}.",
                publicationId, pageIndex);
            return GetBynderAssets(BynderApiHelpers.PrepareMediaQuery(pageIndex, _pageSize, propertyOptions))
                .Select(bynderAsset => new Asset(publicationId, bynderAsset, _bynderClient));
        }

        /// <summary>
        /// A full first page means more may follow. Any later page index is always treated as
        /// paged, even one that comes back empty.
        /// </summary>
        private Boolean CanPaginate(IEnumerable<Object> result, Int32 pageIndex)
        {
            return (result.Count() >= _pageSize) || (pageIndex != 0);
        }

        /// <summary>
        /// A page with exactly _pageSize items is not marked last. The host then asks for the next
        /// page, which may return empty and ends the paging.
        /// </summary>
        private Boolean IsLastPage(IEnumerable<Object> result)
        {
            return (result.Count() < _pageSize);
        }

        /// <summary>
        /// True only for a mount-point parent when the host's requested types include files.
        /// </summary>
        private static Boolean IsFolderUnderMountPoint(IEclUri parentFolderUri, EclItemTypes itemTypes)
        {
            return ((parentFolderUri.ItemType == EclItemTypes.MountPoint) &&
                    itemTypes.HasFlag(EclItemTypes.File));
        }
    }
}
