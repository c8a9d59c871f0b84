using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace SeldeVo.FwUpgrade
{
    /// <summary>
    /// One package of the library and the file it was read from.
    /// </summary>
    public class LibraryItem
    {
        public Pkg Package { get; private set; }
        public string File { get; private set; }

        public LibraryItem(Pkg package, string file)
        {
            Package = package;
            File = file;
        }
    }

    /// <summary>
    /// Firmware library kept as package files in one folder; packages are extracted for download
    /// into its "Work" subfolder, which is also Pkg.WorkDir.
    /// </summary>
    public class Library : IFwLibrary
    {
        private readonly string _dir;

        public static string WorkingDir => Pkg.WorkDir;

        public List<LibraryItem> Packages { get; } = new List<LibraryItem>();
        public bool IsLoaded { get; private set; }
        public int LoadingPercentage { get; private set; }
        public StringCollection LoadingErrors { get; } = new StringCollection();

        public Library(string dir)
        {
            _dir = dir;
            Pkg.WorkDir = Path.Combine(dir, "Work");
            Directory.CreateDirectory(Pkg.WorkDir);
        }

        public void Load()
        {
            IsLoaded = false;
            LoadingPercentage = 0;
            Packages.Clear();
            LoadingErrors.Clear();

            string[] files = Directory.GetFiles(_dir, "*" + Pkg.PKG_FILE_EXT);
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    Pkg pkg = new Pkg();
                    pkg.Open(files[i], Pkg.OpenMode.Inspect);
                    Packages.Add(new LibraryItem(pkg, files[i]));
                }
                catch (Exception e)
                {
                    LoadingErrors.Add(string.Format("{0}: {1}", Path.GetFileName(files[i]), e.Message));
                }
                LoadingPercentage = (i + 1) * 100 / files.Length;
            }

            LoadingPercentage = 100;
            IsLoaded = true;
        }

        public void Remove(LibraryItem item)
        {
            Packages.Remove(item);
            System.IO.File.Delete(item.File);
        }

        public bool ContainsPkg(Pkg pkg)
        {
            return Packages.Any(x => x.Package.IsEqual(pkg));
        }

        /// <summary>
        /// Copies the file into the library folder; it replaces the packages equal to pkg and the
        /// one read from a file of the same name.
        /// </summary>
        public bool ImportPkg(Pkg pkg, string fname)
        {
            string target = Path.GetFullPath(Path.Combine(_dir, Path.GetFileName(fname)));
            if (Path.GetFullPath(fname) != target)
                System.IO.File.Copy(fname, target, true);

            foreach (LibraryItem old in Packages.Where(x => x.Package.IsEqual(pkg) && Path.GetFullPath(x.File) != target).ToList())
                Remove(old);
            Packages.RemoveAll(x => Path.GetFullPath(x.File) == target);
            Packages.Add(new LibraryItem(pkg, target));
            return true;
        }
    }
}
