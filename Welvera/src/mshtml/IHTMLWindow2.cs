using System.Runtime.InteropServices;

namespace mshtml
{
    // https://msdn.microsoft.com/en-us/library/aa741505.aspx
    // Declared only as the type of DispHTMLDocument.parentWindow; none of its members are called.
    [ComImport, TypeIdentifier, Guid("332C4427-26CB-11D0-B483-00C04FD90119")]
    public interface IHTMLWindow2
    {
    }
}
