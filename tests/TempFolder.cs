using System;
using System.IO;

namespace HM.Tests
{
    // A fresh folder under the system's temp folder for one test's files.
    static class TempFolder
    {
        public static string Create()
        {
            // "N" gives 32 hex digits without dashes, so every call gets a new folder. Nothing
            // deletes them.
            string folder = Path.Combine(Path.GetTempPath(), "hmtests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
