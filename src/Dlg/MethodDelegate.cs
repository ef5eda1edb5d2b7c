/*
 * Signature of a method that takes a file name and returns a string.
 */
namespace InterOpVALMEVIO.Dlg
{
    public delegate string MethodDelegate(string sFileName);
}
