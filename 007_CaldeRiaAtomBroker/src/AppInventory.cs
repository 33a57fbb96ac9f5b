/*
 * Builds a list of installed executables by walking the all-users and per-user Start menu folders,
 * resolving each .lnk shortcut's target through the WScript.Shell COM object, then adding exes
 * registered under App Paths in the 64-bit and 32-bit registry views. List runs all of this on its
 * own STA thread and rethrows any failure on the calling thread. Every candidate goes through Add,
 * which keeps only rooted, existing .exe paths, drops installer and uninstaller names, and keys
 * entries case-insensitively by full path so the first source to register a path keeps its label.
 * The result is sorted by label and capped before being turned into JSON objects.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace CaldeRia.AtomBroker
{
    // What is installed on this machine. Start menu shortcuts are what the user
    // sees and picks from; the App Paths registry covers a few apps without a
    // shortcut. Derived from the shortcut TARGET rather than its name.
    internal static class AppInventory
    {
        /// <summary>
        /// The cap is applied after sorting, so the first 400 labels in alphabetical order are kept
        /// and the rest are dropped without a log entry.
        /// </summary>
        private const int MaxEntries = 400;
        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";

        /// <summary>
        /// Matched case-insensitively against the start of the exe file name, so "Setup64.exe" or
        /// "unins000.exe" is dropped.
        /// </summary>
        private static readonly string[] IgnoredPrefixes = { "unins", "setup", "uninstall" };

        public static JArray List()
        {
            // The COM shell (WScript.Shell) is used from a dedicated STA thread.
            JArray result = null;
            Exception failure = null;

            // The closure writes result and failure; Join below makes both safe to read
            // afterwards.
            var worker = new Thread(delegate ()
            {
                try
                {
                    result = Collect();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            worker.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive if the process exits while
            // collection is still running.
            worker.IsBackground = true;
            worker.Start();
            // Blocks the caller with no timeout until collection finishes.
            worker.Join();

            if (failure != null)
            {
                // An exception from Collect surfaces on the calling thread as if the work had run
                // inline.
                throw failure;
            }
            return result ?? new JArray();
        }

        private static JArray Collect()
        {
            // OrdinalIgnoreCase matches Windows path semantics, so C:\App\a.exe and c:\app\A.EXE
            // collapse into one entry.
            var byPath = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

            // Order matters: the all-users menu is read first, so its shortcut label wins over a
            // per-user shortcut to the same exe, and both win over App Paths.
            foreach (var folder in new[]
            {
                Environment.SpecialFolder.CommonStartMenu,
                Environment.SpecialFolder.StartMenu,
            })
            {
                CollectShortcuts(Environment.GetFolderPath(folder), byPath);
            }

            // App Paths names an exe but gives no shortcut label, so the label
            // comes from the exe's file name.
            CollectAppPaths(RegistryView.Registry64, byPath);
            // If both views expose the same entries, the second pass adds nothing because Add
            // skips paths already present.
            CollectAppPaths(RegistryView.Registry32, byPath);

            var ordered = byPath.Values
                .OrderBy(entry => entry.Label, StringComparer.CurrentCultureIgnoreCase)
                .Take(MaxEntries);

            var list = new JArray();
            foreach (var entry in ordered)
            {
                list.Add(new JObject
                {
                    ["exeName"] = entry.ExeName,
                    ["exePath"] = entry.ExePath,
                    ["label"] = entry.Label,
                });
            }
            return list;
        }

        // A folder that cannot be read is logged and skipped rather than
        // failing the whole enumeration.
        private static IEnumerable<string> EnumerateShortcuts(string root)
        {
            var pending = new Queue<string>();
            // Walks the tree breadth-first with an explicit queue instead of recursion.
            pending.Enqueue(root);

            while (pending.Count > 0)
            {
                var directory = pending.Dequeue();

                string[] files;
                // If listing files fails, continue also skips this directory's subfolders.
                try { files = Directory.GetFiles(directory, "*.lnk"); }
                catch (Exception ex) { BrokerLog.Info("Skipping '" + directory + "': " + ex.Message); continue; }
                foreach (var file in files)
                {
                    yield return file;
                }

                string[] children;
                // Files already yielded from this directory stay in the results even if listing
                // its subfolders fails.
                try { children = Directory.GetDirectories(directory); }
                catch (Exception ex) { BrokerLog.Info("Skipping '" + directory + "': " + ex.Message); continue; }
                foreach (var child in children)
                {
                    // Never follow a junction or symlink loop out of the menu.
                    try
                    {
                        // A child whose attributes cannot be read is skipped rather than queued.
                        if ((new DirectoryInfo(child).Attributes & FileAttributes.ReparsePoint) != 0)
                        {
                            continue;
                        }
                    }
                    catch { continue; }
                    pending.Enqueue(child);
                }
            }
        }

        private static void CollectShortcuts(string root, IDictionary<string, Entry> byPath)
        {
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return;
            }

            // The iterator is lazy; the directory walk only runs inside the foreach below, on this
            // same STA thread and inside the try.
            var shortcuts = EnumerateShortcuts(root);

            object shell = null;
            try
            {
                var shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType == null)
                {
                    return; // no scripting host on this image
                }
                shell = Activator.CreateInstance(shellType);

                foreach (var file in shortcuts)
                {
                    // The shell is late-bound, so members are reached through reflection instead
                    // of an interop assembly.
                    var target = ResolveShortcut(shell, file);
                    if (target != null)
                    {
                        // The label is the shortcut's file name, e.g. "Paint.lnk" gives "Paint".
                        Add(byPath, target, Path.GetFileNameWithoutExtension(file));
                    }
                }
            }
            catch (Exception ex)
            {
                // Degrade to App Paths rather than failing the request.
                BrokerLog.Error("Could not resolve start menu shortcuts: " + ex.Message);
            }
            finally
            {
                if (shell != null)
                {
                    // Releases the COM object on every exit path, including the early return when
                    // no scripting host exists.
                    Marshal.FinalReleaseComObject(shell);
                }
            }
        }

        private static string ResolveShortcut(object shell, string shortcutPath)
        {
            try
            {
                // CreateShortcut with an existing .lnk path loads that shortcut so its properties
                // can be read.
                var shortcut = shell.GetType().InvokeMember(
                    "CreateShortcut", System.Reflection.BindingFlags.InvokeMethod,
                    null, shell, new object[] { shortcutPath });
                if (shortcut == null)
                {
                    return null;
                }

                try
                {
                    var target = shortcut.GetType().InvokeMember(
                        "TargetPath", System.Reflection.BindingFlags.GetProperty,
                        null, shortcut, null) as string;
                    return string.IsNullOrEmpty(target) ? null : target;
                }
                finally
                {
                    // Each shortcut object is released even when reading TargetPath throws.
                    Marshal.FinalReleaseComObject(shortcut);
                }
            }
            catch
            {
                return null; // unreadable or URL/folder shortcut: no target
            }
        }

        private static void CollectAppPaths(RegistryView view, IDictionary<string, Entry> byPath)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (var key = baseKey.OpenSubKey(AppPathsKey))
                {
                    if (key == null)
                    {
                        return;
                    }

                    foreach (var exeName in key.GetSubKeyNames())
                    {
                        // Subkeys that are not named like an exe are ignored.
                        if (!exeName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        using (var appKey = key.OpenSubKey(exeName))
                        {
                            // The exe path is stored in the key's default (unnamed) value.
                            var value = appKey == null ? null : appKey.GetValue(null) as string;
                            if (string.IsNullOrEmpty(value))
                            {
                                continue;
                            }
                            // Surrounding quotes are removed, e.g. "\"C:\App\x.exe\"" becomes
                            // C:\App\x.exe, and the label comes from the subkey name, "x.exe"
                            // giving "x".
                            Add(byPath, value.Trim('"'), Path.GetFileNameWithoutExtension(exeName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BrokerLog.Error("Could not read App Paths: " + ex.Message);
            }
        }

        // Shortcuts win over App Paths for the same exe: their label is what the
        // user actually sees in the start menu.
        private static void Add(IDictionary<string, Entry> byPath, string target, string label)
        {
            string full;
            try
            {
                // Documents, URLs and bare names such as "notepad.exe" are rejected because they
                // are not rooted paths ending in .exe.
                if (!target.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                    || !Path.IsPathRooted(target))
                {
                    return;
                }
                // Normalising, e.g. C:\a\..\b\x.exe to C:\b\x.exe, lets two spellings of one file
                // share a key; a path with invalid characters throws here and is skipped.
                full = Path.GetFullPath(target);
            }
            catch { return; }

            if (!File.Exists(full))
            {
                return;
            }

            var exeName = Path.GetFileName(full);
            foreach (var prefix in IgnoredPrefixes)
            {
                if (exeName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            // First registration wins, which is what makes the caller's source order decide the
            // label.
            if (byPath.ContainsKey(full))
            {
                return;
            }

            // ExeName is stored lower-case invariant; a blank label falls back to the exe's base
            // name.
            byPath[full] = new Entry
            {
                ExeName = exeName.ToLowerInvariant(),
                ExePath = full,
                Label = string.IsNullOrWhiteSpace(label) ? Path.GetFileNameWithoutExtension(full) : label,
            };
        }

        /// <summary>
        /// One deduplicated record, serialised by Collect as exeName, exePath and label.
        /// </summary>
        private sealed class Entry
        {
            public string ExeName;
            public string ExePath;
            public string Label;
        }
    }
}
