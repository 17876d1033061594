/*
 * Extracts a zip archive into a folder through the Windows Shell COM object.
 */
using System;
using Shell32;

namespace CloudConnector.Utilities {
    public static class ZipUtility {
        public static void UnpackZipFile(string zipFile, string unpackFolder) {
            var shell = (IShellDispatch4)Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
            // Both paths are opened as Shell folders, and all archive items are then copied in a
            // single call.
            var unpackFile = shell.NameSpace(zipFile);
            var unpackPath = shell.NameSpace(unpackFolder);
            var sourceFiles = unpackFile.Items();
            //&H14& overwrite files
            unpackPath.CopyHere(sourceFiles, 0x14);
        }



    }
}
