// Stand-in for the Windows shell's COM interop (Shell32, created by ProgID "Shell.Application").
// The Windows shell is a host program that is not rebuilt here: these are only the types that
// ZipUtility names, so that the program compiles. No class implements them, so outside Windows
// no "Shell.Application" object exists.
namespace Shell32
{
    public interface IShellDispatch4
    {
        Folder NameSpace(object vDir);
    }

    public interface Folder
    {
        FolderItems Items();

        void CopyHere(object vItem, object vOptions);
    }

    public interface FolderItems
    {
    }
}
