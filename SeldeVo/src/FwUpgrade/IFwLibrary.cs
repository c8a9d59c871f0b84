/*
 * Contract for a package library exposing its packages, loading state, progress percentage and
 * error text, plus load, remove, lookup and file import operations.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SeldeVo.FwUpgrade
{
    public interface IFwLibrary
    {
        List<LibraryItem> Packages { get; }

        bool IsLoaded { get; }
        int LoadingPercentage { get; }
        StringCollection LoadingErrors { get; }

        void Load();
        void Remove(LibraryItem item);
        bool ContainsPkg(Pkg pkg);
        bool ImportPkg(Pkg pkg, string fname);
    }
}
