/*
 * Describes a directory node on a drive: its path, depth level, name, created flag and observable
 * child nodes.
 */
using System;
using System.Collections.ObjectModel;

namespace SoltaRia.GALRILOR.Domain
{
    public interface ILocationDirectory
    {
        Guid DriveId { get; set; }

        string FullPath { get; set; }

        int Level { get; set; }

        string Name { get; set; }

        bool IsCreated { get; set; }

        ObservableCollection<ILocationDirectory> ChildItems { get; set; }
    }
}
