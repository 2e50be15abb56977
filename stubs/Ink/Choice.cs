// Replacement for the ink runtime (Ink.Runtime): a choice offered at a choice point.
namespace Ink.Runtime
{
    public class Choice
    {
        public string text { get; set; }

        // Path of the container holding the choice point, and of the container the choice leads to.
        internal string sourcePath;
        internal string targetPath;
    }
}
