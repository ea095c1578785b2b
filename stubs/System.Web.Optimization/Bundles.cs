// Stand-in for Microsoft.AspNet.Web.Optimization (not served): keeps the bundles BundleConfig registers,
// each a virtual path and the files it includes; nothing is minified or served from here.
using System.Collections.Generic;

namespace System.Web.Optimization
{
    public class Bundle
    {
        public Bundle(string virtualPath) { Path = virtualPath; }

        public string Path { get; private set; }

        public IList<string> Files { get; } = new List<string>();

        public Bundle Include(params string[] virtualPaths)
        {
            foreach (string path in virtualPaths) Files.Add(path);
            return this;
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath) { }
    }

    public class BundleCollection : List<Bundle>
    {
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }
}
