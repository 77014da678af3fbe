namespace CosemDlmsUtilities.CosemInterfaceClasses.Base
{
    /// <summary>
    /// The namespace holds no public type; CosemAPI names it in its usings. A namespace is seen by
    /// another assembly only when it holds a type, hence this empty one.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
