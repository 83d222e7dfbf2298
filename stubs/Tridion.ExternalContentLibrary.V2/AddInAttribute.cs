// Stand-in for the host's add-in attribute, which marks the class that the host loads.
using System;

namespace System.AddIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public AddInAttribute(string name)
        {
        }

        public string Version { get; set; }
    }
}
