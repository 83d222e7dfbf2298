// The host's part: loads the provider as the content-manager host does, runs one command and
// prints what the provider answers.
// dotnet run --project example -- <configuration file> <command> [args]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tridion.ExternalContentLibrary.V2;

// The configuration file and a command are the least required; exit code 2 marks a usage error, 1
// a failure caught below, and 0 success.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: <configuration file> types | icon <theme> <size> <file> | folder <uri> [page] [item types]"
        + " | item <uri> | items <uri>... | thumb <uri> <file> | search <term> [page]");
    return 2;
}

try
{
    // The same HostServices goes to Initialize and later builds the search's context URI, so both
    // use one way of making URIs.
    var hostServices = new HostServices();
    using (var provider = new BynderProvider.Bynder())
    {
        // Initialize has to run before CreateContext and the commands. The mount point id given
        // here is the one the search command puts into its context URI.
        provider.Initialize("bynder", File.ReadAllText(args[0]), hostServices);
        using (var context = provider.CreateContext(null))
        {
            // The arguments that follow the command. For example, "folder <uri> 2" puts the URI in
            // a[0] and the page in a[1].
            var a = args.Skip(2).ToArray();
            // Reads a zero-based page index at that position, or gives 0 when it is absent. Text
            // that is not a number throws FormatException, which the catch prints.
            int Page(int index) => a.Length > index ? int.Parse(a[index]) : 0;
            switch (args[1])
            {
                case "types":
                    foreach (var type in provider.DisplayTypes)
                    {
                        Console.WriteLine(type.Id + " " + type.Text);
                    }
                    break;
                case "icon":
                    Write(provider.GetIconImage(a[0], context.IconIdentifier, int.Parse(a[1])), a[2]);
                    break;
                case "folder":
                    // Enum.Parse accepts comma-separated flag names such as "File,Folder". Without
                    // this argument both files and folders are asked for.
                    var itemTypes = a.Length > 2 ? Enum.Parse<EclItemTypes>(a[2]) : EclItemTypes.File | EclItemTypes.Folder;
                    Print(context.GetFolderContent(EclUri.Parse(a[0]), Page(1), itemTypes));
                    break;
                case "item":
                    var item = context.GetItem(EclUri.Parse(a[0]));
                    // GetItem may return null, which is printed as none.
                    Console.WriteLine(item == null ? "none" : item.Id + "\t" + item.Title + "\t" + item.ParentId);
                    break;
                case "items":
                    PrintItems(context.GetItems(a.Select(uri => (IEclUri)EclUri.Parse(uri)).ToList()));
                    break;
                case "thumb":
                    // The thumbnail is asked for within 100 by 100.
                    Write(context.GetThumbnailImage(EclUri.Parse(a[0]), 100, 100), a[1]);
                    break;
                case "search":
                    // Searches from the mount point URI of publication 1, with the page taken from
                    // the optional second argument.
                    Print(context.Search(hostServices.CreateEclUri(1, "bynder"), a[0], Page(1), 0));
                    break;
                default:
                    throw new ArgumentException("unknown command: " + args[1]);
            }
        }
    }
    return 0;
}
catch (Exception ex)
{
    Console.Error.WriteLine(ex.Message);
    return 1;
}

static void PrintItems(IEnumerable<IContentLibraryListItem> items)
{
    foreach (var item in items)
    {
        Console.WriteLine(item.Id + "\t" + item.Title);
    }
}

static void Print(IFolderContent content)
{
    PrintItems(content.ChildItems);
    // Unpaged content has a null PageIndex, so only a paged answer prints a page line.
    if (content.PageIndex != null)
    {
        Console.WriteLine("page " + content.PageIndex + ", last page: " + content.IsLastPage);
    }
}

static void Write(byte[] bytes, string file)
{
    // Null bytes mean there is no image: nothing is written and none is printed.
    if (bytes == null)
    {
        Console.WriteLine("none");
        return;
    }
    File.WriteAllBytes(file, bytes);
    Console.WriteLine(bytes.Length + " bytes");
}
