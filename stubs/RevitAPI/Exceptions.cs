// Stand-in for Revit's API (RevitAPI.dll / RevitAPIUI.dll): only what src/ calls; not Revit itself.
namespace Autodesk.Revit.Exceptions
{
    public partial class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }

    public partial class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public partial class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
}
