// Stand-in for the host API: the host application and the user signed in to it.
namespace Autodesk.Revit.ApplicationServices
{
    public enum ProductType
    {
        Revit,
        Vasari
    }

    public class Application
    {
        public ProductType Product { get; init; } = ProductType.Revit;

        public string LoginUserId { get; init; } = string.Empty;
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual,
        ReadOnly
    }

    public enum JournalingMode
    {
        UsingCommandData,
        NoCommandData
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TransactionAttribute(TransactionMode mode) : Attribute
    {
        public TransactionMode Mode { get; } = mode;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class JournalingAttribute(JournalingMode mode) : Attribute
    {
        public JournalingMode Mode { get; } = mode;
    }
}

namespace Autodesk.Revit.Exceptions
{
    // Holds no name that System has: the add-in's files import both namespaces.
    public class ModificationOutsideTransactionException()
        : Exception("The document can only be changed inside an open transaction.");
}
