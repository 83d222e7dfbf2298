using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using BynderApi;
using BynderProvider;
using BynderProvider.Utilities;
using Tridion.ExternalContentLibrary.V2;
using Xunit;

// Bynder keeps static state: the tests run one at a time, each against its own API stand-in.
public class BynderTests : IDisposable
{
    private readonly string _prefix;
    private readonly BynderApiServer _server;
    private readonly BynderProvider.Bynder _bynder = new BynderProvider.Bynder();
    private IContentLibraryContext _context;

    public BynderTests()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _prefix = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        listener.Stop();
        _server = new BynderApiServer(Path.Combine(AppContext.BaseDirectory, "data.json"), _prefix);
        _server.Start();
    }

    public void Dispose()
    {
        // A test that never calls Connect leaves _context null.
        _context?.Dispose();
        _server.Dispose();
    }

    private IContentLibraryContext Connect(int pageSize = 10, bool folders = true, bool hideEmpty = false,
        string secret = "sample-secret", string placeholder = "not-found")
    {
        // The root element has a namespace of its own, which Configuration ignores because it
        // matches settings by local name. The secret and placeholder parameters let single tests
        // force a failed token request or a placeholder id that differs from the default.
        _bynder.Initialize("bynder", $@"<Configuration xmlns=""urn:test"">
              <BaseUrl>{_prefix}</BaseUrl><ClientId>sample-client</ClientId><ClientSecret>{secret}</ClientSecret>
              <PageSize>{pageSize}</PageSize><AssetNotFoundPlaceholderId>{placeholder}</AssetNotFoundPlaceholderId>
              <DisplayMetaPropertyFolders>{(folders ? "true" : "false")}</DisplayMetaPropertyFolders>
              <HideEmptyMetaPropertyFolders>{(hideEmpty ? "true" : "false")}</HideEmptyMetaPropertyFolders>
            </Configuration>", new HostServices());
        // Initialize comes first because the context depends on the configuration that Initialize
        // reads.
        return _context = _bynder.CreateContext(null);
    }

    private static IEclUri Ecl(string itemId, string subType)
    {
        // The subType argument carries both the sub type and the item type. For example,
        // Ecl("img-1", "Bynder_image-file") gives ecl:1-bynder-img-1-Bynder_image-file, which
        // Parse splits into item id img-1, sub type Bynder_image and item type file.
        return EclUri.Parse($"ecl:1-bynder-{itemId}-{subType}");
    }

    private static string[] Ids(IFolderContent content)
    {
        return content.ChildItems.Select(item => item.Id.ItemId).ToArray();
    }

    private static byte[] Output(string file)
    {
        return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, file));
    }

    [Fact]
    public void MountPointSetUp()
    {
        var context = Connect();
        Assert.Equal(new[] { "Bynder_image", "Bynder_video", "Bynder_audio", "Bynder_document", "Bynder_asset", "Bynder_metaproperty" },
            _bynder.DisplayTypes.Select(type => type.Id));
        // The icon is compared byte for byte with the PNG in the output directory's Themes/Default
        // folder.
        Assert.Equal(Output("Themes/Default/Bynder_16.png"), _bynder.GetIconImage("Default", context.IconIdentifier, 16));
    }

    [Fact]
    public void WrongSecretFailsToConnect()
    {
        var error = Assert.ThrowsAny<Exception>(() => Connect(secret: "wrong"));
        Assert.Contains("401", error.Message);
    }

    [Fact]
    public void FlatBrowsePagesByPageSize()
    {
        // With folders off, the root lists assets directly, a page at a time. Page index 0 with
        // page size 2 asks the API for page 1, which holds the first two media in data order.
        var context = Connect(pageSize: 2, folders: false);
        var first = context.GetFolderContent(Ecl("root", "mp-mountpoint"), 0, EclItemTypes.File | EclItemTypes.Folder);
        Assert.Equal(new[] { "img-1", "vid-1" }, Ids(first));
        Assert.Equal(0, first.PageIndex);
        Assert.False(first.IsLastPage);
        // Page index 3 becomes API page 4, which skips six media. The test expects only the item
        // with id not-found there, and marks it as the last page.
        var last = context.GetFolderContent(Ecl("root", "mp-mountpoint"), 3, EclItemTypes.File | EclItemTypes.Folder);
        Assert.Equal(new[] { "not-found" }, Ids(last));
        Assert.True(last.IsLastPage);
    }

    [Fact]
    public void MetapropertyBrowseHidesEmptyAndUnlabelledFolders()
    {
        var context = Connect(hideEmpty: true);
        string[] Folder(string itemId) =>
            Ids(context.GetFolderContent(Ecl(itemId, "Bynder_filter-folder"), 0, EclItemTypes.File | EclItemTypes.Folder));

        // Folder ids are paths joined by '|': the metaproperty color, then its option color|red,
        // then color|red|all for that option's All assets entry.
        Assert.Equal(new[] { "all", "color", "size" },
            Ids(context.GetFolderContent(Ecl("root", "mp-mountpoint"), 0, EclItemTypes.File | EclItemTypes.Folder)));
        Assert.Equal(new[] { "color|red", "color|blue" }, Folder("color"));
        // An option folder is expected to list its All assets entry first, then options of other
        // metaproperties.
        Assert.Equal(new[] { "color|red|all", "size|large" }, Folder("color|red"));
        Assert.Equal(new[] { "vid-1", "pdf-1" }, Folder("color|blue"));
        Assert.Equal(new[] { "img-1", "aud-1" }, Folder("color|red|all"));
    }

    [Fact]
    public void GetItemAnswersAssetsAndFolders()
    {
        var context = Connect();
        Assert.Equal("Red car", context.GetItem(Ecl("img-1", "Bynder_image-file")).Title);
        // An unknown asset id is expected to come back as the item of the placeholder id.
        Assert.Equal("not-found", context.GetItem(Ecl("nope", "Bynder_image-file")).Id.ItemId);
        var option = context.GetItem(Ecl("color|red", "Bynder_filter-folder"));
        // An option folder's parent is the folder of its metaproperty.
        Assert.Equal("ecl:1-bynder-color-Bynder_filter-folder", option.ParentId.ToString());
        var allAssets = context.GetItem(Ecl("color|red|all", "Bynder_filter-folder"));
        Assert.Equal("All assets", allAssets.Title);
        // An All assets entry's parent is the option folder it belongs to.
        Assert.Equal(option.Id.ToString(), allAssets.ParentId.ToString());
    }

    [Fact]
    public void GetItemsAnswersEveryAskedUri()
    {
        var context = Connect();
        var items = context.GetItems(new[]
        {
            Ecl("img-1", "Bynder_image-file"), Ecl("img-1", "Bynder_image-file"), Ecl("nope", "Bynder_image-file")
        });
        // One item per asked URI, in order, including duplicates. The missing asset keeps its
        // asked id but carries the placeholder's title.
        Assert.Equal(new[] { "img-1", "img-1", "nope" }, items.Select(item => item.Id.ItemId));
        Assert.Equal("Asset not found", items[2].Title);
        var withoutPlaceholder = Connect(placeholder: "gone");
        var found = withoutPlaceholder.GetItems(new[] { Ecl("img-1", "Bynder_image-file"), Ecl("nope", "Bynder_image-file") });
        // With placeholder gone, the missing URI is expected to be left out instead.
        Assert.Equal(new[] { "img-1" }, found.Select(item => item.Id.ItemId));
    }

    [Fact]
    public void ThumbnailsComeFromTheApiOrThePlaceholders()
    {
        var context = Connect();
        Assert.Equal(Output("thumbs/image.png"), context.GetThumbnailImage(Ecl("img-1", "Bynder_image-file"), 100, 100));
        Assert.Equal(Output("Placeholders/zip.jpg"), context.GetThumbnailImage(Ecl("zip-1", "Bynder_document-file"), 100, 100));
        Assert.Equal(Output("Placeholders/no-image.png"), context.GetThumbnailImage(Ecl("pdf-1", "Bynder_document-file"), 100, 100));
    }

    [Fact]
    public void SearchFindsNamesHoldingTheTerm()
    {
        var context = Connect();
        var found = context.Search(Ecl("root", "mp-mountpoint"), "RED", 0, 0);
        Assert.Equal(new[] { "Red car", "Red jingle" }, found.ChildItems.Select(item => item.Title));
    }

    [Fact]
    public void OnlyAForbiddenAnswerIsAFirewallRejection()
    {
        // Task.Result wraps failures in AggregateException, and IsWAFException walks the
        // InnerException chain to the 403. A 401 is not counted as a firewall rejection.
        var forbidden = new AggregateException(new HttpRequestException("forbidden", null, HttpStatusCode.Forbidden));
        Assert.True(BynderApiHelpers.IsWAFException(forbidden));
        Assert.False(BynderApiHelpers.IsWAFException(new HttpRequestException("denied", null, HttpStatusCode.Unauthorized)));
        // LogAndThrowIfWAFException is expected to turn the rejection into a plain Exception that
        // carries this fixed message.
        var error = Assert.Throws<Exception>(() => BynderContext.LogAndThrowIfWAFException(forbidden));
        Assert.Equal("Couldn't establish a connection with Bynder API", error.Message);
    }

    [Fact]
    public void MediaQueriesCountPagesFromOne()
    {
        // Page index 2 from the host becomes page 3 for the API, and the limit is the page size
        // unchanged.
        var query = BynderApiHelpers.PrepareMediaQuery(2, 25, "car");
        Assert.Equal(3, query.Page);
        Assert.Equal(25, query.Limit);
        Assert.Equal("car", query.Keyword);
        Assert.Equal(new[] { "red" }, BynderApiHelpers.PrepareMediaQuery(0, 25, new[] { "red" }).PropertyOptionId);
    }
}
