// Replacement for the Bynder SDK's models: the fields of the API's JSON that the provider reads.
using System.Collections.Generic;

namespace Bynder.Sdk.Model
{
    public class Media
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public IList<string> Extension { get; set; }
        public IList<string> PropertyOptions { get; set; }
        public Thumbnails Thumbnails { get; set; }
    }

    public class Thumbnails
    {
        public string Thul { get; set; }
    }

    public class Metaproperty
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public IList<MetapropertyOption> Options { get; set; }
    }

    public class MetapropertyOption
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public IList<string> LinkedOptionIds { get; set; }
    }
}
