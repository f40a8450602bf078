/*
 * Appends the extension to the path unless the path already ends with it, compared
 * case-insensitively under the current culture.
 */
using System.Threading;
using System.Windows;

namespace SOLRELIO.Application
{
    public class FileHelper
    {
        public static void AppendFileExtension(string extension, ref string filePath)
        {
            if (!filePath.EndsWith(extension, true, Thread.CurrentThread.CurrentCulture))
            {
                filePath += extension;
            }
        }
    }
}
