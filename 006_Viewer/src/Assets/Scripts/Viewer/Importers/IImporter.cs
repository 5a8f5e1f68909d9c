/*
 * Imports a list of AtlasData from a path, with a flag for loading from Resources.
 */
using System.Collections.Generic;

namespace CalraTo.Viewer.Importers
{
    public interface IImporter
    {
        List<AtlasData> Import(string path, bool fromResources);
    }
}
