// Stand-in for the TriLib model-import library: the loader base class, the main-thread dispatcher
// and the file dialog, here a console prompt that reads the chosen path from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TriLibCore
{
    public interface IContextualizedError
    {
    }

    public class IOAssetLoader : MonoBehaviour
    {
        public Action<IContextualizedError> OnError;
        public bool HaltTask;
        public bool AutoDestroy;

        public void DestroyMe()
        {
            Destroy(gameObject);
        }
    }
}

namespace TriLibCore.Utils
{
    public static class Dispatcher
    {
        /// <summary>
        /// Runs the action on the main thread; every caller here is already on it.
        /// </summary>
        public static void InvokeAsync(Action action)
        {
            action();
        }
    }
}

namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class ItemWithStream
    {
        public string Name { get; set; }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>
        /// Prints the title and the filters and reads one path; an empty line or a file that does
        /// not exist is a cancel, handed on as null.
        /// </summary>
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<IList<ItemWithStream>> cb)
        {
            Console.WriteLine(title);
            foreach (ExtensionFilter filter in extensions)
            {
                Console.WriteLine("  " + filter.Name + " (" + string.Join(", ", filter.Extensions) + ")");
            }
            string sPath = Console.ReadLine();
            if (string.IsNullOrEmpty(sPath) || !File.Exists(sPath))
            {
                cb(null);
                return;
            }
            cb(new List<ItemWithStream> { new ItemWithStream { Name = sPath } });
        }
    }
}
