// A small working replacement for the outside library's path helper.
using System;

namespace com.garvilin.Common.IO
{
    public static class PathManager
    {
        /// <summary>
        /// The folder the program writes its data to: the program's own folder.
        /// </summary>
        public static string GetWritePath()
        {
            return AppContext.BaseDirectory;
        }
    }
}
